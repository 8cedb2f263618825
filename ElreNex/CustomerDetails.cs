/*
 * Loads one account's details from sname, joined to its sterms and sprfls rows, into read-only
 * properties through a parameterised query. The private constructor does the work; the public ones
 * only supply a licence, a connection or a transaction. When the account has a ledger account, the
 * same command runs again for it and overwrites the name, Vrn, discount, settlement, term,
 * currency and control values. Extra pricing and courier columns are read only when the licence
 * equals _lordafenLicence.
 */
using ElreNex.Properties;
using System;
using System.Data.OleDb;
using System.Resources;
using System.Text;

namespace ElreNex
{
    public class CustomerDetails
    {
        /// <summary>
        /// Only an exact match with the licence argument adds and reads the extra columns.
        /// </summary>
        const string _lordafenLicence = "22361";

        public string Name { get; private set; }
        public string Analysis { get; private set; }
        public string Country { get; private set; }
        public string DefaultWare { get; private set; }
        public string DeliveryTerms { get; private set; }
        public string Despatch { get; private set; }
        public string InvoiceAccount { get; private set; }
        public string LedgerAccount { get; private set; }
        public string ModeOfTransport { get; private set; }
        public string NatureOfTransaction { get; private set; }
        public string PriceList { get; private set; }
        public decimal OverallDiscount { get; private set; }
        public int Priority { get; private set; }
        public string Region { get; private set; }
        public string Route { get; private set; }
        public int Set1Day { get; private set; }
        public decimal Set1Percent { get; private set; }
        public int Set2Day { get; private set; }
        public decimal Set2Percent { get; private set; }
        public string Territory { get; private set; }
        public string VatCode { get; private set; }
        public string Vrn { get; private set; }
        public string Project { get; private set; }
        public string Department { get; private set; }
        public string CustomerType { get; private set; }
        public string Currency { get; private set; }
        public string DebtorsControl { get; private set; }
        public int DueDateType { get; private set; }
        public int DueDateDays { get; private set; }
        public int PriceListType { get; private set; }
        public string PriceListBand { get; private set; }
        public decimal Courier { get; private set; }
        public string SpecialInstructionsCode { get; private set; }
        public string PriceList2 { get; private set; }
        public bool ExemptFromSurcharges { get; private set; }

        /// <summary>
        /// Leaves every property at its default; nothing is queried.
        /// </summary>
        public CustomerDetails()
        {

        }

        /// <summary>
        /// Passes an empty licence, so the extra columns are never requested.
        /// </summary>
        public CustomerDetails(string account, OleDbConnection conn)
            : this(account, string.Empty, conn, null)
        {
        }

        public CustomerDetails(string account, string operaLicence, OleDbConnection conn)
            : this(account, operaLicence, conn, null)
        {
        }

        /// <summary>
        /// CheckNonNull runs before .Connection is read, so a null transaction gives
        /// ArgumentNullException rather than a NullReferenceException.
        /// </summary>
        public CustomerDetails(string account, OleDbTransaction tran)
            : this(account, string.Empty, CheckNonNull(tran).Connection, CheckNonNull(tran))
        {
        }

        private static OleDbTransaction CheckNonNull(OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException(nameof(tran));
            }
            return tran;
        }

