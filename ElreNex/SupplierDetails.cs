/*
 * Loads a supplier account from pname, together with its terms (pterms) and profile (pprfls) rows,
 * in one query. The public constructors take either a bare connection or a transaction, and both
 * pass to the private three-argument constructor, which reads the row. Fields from the two
 * left-joined tables are read with null-tolerant casts and fallbacks, while pname fields use typed
 * getters. When no supplier matches, every property keeps its default.
 */
namespace ElreNex
{
    using System;
    using System.Data.OleDb;

    public class SupplierDetails
    {
        public string Name { get; private set; }
        public string Currency { get; private set; }
        public string VatCode { get; private set; }
        public string CreditorsControl { get; private set; }
        public decimal OverallDiscount { get; private set; }
        public int DueDateType { get; private set; }
        public int DueDateDays { get; private set; }
        public int Set1Day { get; private set; }
        public decimal Set1Percent { get; private set; }
        public int Set2Day { get; private set; }
        public decimal Set2Percent { get; private set; }
        public string Analysis { get; private set; }
        public string SupplierType { get; private set; }
        public string SupplyCode { get; private set; }
        public string Country { get; private set; }
        public bool NorthernIreland { get; private set; }
        public string Vrn { get; private set; }
        public string DeliveryTerms { get; private set; }
        public string NatureOfTransaction { get; private set; }
        public string ModeOfTransport { get; private set; }
        public bool InterBranch { get; private set; }
        public string Project { get; private set; }
        public string Department { get; private set; }

        public SupplierDetails()
        {
        }

        /// <summary>
        /// Runs the query on the connection with a null transaction, so it is not enlisted in any
        /// transaction.
        /// </summary>
        public SupplierDetails(string account, OleDbConnection conn) : this(account, conn, null)
        {
        }

        /// <summary>
        /// CheckNonNull is called once for the connection and once for the transaction argument.
        /// Either call throws ArgumentNullException on null before the query runs.
        /// </summary>
        public SupplierDetails(string account, OleDbTransaction tran) : this(account, CheckNonNull(tran).Connection, CheckNonNull(tran))
        {
        }

        private static OleDbTransaction CheckNonNull(OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            return tran;
        }

        /// <summary>
        /// All reading happens in this constructor, so the two public entry points differ only in
        /// whether a transaction is attached.
        /// </summary>
        private SupplierDetails(string account, OleDbConnection conn, OleDbTransaction tran)
        {
            // Each join key depends on whether the supplier names a terms or profile code. With a
            // blank pn_tprfl, the key is the blank code followed by pn_account, so it finds a row
            // specific to that account. With a code set, the key is that code followed by
            // SPACE(8), so it finds a shared row whose account part is blank. The pprfls join
            // follows the same rule using pn_sprfl.
            using (OleDbCommand cmd = new OleDbCommand("SELECT pn_name,pn_suptype,pn_analsys,pn_defsupp,\r\npn_ctry,pn_nrthire,pn_vrn,pn_delt,pn_ntrn,pn_mtrn,pn_branch,pn_project,pn_job,pr_odisc,pr_set1day,pr_set1pct,pr_set2day,pr_set2pct,\r\npr_termtyp,pr_termday,pc_currncy,pc_crdctrl,pc_vatcode\r\nFROM pname\r\nLEFT JOIN pterms ON pn_tprfl+IIF(EMPTY(pn_tprfl),pn_account,SPACE(8))=pr_code+pr_account\r\nLEFT JOIN pprfls ON pn_sprfl+IIF(EMPTY(pn_sprfl),pn_account,SPACE(8))=pc_code+pc_account WHERE pn_account=?", conn, tran))
            {
                // The account is sent as an 8-character VarChar and matched by equality with
                // pn_account.
                cmd.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            this.Name = reader.GetString(reader.GetOrdinal("pn_name"));
                            // The terms and profile rows are left joined, so their fields are null
                            // when the row is missing; as for customers, the terms are then 1
                            // (days) and the rest blank or 0.
                            this.Currency = reader["pc_currncy"] as string ?? string.Empty;
                            this.VatCode = reader["pc_vatcode"] as string ?? string.Empty;
                            this.CreditorsControl = reader["pc_crdctrl"] as string ?? string.Empty;
                            this.OverallDiscount = reader["pr_odisc"] as decimal? ?? 0;
                            // The "as decimal?" cast yields null for DBNull and for any value that
                            // is not a boxed decimal, so both cases fall back to the default. The
                            // result is then truncated to int; a missing terms row gives
                            // DueDateType 1.
                            this.DueDateType = (int)(reader["pr_termtyp"] as decimal? ?? 1);
                            this.DueDateDays = (int)(reader["pr_termday"] as decimal? ?? 0);
                            this.Set1Day = (int)(reader["pr_set1day"] as decimal? ?? 0);
                            this.Set1Percent = reader["pr_set1pct"] as decimal? ?? 0;
                            this.Set2Day = (int)(reader["pr_set2day"] as decimal? ?? 0);
                            this.Set2Percent = reader["pr_set2pct"] as decimal? ?? 0;
                            // pname drives the query, so when a row is returned these columns are
                            // read directly with typed getters and no null fallback.
                            this.Analysis = reader.GetString(reader.GetOrdinal("pn_analsys"));
                            this.SupplierType = reader.GetString(reader.GetOrdinal("pn_suptype"));
                            this.SupplyCode = reader.GetString(reader.GetOrdinal("pn_defsupp"));
                            this.Project = reader.GetString(reader.GetOrdinal("pn_project"));
                            this.Department = reader.GetString(reader.GetOrdinal("pn_job"));
                            this.Country = reader.GetString(reader.GetOrdinal("pn_ctry"));
                            // The Northern Ireland and inter-branch indicators are logical columns
                            // read with GetBoolean.
                            this.NorthernIreland = reader.GetBoolean(reader.GetOrdinal("pn_nrthire"));
                            this.DeliveryTerms = reader.GetString(reader.GetOrdinal("pn_delt"));
                            this.NatureOfTransaction = reader.GetString(reader.GetOrdinal("pn_ntrn"));
                            this.ModeOfTransport = reader.GetString(reader.GetOrdinal("pn_mtrn"));
                            this.InterBranch = reader.GetBoolean(reader.GetOrdinal("pn_branch"));
                            this.Vrn = reader.GetString(reader.GetOrdinal("pn_vrn"));
                        }
                    }
                }
            }
        }
    }
}
