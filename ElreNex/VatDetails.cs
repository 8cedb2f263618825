/*
 * Looks up one VAT code row in the ztax table by a three-part key, inside the caller's
 * transaction. It exposes the row's nominal account and its reporting flags as read-only
 * properties. When no row matches, the nominal account stays null and every flag stays false.
 */
namespace ElreNex
{
    using System;
    using System.Data.OleDb;

    public class VatDetails
    {
        public string NominalAccount { get; private set; }
        public bool Box6 { get; private set; }
        public bool Box7 { get; private set; }
        public bool Box8 { get; private set; }
        public bool Box9 { get; private set; }
        public bool Box1 { get; private set; }
        public bool Box2 { get; private set; }
        public bool Box4 { get; private set; }
        public bool EslSupplies { get; private set; }
        public bool EslProcess { get; private set; }
        public bool SsdPre { get; private set; }
        public bool SsdPost { get; private set; }
        public bool SsdSupplies { get; private set; }
        public bool EslTrig { get; private set; }
        public bool EslServices { get; private set; }
        public bool ReverseDomesticCharge { get; private set; }

        public VatDetails()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for a null transaction before touching the database,
        /// because the command needs tran.Connection.
        /// </summary>
        public VatDetails(string countryType, string transactionType, string code, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            // The WHERE clause concatenates country type, transaction type and code, so the three
            // parts of the argument must line up with the stored column widths.
            using (OleDbCommand cmd = new OleDbCommand("SELECT tx_nominal,tx_box6,tx_box7,tx_box8,tx_box9,\r\ntx_box1,tx_box2,tx_box4,tx_eslsupp,tx_eslproc,tx_ssdpre,tx_ssdpost,tx_ssdsupp,tx_esltrig,tx_eslserv,tx_domrc \r\nFROM ztax WHERE tx_ctrytyp+tx_trantyp+tx_code=?", tran.Connection, tran))
            {
                // The parts are joined with no padding or separators and sent as a VarChar of size
                // 3. For example, "X", "Y" and "Z" give "XYZ". A part shorter or longer than its
                // column would shift the key and match a different row or none.
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 3).Value = countryType + transactionType + code;
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // Each row read overwrites the properties, so if more than one row
                        // matched, the last one read wins.
                        while (reader.Read())
                        {
                            this.NominalAccount = reader.GetString(reader.GetOrdinal("tx_nominal"));
                            // The box and flag columns are logical fields read with GetBoolean.
                            // There is no NVL in this query, so each is read exactly as stored.
                            this.Box6 = reader.GetBoolean(reader.GetOrdinal("tx_box6"));
                            this.Box7 = reader.GetBoolean(reader.GetOrdinal("tx_box7"));
                            this.Box8 = reader.GetBoolean(reader.GetOrdinal("tx_box8"));
                            this.Box9 = reader.GetBoolean(reader.GetOrdinal("tx_box9"));
                            this.Box1 = reader.GetBoolean(reader.GetOrdinal("tx_box1"));
                            this.Box2 = reader.GetBoolean(reader.GetOrdinal("tx_box2"));
                            this.Box4 = reader.GetBoolean(reader.GetOrdinal("tx_box4"));
                            this.EslSupplies = reader.GetBoolean(reader.GetOrdinal("tx_eslsupp"));
                            this.EslProcess = reader.GetBoolean(reader.GetOrdinal("tx_eslproc"));
                            this.SsdPre = reader.GetBoolean(reader.GetOrdinal("tx_ssdpre"));
                            this.SsdPost = reader.GetBoolean(reader.GetOrdinal("tx_ssdpost"));
                            this.SsdSupplies = reader.GetBoolean(reader.GetOrdinal("tx_ssdsupp"));
                            this.EslTrig = reader.GetBoolean(reader.GetOrdinal("tx_esltrig"));
                            this.EslServices = reader.GetBoolean(reader.GetOrdinal("tx_eslserv"));
                            this.ReverseDomesticCharge = reader.GetBoolean(reader.GetOrdinal("tx_domrc"));
                        }
                    }
                }
            }
        }
    }
}