        CustomerDetails(string account, string operaLicence, OleDbConnection conn, OleDbTransaction tran)
        {
            // NVL fills in defaults for sterms and sprfls columns that are null when a LEFT JOIN
            // finds no row. For example, with no terms row sr_termtyp becomes 1, sr_termday 0, and
            // the code columns become padded blanks.
            StringBuilder commandSql = new StringBuilder(
@"sn_name,sn_region,sn_terrtry,sn_custype,
sn_analsys,sn_stmntac,sn_invceac,sn_priorty,sn_dwar,sn_desp,sn_route,sn_ctry,sn_vrn,sn_delt,sn_ntrn,sn_mtrn,
sn_project,sn_job,NVL(sr_prclist,SPACE(8)) AS sr_prclist,NVL(sr_ovdisc,00.00) AS sr_ovdisc,
NVL(sr_set1day,00) AS sr_set1day,NVL(sr_set1pct,00.00) AS sr_set1pct,NVL(sr_set2day,00) AS sr_set2day,
NVL(sr_set2pct,00.00) AS sr_set2pct,NVL(sr_termtyp,1) AS sr_termtyp,NVL(sr_termday,000) AS sr_termday,
NVL(sc_currncy,'   ') AS sc_currncy,NVL(sc_dbtctrl,SPACE(13)) AS sc_dbtctrl,NVL(sc_vatcode,' ') AS sc_vatcode");

            if (operaLicence == _lordafenLicence)
            {
                // this part of the query won't execute under Opera II as these fields don't exist
                commandSql.Append(",sn_pltype,sn_plband,csn_ship,csn_sicode,csr_prlst2,csn_exesur");
            }
            // The joins pick a profile row by code when sn_tprfl or sn_cprfl is set: code plus
            // eight spaces must equal code plus a blank account. When the profile field is empty,
            // they match the row keyed by the account itself.
            using (var command = new OleDbCommand($@"SELECT {commandSql} FROM sname
LEFT JOIN sterms ON sn_tprfl+IIF(EMPTY(sn_tprfl),sn_account,SPACE(8))=sr_code+sr_account
LEFT JOIN sprfls ON sn_cprfl+IIF(EMPTY(sn_cprfl),sn_account,SPACE(8))=sc_code+sc_account WHERE sn_account=?", conn, tran))
            {
                // The ? placeholder is positional. The name @Account is used only to find this
                // parameter again for the ledger lookup.
                command.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // Each row overwrites the properties, so with several rows the last one
                        // wins. With none, the strings stay null and the numbers stay zero.
                        while (reader.Read())
                        {
                            Name = reader.GetString(reader.GetOrdinal("sn_name"));
                            Region = reader.GetString(reader.GetOrdinal("sn_region"));
                            Territory = reader.GetString(reader.GetOrdinal("sn_terrtry"));
                            CustomerType = reader.GetString(reader.GetOrdinal("sn_custype"));
                            Analysis = reader.GetString(reader.GetOrdinal("sn_analsys"));
                            // Numeric columns come back as decimal, and the int cast truncates
                            // toward zero, e.g. 2.9 becomes 2.
                            Priority = (int)reader.GetDecimal(reader.GetOrdinal("sn_priorty"));
                            DefaultWare = reader.GetString(reader.GetOrdinal("sn_dwar"));
                            Despatch = reader.GetString(reader.GetOrdinal("sn_desp"));
                            Route = reader.GetString(reader.GetOrdinal("sn_route"));
                            Country = reader.GetString(reader.GetOrdinal("sn_ctry"));
                            Vrn = reader.GetString(reader.GetOrdinal("sn_vrn"));
                            DeliveryTerms = reader.GetString(reader.GetOrdinal("sn_delt"));
                            NatureOfTransaction = reader.GetString(reader.GetOrdinal("sn_ntrn"));
                            ModeOfTransport = reader.GetString(reader.GetOrdinal("sn_mtrn"));
                            PriceList = reader.GetString(reader.GetOrdinal("sr_prclist"));
                            OverallDiscount = reader.GetDecimal(reader.GetOrdinal("sr_ovdisc"));
                            Set1Day = (int)reader.GetDecimal(reader.GetOrdinal("sr_set1day"));
                            Set1Percent = reader.GetDecimal(reader.GetOrdinal("sr_set1pct"));
                            Set2Day = (int)reader.GetDecimal(reader.GetOrdinal("sr_set2day"));
                            Set2Percent = reader.GetDecimal(reader.GetOrdinal("sr_set2pct"));
                            DueDateType = (int)reader.GetDecimal(reader.GetOrdinal("sr_termtyp"));
                            DueDateDays = (int)reader.GetDecimal(reader.GetOrdinal("sr_termday"));
                            Currency = reader.GetString(reader.GetOrdinal("sc_currncy"));
                            DebtorsControl = reader.GetString(reader.GetOrdinal("sc_dbtctrl"));
                            VatCode = reader.GetString(reader.GetOrdinal("sc_vatcode"));
                            LedgerAccount = reader.GetString(reader.GetOrdinal("sn_stmntac"));
                            InvoiceAccount = reader.GetString(reader.GetOrdinal("sn_invceac"));
                            Project = reader.GetString(reader.GetOrdinal("sn_project"));
                            Department = reader.GetString(reader.GetOrdinal("sn_job"));

                            if (operaLicence == _lordafenLicence)
                            {
                                PriceListType = (int)reader.GetDecimal(reader.GetOrdinal("sn_pltype"));
                                PriceListBand = reader.GetString(reader.GetOrdinal("sn_plband"));
                                Courier = reader.GetDecimal(reader.GetOrdinal("csn_ship"));
                                SpecialInstructionsCode = reader.GetString(reader.GetOrdinal("csn_sicode"));
                                // The indexer with as string turns DBNull into an empty string
                                // instead of throwing the way GetString does.
                                PriceList2 = reader["csr_prlst2"] as string ?? string.Empty;
                                ExemptFromSurcharges = reader.GetBoolean(reader.GetOrdinal("csn_exesur"));
                            }
                        }
                    }
                }
                // When no first row was found, LedgerAccount is null and this second lookup is
                // skipped.
                if (!string.IsNullOrWhiteSpace(LedgerAccount))
                {
                    // Reuses the same SQL, so the ledger row gets the same joins and defaults.
                    // Properties not overwritten below, including the licence-only ones, keep the
                    // first account's values.
                    command.Parameters["@Account"].Value = LedgerAccount;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // just get the values from the ledger account which must be
                                // linked to the master account
                                Name = reader.GetString(reader.GetOrdinal("sn_name"));
                                Vrn = reader.GetString(reader.GetOrdinal("sn_vrn"));
                                OverallDiscount = reader.GetDecimal(reader.GetOrdinal("sr_ovdisc"));
                                Set1Day = (int)reader.GetDecimal(reader.GetOrdinal("sr_set1day"));
                                Set1Percent = reader.GetDecimal(reader.GetOrdinal("sr_set1pct"));
                                Set2Day = (int)reader.GetDecimal(reader.GetOrdinal("sr_set2day"));
                                Set2Percent = reader.GetDecimal(reader.GetOrdinal("sr_set2pct"));
                                DueDateType = (int)reader.GetDecimal(reader.GetOrdinal("sr_termtyp"));
                                DueDateDays = (int)reader.GetDecimal(reader.GetOrdinal("sr_termday"));
                                Currency = reader.GetString(reader.GetOrdinal("sc_currncy")) ?? string.Empty;
                                DebtorsControl = reader.GetString(reader.GetOrdinal("sc_dbtctrl")) ?? string.Empty;
                            }
                        }
                    }
                }
            }
        }
    }
}
