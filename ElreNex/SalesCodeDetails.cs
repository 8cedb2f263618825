/*
 * Reads one sales code row from the ssale table by its code, inside the caller's transaction, and
 * stores the values in read-only properties. When no row matches, the strings stay null and the
 * flags stay false.
 */
namespace ElreNex
{
    using System;
    using System.Data.OleDb;

    public class SalesCodeDetails
    {
        public string Code { get; private set; }
        public string Description { get; private set; }
        public string NominalCode { get; private set; }
        public string VatCode { get; private set; }
        public bool QuantityAnalysis { get; private set; }
        public bool CostAnalysis { get; private set; }

        public SalesCodeDetails()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for a null transaction before building the command, because
        /// the command needs tran.Connection.
        /// </summary>
        public SalesCodeDetails(string salesCode, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            using (OleDbCommand cmd = new OleDbCommand("SELECT ss_acode,ss_adesc,ss_nominal,ss_vatcode,\r\nss_qtyind,ss_costind FROM ssale WHERE ss_acode=?", tran.Connection, tran))
            {
                // The code is sent as an 8-character VarChar and compared by equality with
                // ss_acode.
                cmd.Parameters.Add("@SalesCode", OleDbType.VarChar, 8).Value = salesCode;
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            this.Code = reader.GetString(reader.GetOrdinal("ss_acode"));
                            this.Description = reader.GetString(reader.GetOrdinal("ss_adesc"));
                            this.NominalCode = reader.GetString(reader.GetOrdinal("ss_nominal"));
                            this.VatCode = reader.GetString(reader.GetOrdinal("ss_vatcode"));
                            // The indicators are stored as text. Only an exact "Y" counts as true,
                            // so "y", "N" or blank all give false.
                            this.QuantityAnalysis = reader.GetString(reader.GetOrdinal("ss_qtyind")) == "Y";
                            this.CostAnalysis = reader.GetString(reader.GetOrdinal("ss_costind")) == "Y";
                        }
                    }
                }
            }
        }
    }
}
