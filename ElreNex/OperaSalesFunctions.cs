using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;

namespace ElreNex
{
    /// <summary>
    /// Common OLE DB Opera sales functions for use with transaction scope
    /// </summary>
    public static class OperaSalesFunctions
    {
        /// <summary>
        /// Flags to specify which sales customer checks to perform.
        /// </summary>
        [Flags]
        public enum CustomerChecks
        {
            /// <summary>
            /// No checking.
            /// </summary>
            None = 0,

            /// <summary>
            /// Fail if the customer is on stop.
            /// </summary>
            /// <remarks>
            /// A sales customer which is marked on stop will fail any transaction.
            /// </remarks>
            NotOnStop = 1,

            /// <summary>
            /// Fail if the customer is dormant.
            /// </summary>
            /// <remarks>
            /// A sales customer which is marked as dormant cannot be traded with.
            /// </remarks>
            NotDormant = 2
        }

        #region Write memo

        /// <summary>
        /// Appends a line to a sales analysis memo.
        /// </summary>
        /// <param name="memo">The <see cref="StringBuilder"/> memo containing the lines to write.</param>
        /// <param name="salesCode">The sales code to include on the line.</param>
        /// <param name="goods">The value of goods.</param>
        /// <param name="vatCode">The VAT code of the sales code.</param>
        /// <param name="vatValue">The value of VAT applied by sales code.</param>
        /// <param name="quantity">The quantity applied by sales code.</param>
        /// <param name="cost">The cost applied by sales code.</param>
        /// <param name="sl2nl"><b>true</b> if SL to NL is applicable, otherwise <b>false</b>.</param>
        /// <param name="nominalAccount">The nominal account to assign.</param>
        /// <param name="costCentre">The cost centre to assign.</param>
        /// <param name="nominalProject">The nominal project to assign.</param>
        /// <param name="nominalJob">The nominal job to assign.</param>
        /// <param name="sl2jc"><b>true</b> is SL to JC is applicable, otherwise <b>false</b>.</param>
        /// <param name="comment">The comment to write.</param>
        /// <exception cref="ArgumentNullException">The memo <paramref name="memo"/> is null.</exception>
        public static void AddSalesAnalysisLine(this StringBuilder memo, string salesCode, decimal goods, string vatCode, decimal vatValue, decimal quantity, decimal cost, bool sl2nl, string nominalAccount, string costCentre, string nominalProject, string nominalJob, bool sl2jc, string comment)
        {
            if (memo == null) throw new ArgumentNullException(nameof(memo));
            // Each line starts on a new line with fixed-width columns, e.g. a sales code padded to
            // 8 and goods right-aligned in 12 with 2 decimals, so the line sits under the header
            // from SalesTransactionMemo.
            memo.AppendLine().Append($"{salesCode,-8}{goods,12:F2}  {vatCode}{vatValue,12:F2}{quantity,10:F2}{cost,12:F2}");
            if (sl2nl)
            {
                // The nominal details end their own line, so the comment below falls on the next
                // line indented by 20 spaces, after the costing label when SL to JC applies.
                memo.AppendLine($"  {nominalAccount,-8} {costCentre} {nominalProject,-9} {nominalJob}");
                if (sl2jc)
                    memo.Append("Costing Analysis:    ");
                memo.Append(new string(' ', 20));
            }
            // A blank comment is written as a single space so the line is never empty.
            memo.Append(string.IsNullOrWhiteSpace(comment) ? " " : comment);
            memo.AppendLine();
        }

        /// <summary>
        /// Creates a new sales transaction analysis memo.
        /// </summary>
        /// <param name="type">The type of document.</param>
        /// <param name="reference">The reference of the document.</param>
        /// <param name="date">The date of the document.</param>
        /// <param name="tax">The tax codes displayed.</param>
        /// <param name="sl2nl"><b>true</b> if SL to NL is applicable, otherwise <b>false</b>.</param>
        /// <param name="nlProject">The nominal project.</param>
        /// <param name="nlJob">The nominal job.</param>
        public static StringBuilder SalesTransactionMemo(string type, string reference, DateTime date, string tax, bool sl2nl, string nlProject, string nlJob)
        {
            // The header line uses the expanded document type and pads the reference to 20
            // characters so the date lines up.
            var memo = new StringBuilder($"Analysis of {Callarex.ExpandType(type)} {reference,-20} Dated {date:d}");
            memo.AppendLine().AppendLine().Append("Sales Code     Goods  <--- " + tax + " --->       Qty        Cost");
            if (sl2nl)
                memo.Append("  Nominal      ");
            memo.AppendLine($"    {nlProject,-10}{nlJob}");
            return memo;
        }
        #endregion

