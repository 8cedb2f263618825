/*
 * Reads one supply code row from the ppurch table by its code, inside the caller's transaction,
 * and stores the values in read-only properties. When no row matches, every property keeps its
 * default.
 */
namespace ElreNex
{
    using System;
    using System.Data.OleDb;

    public class SupplyCodeDetails
    {
        public string Code { get; private set; }
        public string Description { get; private set; }
        public string NominalCode { get; private set; }
        public string VatCode { get; private set; }
        public bool QuantityAnalysis { get; private set; }

        public SupplyCodeDetails()
        {
        }

        /// <summary>
        /// A null transaction throws before the command is built, because the command runs on
        /// tran.Connection.
        /// </summary>
        public SupplyCodeDetails(string supplyCode, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            using (OleDbCommand cmd = new OleDbCommand("SELECT pp_acode,pp_adesc,pp_nominal,pp_vatcode,\r\npp_qtyind FROM ppurch WHERE pp_acode=?", tran.Connection, tran))
            {
                // The code is sent as an 8-character VarChar and compared by equality with
                // pp_acode.
                cmd.Parameters.Add("@SupplyCode", OleDbType.VarChar, 8).Value = supplyCode;
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            this.Code = reader.GetString(reader.GetOrdinal("pp_acode"));
                            this.Description = reader.GetString(reader.GetOrdinal("pp_adesc"));
                            this.NominalCode = reader.GetString(reader.GetOrdinal("pp_nominal"));
                            this.VatCode = reader.GetString(reader.GetOrdinal("pp_vatcode"));
                            // The quantity indicator is text. Only an exact "Y" gives true;
                            // anything else, including "y" or blank, gives false.
                            this.QuantityAnalysis = reader.GetString(reader.GetOrdinal("pp_qtyind")) == "Y";
                        }
                    }
                }
            }
        }
    }
}