        #region Customers

        /// <summary>
        /// Determines wether a particular sales account exists in the sales ledger.
        /// </summary>
        /// <param name="account">The sales account to check.</param>
        /// <param name="conn">The connection to check against.</param>
        /// <returns><b>true</b> if the sales account exists, otherwise <b>false</b>.</returns>
        public static bool CustomerExists(string account, OleDbConnection conn)
        {
            return CustomerExists(account, conn, null);
        }

        /// <summary>
        /// Determines wether a particular sales account exists in the sales ledger.
        /// </summary>
        /// <param name="account">The sales account to check.</param>
        /// <param name="tran">The transaction to check against.</param>
        /// <returns><b>true</b> if the sales account exists, otherwise <b>false</b>.</returns>
        /// <exception cref="ArgumentNullException">The transaction <paramref name="tran"/> is <b>null</b>.</exception>
        public static bool CustomerExists(string account, OleDbTransaction tran)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            return CustomerExists(account, tran.Connection, tran);
        }

        /// <summary>
        /// Shared by both public overloads; tran is null when called with a bare connection, which
        /// runs the query outside any transaction.
        /// </summary>
        private static bool CustomerExists(string account, OleDbConnection conn, OleDbTransaction tran)
        {
            // check sales account exists
            using (var comm = new OleDbCommand("SELECT COUNT(*) FROM sname WHERE sn_account=?", conn, tran))
            {
                comm.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                // COUNT(*) is used so any number of matching rows counts as existing; the result
                // is converted with Convert because the provider's scalar type is not fixed.
                return Convert.ToInt32(comm.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Check if a customer code is valid against the Opera profile.
        /// </summary>
        /// <param name="account">The account to check.</param>
        /// <param name="conn">The connection to check against.</param>
        /// <param name="checks">The check to perform on the customer.</param>
        public static string IsCustomerValid(string account, OleDbConnection conn, CustomerChecks checks = CustomerChecks.NotOnStop | CustomerChecks.NotDormant)
        {
            return IsCustomerValid(account, conn, null, checks);
        }

        /// <summary>
        /// Check if a customer code is valid against the Opera profile.
        /// </summary>
        /// <param name="account">The account to check.</param>
        /// <param name="tran">The transaction to check against.</param>
        /// <param name="checks">The check to perform on the customer.</param>
        /// <exception cref="ArgumentNullException">The transaction <paramref name="tran"/> is <b>null</b>.</exception>
        public static string IsCustomerValid(string account, OleDbTransaction tran, CustomerChecks checks = CustomerChecks.NotOnStop | CustomerChecks.NotDormant)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            return IsCustomerValid(account, tran.Connection, tran, checks);
        }

        /// <summary>
        /// Returns an error message rather than throwing, so callers can collect or display
        /// validation failures; the public overloads default to checking both on stop and dormant.
        /// </summary>
        private static string IsCustomerValid(string account, OleDbConnection conn, OleDbTransaction tran, CustomerChecks checks)
        {
            if (string.IsNullOrWhiteSpace(account))
            {
                return "Sales Account is blank.";
            }
            using (var comm = new OleDbCommand("SELECT sn_stop,sn_model,sn_dormant FROM sname\r\nWHERE sn_account=?", conn, tran))
            {
                // The account is upper-cased and padded to 8 characters to match the fixed-width
                // stored key; the other account lookups in this class pass the value as given, so
                // their case and padding are the caller's responsibility.
                comm.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account.ToUpperInvariant().PadRight(8);
                using (var rdr = comm.ExecuteReader())
                {
                    // HasRows is checked before reading so a missing account gives a "not found"
                    // message rather than falling through to the empty-string success result.
                    if (!rdr.HasRows)
                    {
                        return "Sales Account " + account + " not found.";
                    }
                    while (rdr.Read())
                    {
                        // Checks run in a fixed order: on stop, then model, then dormant, so only
                        // the first failing condition is reported. Model accounts are always
                        // rejected, whatever the flags in checks say.
                        if (checks.HasFlag(CustomerChecks.NotOnStop) && rdr.GetBoolean(rdr.GetOrdinal("sn_stop")))
                        {
                            return "Sales Account " + account + " is On Stop.";
                        }
                        if (rdr.GetBoolean(rdr.GetOrdinal("sn_model")))
                        {
                            return "Sales Account " + account + " is a Model Account.";
                        }
                        if (checks.HasFlag(CustomerChecks.NotDormant) && rdr.GetBoolean(rdr.GetOrdinal("sn_dormant")))
                        {
                            return "Sales Account " + account + " is Dormant.";
                        }
                    }
                }
            }
            // An empty string means the customer passed every requested check; any other value is
            // the message to show.
            return string.Empty;
        }

        #endregion

        #region Sales analysis

        /// <summary>
        /// Inserts a record into the sales analysis file.
        /// </summary>
        /// <param name="account">The customer account performing the sale.</param>
        /// <param name="date">The transaction date.</param>
        /// <param name="reference">The transaction reference.</param>
        /// <param name="type">The transaction type.</param>
        /// <param name="cust">The customer details.</param>
        /// <param name="analysisCode">The sales analysis code.</param>
        /// <param name="exVAT">The value of the analysis code, excluding VAT.</param>
        /// <param name="vatValue">The value of the VAT applied to the analysis code.</param>
        /// <param name="vatCode">The VAT code used by the analysis.</param>
        /// <param name="vatRate">The rate of VAT used.</param>
        /// <param name="quantity">The quantity of the products.</param>
        /// <param name="description">The description of the extra analysis code.</param>
        /// <param name="tran">The transaction in which the analysis is being inserted.</param>
        /// <param name="productCode">The product code used in sales analysis.</param>
        /// <param name="nominalProject">The nominal project to apply.</param>
        /// <param name="nominalJob">The nominal job to apply.</param>
        /// <param name="customerType">The customer type override.</param>
        /// <param name="advanced">Indicates if the document has been advanced for printing.</param>
        /// <exception cref="ArgumentNullException">The parameter <paramref name="cust"/> is <b>null</b>.</exception>
        /// <returns>A boolean value indicating the success of the operation.</returns>
        public static bool InsertSAnalRecord(
            string account,
            DateTime date,
            string reference,
            string type,
            CustomerDetails cust,
            string analysisCode,
            decimal exVAT,
            decimal vatValue,
            string vatCode,
            decimal vatRate,
            decimal quantity,
            string description,
            OleDbTransaction tran,
            string productCode = "",
            string nominalProject = "",
            string nominalJob = "",
            string customerType = "",
            bool advanced = false)
        {
            if (cust == null) throw new ArgumentNullException(nameof(cust));
            // VAT country and type are worked out from the customer's country and VAT registration
            // within the same transaction, and feed the VAT details used for the box and ESL flags
            // below.
            var vatCountry = Callarex.EcVatCountry(cust.Country, tran);
            var vatType = Callarex.EcVatType(vatCountry, "S", vatCode, cust.Vrn, tran);
            var vatDetails = new VatDetails(vatCountry, vatType, vatCode, tran);
            // Placeholders are positional in OLE DB, so the parameters must be added in exactly
            // the order of the ? markers; literal values such as .F., 2 and 0 fill the columns
            // that have no parameter, and adding or removing a column means shifting both lists
            // together.
            using (var comm = new OleDbCommand("INSERT INTO sanal (sa_account,sa_daccnt,sa_trdate,sa_crdate,sa_taxdate,\r\nsa_trref,sa_trtype,sa_region,sa_terr,sa_custype,sa_cusanal,sa_regctry,sa_regvat,sa_advance,sa_interbr,sa_country,sa_nrthire,sa_fcdec,\r\nsa_setdisc,sa_ancode,sa_product,sa_trvalue,sa_fcval,sa_vatval,sa_cost,sa_fccost,sa_vatctry,sa_vattype,sa_anvat,sa_vatrate,sa_box6,sa_box8,\r\nsa_box1,sa_eslsupp,sa_eslproc,sa_ssdpre,sa_ssdpost,sa_ssdsupp,sa_qty,sa_netmass,sa_suppqty,sa_ssdval,sa_ssdfval,sa_sentvat,sa_desc,\r\nsa_esltrig,sa_project,sa_job,sa_serv,sa_domrc)\r\nVALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,.F.,?,.F.,2,0,?,?,?,0,?,0,0,?,?,?,?,?,?,?,?,?,?,?,?,?,0,0,0,0,.F.,?,?,?,?,.F.,?)", tran.Connection, tran))
            {
                var created = DateTime.Now;
                // The ledger account takes precedence when the customer has one, while the account
                // passed in is kept as the delivery account; this lets a delivery account post to
                // a separate invoice account.
                comm.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = string.IsNullOrWhiteSpace(cust.LedgerAccount) ? account : cust.LedgerAccount;
                comm.Parameters.Add("@DeliveryAccount", OleDbType.VarChar, 8).Value = account;
                comm.Parameters.Add("@TransactionDate", OleDbType.Date).Value = date;
                comm.Parameters.Add("@CreationDate", OleDbType.Date).Value = created;
                // Tax date is always the transaction date here; the creation date alone uses the
                // current clock.
                comm.Parameters.Add("@TaxDate", OleDbType.Date).Value = date;
                comm.Parameters.Add("@Reference", OleDbType.VarChar, 20).Value = reference;
                comm.Parameters.Add("@Type", OleDbType.VarChar, 1).Value = type;
                comm.Parameters.Add("@Region", OleDbType.VarChar, 3).Value = cust.Region;
                comm.Parameters.Add("@Territory", OleDbType.VarChar, 3).Value = cust.Territory;
                // A non-blank customerType overrides the customer's own type for this line only.
                comm.Parameters.Add("@CustType", OleDbType.VarChar, 3).Value = string.IsNullOrWhiteSpace(customerType) ? cust.CustomerType : customerType;
                comm.Parameters.Add("@CustAnalysis", OleDbType.VarChar, 4).Value = cust.Analysis;
                // The VAT registration country is left blank for customers with no VAT number, so
                // only registered customers carry a registration country.
                comm.Parameters.Add("@VatCountry", OleDbType.VarChar, 2).Value = string.IsNullOrWhiteSpace(cust.Vrn) ? string.Empty : cust.Country;
                comm.Parameters.Add("@VatReg", OleDbType.VarChar, 15).Value = cust.Vrn;
                comm.Parameters.Add("@Advanced", OleDbType.VarChar, 1).Value = advanced.ToYOrN();
                comm.Parameters.Add("@Country", OleDbType.VarChar, 2).Value = cust.Country;
                comm.Parameters.Add("@AnalysisCode", OleDbType.VarChar, 8).Value = analysisCode;
                comm.Parameters.Add("@Product", OleDbType.VarChar, 16).Value = productCode;
                comm.Parameters.Add("@ExVat", OleDbType.Decimal).Value = exVAT;
                comm.Parameters.Add("@VatVal", OleDbType.Decimal).Value = vatValue;
                // Parameter names repeat (@VatCountry appears twice) without conflict because OLE
                // DB binds by position, not by name.
                comm.Parameters.Add("@VatCountry", OleDbType.VarChar, 1).Value = vatCountry;
                comm.Parameters.Add("@VatType", OleDbType.VarChar, 1).Value = vatType;
                comm.Parameters.Add("@VatCode", OleDbType.VarChar, 1).Value = vatCode;
                comm.Parameters.Add("@VatRate", OleDbType.Decimal).Value = vatRate;
                comm.Parameters.Add("@Box6", OleDbType.Boolean).Value = vatDetails.Box6;
                comm.Parameters.Add("@Box8", OleDbType.Boolean).Value = vatDetails.Box8;
                comm.Parameters.Add("@Box1", OleDbType.Boolean).Value = vatDetails.Box1;
                comm.Parameters.Add("@EslSupp", OleDbType.Boolean).Value = vatDetails.EslSupplies;
                comm.Parameters.Add("@EslProc", OleDbType.Boolean).Value = vatDetails.EslProcess;
                comm.Parameters.Add("@SsdPre", OleDbType.Boolean).Value = vatDetails.SsdPre;
                comm.Parameters.Add("@SsdPost", OleDbType.Boolean).Value = vatDetails.SsdPost;
                comm.Parameters.Add("@SsdSupp", OleDbType.Boolean).Value = vatDetails.SsdSupplies;
                comm.Parameters.Add("@Quantity", OleDbType.Decimal).Value = quantity;
                comm.Parameters.Add("@Description", OleDbType.VarChar, 40).Value = description;
                comm.Parameters.Add("@EslTrig", OleDbType.Boolean).Value = vatDetails.EslTrig;
                comm.Parameters.Add("@NominalProject", OleDbType.VarChar, 8).Value = nominalProject;
                comm.Parameters.Add("@NominalJob", OleDbType.VarChar, 8).Value = nominalJob;
                comm.Parameters.Add("@DomesticRC", OleDbType.Boolean).Value = vatDetails.ReverseDomesticCharge;
                // Returns false rather than throwing when no row is inserted; the caller decides
                // whether to roll back the transaction.
                return comm.ExecuteNonQuery() > 0;
            }
        }

        #endregion

        #region Nominal transfer file

        /// <summary>
        /// Inserts a record into the Opera nominal transfer file.
        /// </summary>
        /// <param name="account">The sales account number being posted to.</param>
        /// <param name="costCentre">The cost centre to apply to the record in Nominal.</param>
        /// <param name="type">The document type of the transaction in the Sales Ledger.</param>
        /// <param name="date">The posting date of the transaction.</param>
        /// <param name="value">The value of the transaction.</param>
        /// <param name="reference">The reference of the transaction.</param>
        /// <param name="comment">The comment assigned by the user.</param>
        /// <param name="description">The description for the batch.</param>
        /// <param name="sourceCompany">The source of the company.</param>
        /// <param name="uniqueId">The unique ID to use on the line.</param>
        /// <param name="tran">The transaction class containing information about the current transaction.</param>
        /// <param name="nominalProject">The nominal project code to assign.</param>
        /// <param name="nominalJob">The nominal job code to assign.</param>
        /// <param name="advanced">Indicates if the document has been advanced for printing.</param>
        public static bool InsertSNomlRecord(string account, string costCentre, string type, DateTime date, decimal value, string reference, string comment, string sourceCompany, string description, string uniqueId, OleDbTransaction tran, string nominalProject = "", string nominalJob = "", bool advanced = false)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            // Foreign currency columns are written as blank or zero below, so every nominal
            // transfer record from here is in base currency.
            using (var comm = new OleDbCommand("INSERT INTO snoml (sx_nacnt,sx_ncntr,sx_type,sx_date,sx_value,sx_tref,sx_comment,\r\nsx_done,sx_fcurr,sx_fvalue,sx_fcrate,sx_fcmult,sx_fcdec,sx_srcco,sx_cdesc,sx_project,sx_job,sx_unique,sx_nlpdate) \r\nVALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", tran.Connection, tran))
            {
                comm.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                comm.Parameters.Add("@CostCentre", OleDbType.VarChar, 4).Value = costCentre;
                comm.Parameters.Add("@Type", OleDbType.VarChar, 1).Value = type;
                comm.Parameters.Add("@Date", OleDbType.Date).Value = date;
                comm.Parameters.Add("@Value", OleDbType.Decimal).Value = value;
                comm.Parameters.Add("@Reference", OleDbType.VarChar, 50).Value = reference;
                comm.Parameters.Add("@Comment", OleDbType.VarChar, 50).Value = comment;
                // "A" marks the entry as advanced for printing; otherwise the transferred flag is
                // left blank so it is still pending.
                comm.Parameters.Add("@Transferred", OleDbType.VarChar, 1).Value = (advanced) ? "A" : string.Empty;
                comm.Parameters.Add("@Currency", OleDbType.VarChar, 3).Value = string.Empty;
                comm.Parameters.Add("@ForeignValue", OleDbType.Decimal).Value = 0m;
                comm.Parameters.Add("@ExchangeRate", OleDbType.Decimal).Value = 0m;
                comm.Parameters.Add("@FcMultiply", OleDbType.Boolean).Value = false;
                comm.Parameters.Add("@FcDecimals", OleDbType.Decimal).Value = 0m;
                comm.Parameters.Add("@SourceCompany", OleDbType.VarChar, 1).Value = sourceCompany;
                comm.Parameters.Add("@Description", OleDbType.VarChar, 40).Value = description;
                comm.Parameters.Add("@NominalProject", OleDbType.VarChar, 8).Value = nominalProject;
                comm.Parameters.Add("@NominalJob", OleDbType.VarChar, 8).Value = nominalJob;
                comm.Parameters.Add("@UniqueId", OleDbType.VarChar, 10).Value = uniqueId;
                // The nominal posting date always equals the transaction date.
                comm.Parameters.Add("@NLPostingDate", OleDbType.Date).Value = date;
                return comm.ExecuteNonQuery() > 0;
            }
        }
        #endregion

        #region Sales transactions file

        /// <summary>
        /// Inserts a record into the Opera sales transations file.
        /// </summary>
        /// <param name="account">The sales account which the transaction is being performed.</param>
        /// <param name="date">The transaction date.</param>
        /// <param name="reference">The transaction reference.</param>
        /// <param name="customerReference">The transaction reference.</param>
        /// <param name="type">The transaction type.</param>
        /// <param name="value">The transaction value.</param>
        /// <param name="vatValue">The transaction VAT value.</param>
        /// <param name="cust">The customer details.</param>
        /// <param name="memo">The memo to include on the record.</param>
        /// <param name="stUnique">The unique key to use.</param>
        /// <param name="tran">The transaction to use.</param>
        /// <param name="customerType">The customer type.</param>
        /// <param name="advanced">Indicates if the document has been advanced for printing.</param>
        /// <exception cref="ArgumentNullException">The transaction <paramref name="tran"/> is <b>null</b>; or
        /// the customer <paramref name="cust"/> is <b>null</b>; or the memo <paramref name="memo"/> is <b>null</b>.</exception>
        public static bool InsertSTranRecord(string account, DateTime date, string reference, string customerReference, string type, decimal value, decimal vatValue, CustomerDetails cust, StringBuilder memo, string stUnique, OleDbTransaction tran, string customerType = "", bool advanced = false)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            if (cust == null) throw new ArgumentNullException(nameof(cust));
            if (memo == null) throw new ArgumentNullException(nameof(memo));
            // As with the analysis insert, the order of parameters must match the ? markers
            // exactly, with literals filling the settlement amounts, foreign currency and flag
            // columns.
            using (var comm = new OleDbCommand("INSERT INTO stran (st_account,st_trdate,st_trref,\r\nst_custref,st_trtype,st_trvalue,st_vatval,st_trbal,st_crdate,st_advance,st_memo,st_set1day,st_set1,st_set2day,\r\nst_set2,st_dueday,st_fcrate,st_fcdec,st_fcval,st_fcbal,st_fcmult,st_binrep,st_unique,st_region,st_terr,st_type,\r\nst_delacc,st_revchrg,st_nlpdate) \r\nVALUES (?,?,?,?,?,?,?,?,?,?,?,?,0,?,0,?,0,0,0,0,.F.,.F.,?,?,?,?,?,.F.,?)", tran.Connection, tran))
            {
                var created = DateTime.Now;
                comm.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = string.IsNullOrWhiteSpace(cust.LedgerAccount) ? account : cust.LedgerAccount;
                comm.Parameters.Add("@Date", OleDbType.Date).Value = date;
                comm.Parameters.Add("@Reference", OleDbType.VarChar, 20).Value = reference;
                comm.Parameters.Add("@CustomerReference", OleDbType.VarChar, 20).Value = customerReference;
                comm.Parameters.Add("@Type", OleDbType.VarChar, 1).Value = type;
                // The stored value and the outstanding balance both start at the gross amount,
                // e.g. goods 100.00 with VAT 20.00 gives 120.00 for each, so a new transaction is
                // fully unpaid.
                comm.Parameters.Add("@Value", OleDbType.Decimal).Value = value + vatValue;
                comm.Parameters.Add("@VatValue", OleDbType.Decimal).Value = vatValue;
                comm.Parameters.Add("@Balance", OleDbType.Decimal).Value = value + vatValue;
                comm.Parameters.Add("@CreationDate", OleDbType.Date).Value = created;
                comm.Parameters.Add("@Advanced", OleDbType.VarChar, 1).Value = advanced.ToYOrN();
                // The memo is written as its whole text, including the header from
                // SalesTransactionMemo and every line appended to it.
                comm.Parameters.Add("@Memo", OleDbType.VarChar).Value = memo.ToString();
                comm.Parameters.Add("@Set1Day", OleDbType.Decimal).Value = cust.Set1Day;
                comm.Parameters.Add("@Set2Day", OleDbType.Decimal).Value = cust.Set2Day;
                // The due date is worked out from the transaction date using the customer's due
                // date type and number of days.
                comm.Parameters.Add("@DueDate", OleDbType.Date).Value = Callarex.GetDueDate(date, cust.DueDateType, cust.DueDateDays);
                comm.Parameters.Add("@UniqueId", OleDbType.VarChar, 10).Value = stUnique;
                comm.Parameters.Add("@Region", OleDbType.VarChar, 3).Value = cust.Region;
                comm.Parameters.Add("@Territory", OleDbType.VarChar, 3).Value = cust.Territory;
                comm.Parameters.Add("@CustType", OleDbType.VarChar, 3).Value = string.IsNullOrWhiteSpace(customerType) ? cust.CustomerType : customerType;
                // The delivery account is always the account passed in, even when the record is
                // posted to the customer's ledger account.
                comm.Parameters.Add("@DeliveryAccount", OleDbType.VarChar, 8).Value = account;
                comm.Parameters.Add("@NLPostingDate", OleDbType.Date).Value = date;
                return comm.ExecuteNonQuery() > 0;
            }
        }

        #endregion

        #region Stock

        /// <summary>
        /// Check if a sales code is valid against the Opera profile.
        /// </summary>
        /// <param name="salesCode">The sales code to check.</param>
        /// <param name="conn">The connection to check against.</param>
        public static string IsSalesCodeValid(string salesCode, OleDbConnection conn)
        {
            return IsSalesCodeValid(salesCode, conn, null);
        }

        /// <summary>
        /// Check if a sales code is valid against the Opera profile.
        /// </summary>
        /// <param name="salesCode">The sales code to check.</param>
        /// <param name="tran">The transaction to check against.</param>
        /// <exception cref="ArgumentNullException">The transaction <paramref name="tran"/> is <b>null</b>.</exception>
        public static string IsSalesCodeValid(string salesCode, OleDbTransaction tran)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            return IsSalesCodeValid(salesCode, tran.Connection, tran);
        }

        private static string IsSalesCodeValid(string salesCode, OleDbConnection conn, OleDbTransaction tran)
        {
            if (string.IsNullOrWhiteSpace(salesCode))
            {
                return "Sales Code is blank.";
            }
            using (var comm = new OleDbCommand("SELECT COUNT(*) FROM ssale\r\nWHERE ss_acode=?", conn, tran))
            {
                comm.Parameters.Add("@SalesCode", OleDbType.VarChar, 8).Value = salesCode;
                if (Convert.ToInt32(comm.ExecuteScalar()) == 0)
                {
                    return "Sales Code " + salesCode + " not found.";
                }
            }
            return string.Empty;
        }

        #endregion

        #region Territory

        /// <summary>
        /// Check if a territory is valid against the Opera profile.
        /// </summary>
        /// <param name="territory">The territory to check.</param>
        /// <param name="conn">The connection to check against.</param>
        public static string IsTerritoryValid(string territory, OleDbConnection conn)
        {
            return IsTerritoryValid(territory, conn, null);
        }

        /// <summary>
        /// Check if a territory is valid against the Opera profile.
        /// </summary>
        /// <param name="territory">The terrtory to check.</param>
        /// <param name="tran">The transaction to check against.</param>
        /// <exception cref="ArgumentNullException">The transaction <paramref name="tran"/> is <b>null</b>.</exception>
        public static string IsTerritoryValid(string territory, OleDbTransaction tran)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            return IsTerritoryValid(territory, tran.Connection, tran);
        }

        private static string IsTerritoryValid(string territory, OleDbConnection conn, OleDbTransaction tran)
        {
            if (string.IsNullOrWhiteSpace(territory))
            {
                return "Territory is blank.";
            }
            // The key is matched against the concatenation of lookup type and code, so "T" selects
            // the territory lookups; a 3-character territory gives a 4-character key, which is why
            // the parameter is sized 4. The code is upper-cased to match stored codes, while the
            // message below echoes the territory as supplied.
            using (var comm = new OleDbCommand("SELECT COUNT(*) FROM slook\r\nWHERE lk_type+lk_code=?", conn, tran))
            {
                comm.Parameters.Add("@Key", OleDbType.VarChar, 4).Value = "T" + territory.ToUpperInvariant();
                if (Convert.ToInt32(comm.ExecuteScalar()) == 0)
                {
                    return "Territory " + territory + " not found.";
                }
            }
            return string.Empty;
        }

        #endregion

        #region Accounting

        /// <summary>
        /// Determines whether a sales invoice already exists.
        /// </summary>
        /// <param name="account">The account number to check against.</param>
        /// <param name="date">The transaction date.</param>
        /// <param name="reference">The transaction reference.</param>
        /// <param name="conn">The database connection to verify against.</param>
        /// <returns><b>true</b> if an invoice with the transaction already exists; otherwise <b>false</b>.</returns>
        public static bool SalesInvoiceExists(string account, DateTime date, string reference, OleDbConnection conn)
        {
            return SalesInvoiceExists(account, date, reference, conn, null);
        }

        /// <summary>
        /// Determines whether a sales invoice already exists.
        /// </summary>
        /// <param name="account">The account number to check against.</param>
        /// <param name="date">The transaction date.</param>
        /// <param name="reference">The transaction reference.</param>
        /// <param name="tran">The database transaction to verify against.</param>
        /// <returns><b>true</b> if an invoice with the transaction already exists; otherwise <b>false</b>.</returns>
        /// <exception cref="ArgumentNullException">The transaction <paramref name="tran"/> is <b>null</b>.</exception>
        public static bool SalesInvoiceExists(string account, DateTime date, string reference, OleDbTransaction tran)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            return SalesInvoiceExists(account, date, reference, tran.Connection, tran);
        }

        private static bool SalesInvoiceExists(string account, DateTime date, string reference, OleDbConnection conn, OleDbTransaction tran)
        {
            // A duplicate is an existing transaction with the same account, date and reference;
            // the account is compared as passed, so a caller using a ledger account must pass that
            // account here.
            using (var comm = new OleDbCommand("SELECT COUNT(*) FROM stran WHERE st_account=? .AND. st_trdate=? .AND. st_trref=?", conn, tran))
            {
                comm.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                comm.Parameters.Add("@Date", OleDbType.Date).Value = date;
                comm.Parameters.Add("@Reference", OleDbType.VarChar, 20).Value = reference;
                return Convert.ToInt32(comm.ExecuteScalar()) > 0;
            }
        }
        #endregion

        #region Balance

        /// <summary>
        /// Updates the balance, turnover and last invoice date of a customer.
        /// </summary>
        /// <param name="account">The customer account number.</param>
        /// <param name="value">The value of the sale excluding VAT.</param>
        /// <param name="vatValue">The value of VAT.</param>
        /// <param name="date">The Date of the transaction.</param>
        /// <param name="tran">The transaction to use.</param>
        /// <returns>A boolean value indicating the success of the operation.</returns>
        /// <exception cref="ArgumentNullException">The transaction <paramref name="tran"/> is <b>null</b>.</exception>
        public static bool UpdateCustomerBalance(string account, decimal value, decimal vatValue, DateTime date, OleDbTransaction tran)
        {
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            // Balance and turnover are updated in place with a single statement, so concurrent
            // postings add rather than overwrite, and the last invoice date only moves forward
            // because of MAX.
            using (var comm = new OleDbCommand("UPDATE sname SET sn_currbal = sn_currbal + ?, sn_trnover = sn_trnover + ?,\r\nsn_lastinv = MAX(sn_lastinv,?) WHERE sn_account = ?", tran.Connection, tran))
            {
                // The balance grows by the gross amount while turnover grows by the net amount
                // only, e.g. 100.00 plus 20.00 VAT adds 120.00 to the balance and 100.00 to
                // turnover.
                comm.Parameters.Add("@Balance", OleDbType.Decimal).Value = value + vatValue;
                comm.Parameters.Add("@Turnover", OleDbType.Decimal).Value = value;
                comm.Parameters.Add("@Date", OleDbType.Date).Value = date;
                comm.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                // Returns false when no customer row matches the account.
                return comm.ExecuteNonQuery() > 0;
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// Expand an Opera sales lookup
        /// </summary>
        /// <param name="type">A sales lookup</param>
        /// <returns>The description of the lookup</returns>
        public static string ExpandLookup(string type)
        {
            // Unknown lookup types give "UNDEF" rather than throwing; a null type still throws
            // from the dictionary lookup.
            string desc = "UNDEF";
            var lookups = new Dictionary<string, string>
            {
                {"D", "Despatch Method"},
                {"G", "Region"},
                {"R", "Route"},
                {"T", "Territory"},
                {"Y", "Customer Type"}
            };
            // Lookup is case-sensitive, so only the upper-case letters listed match.
            if (lookups.ContainsKey(type)) desc = lookups[type];
            return desc;
        }
        #endregion
    }
}
