/*
 * Formats purchase-transaction memo text and writes purchase records through OleDb, all on the
 * connection of a caller-supplied transaction so the writes commit or roll back together.
 * PurchaseTransactionMemo starts a memo with a heading and column titles, AddPurchaseAnalysisLine
 * appends one fixed-width row per analysis line, and InsertPTranRecord stores the finished memo
 * text with the transaction header. InsertPAnalRecord and InsertPnomlRecord add analysis and
 * nominal rows, and UpdateSupplierBalance adjusts the supplier totals. IsSupplierValid and
 * PurchaseInvoiceExists are read-only checks that accept either a bare connection or a
 * transaction.
 */
using System;
using System.Data.OleDb;
using System.Text;

namespace ElreNex
{
    public static class OperaPurchaseFunctions
    {
        // POP.clsPurchase ->
        public static void AddPurchaseAnalysisLine(this StringBuilder memo, string supplyCode, string comment, decimal goodsValue, string vatCode, decimal vatValue,
                                                   decimal quantity, bool pl2nl, string nominalAccount, string costCentre, string nominalProject, string nominalJob,
                                                   bool pir2jc)
        {
            // Appends one analysis row to an existing memo; with pl2nl the nominal account, cost
            // centre, project and job follow on the same line.
            if (memo == null)
            {
                throw new System.ArgumentNullException(nameof(memo));
            }
            // AppendLine comes first so each row begins on a fresh line. Widths are padded: {0,-8}
            // left-aligns in 8 characters, and {2,12:F2} right-aligns with two decimals, so a
            // goods value of 1234.5 becomes five spaces followed by "1234.50".
            memo.AppendLine().Append(string.Format("{0,-8} {1,-30}{2,12:F2} {3}{4,12:F2}{5,10:F2}", supplyCode, comment, goodsValue, vatCode, vatValue, quantity));
            if (pl2nl)
            {
                // AppendLine here ends the row, so any costing text and padding below go onto the
                // next line.
                memo.AppendLine(string.Format(" {0,-8} {1} {2,-9} {3}", nominalAccount, costCentre, nominalProject, nominalJob));
                if (pir2jc)
                {
                    memo.Append("Costing Analysis:    ");
                }
                // The 20 spaces are appended whenever pl2nl is set, whether or not the costing
                // label was written.
                memo.Append(new string(' ', 20));
            }
            // Ends the row; without pl2nl this is the only line break after the formatted values.
            memo.AppendLine();
        }

        /// <summary>
        /// Returns a new StringBuilder holding the heading and column titles, ready for
        /// AddPurchaseAnalysisLine rows and later for InsertPTranRecord's memo argument.
        /// </summary>
        public static StringBuilder PurchaseTransactionMemo(string type, string reference, DateTime date, string tax, bool pl2nl, string nlProject, string nlJob)
        {
            // The reference is left-aligned in 20 characters, and {2:d} gives the short date
            // pattern of the current culture.
            StringBuilder memo = new StringBuilder(string.Format("Analysis of {0} {1,-20} Dated {2:d}", Callarex.ExpandType(type), reference, date));
            // The tax text sits between the arrows over the VAT column, so its length shifts the
            // Qty title to the right.
            memo.AppendLine().Append("Supply" + new string(' ', 40) + "Goods  <--- " + tax + " --->       Qty ");
            if (pl2nl)
            {
                memo.Append(" Nominal  ");
            }
            // The project and job titles are written on every memo, while the Nominal title only
            // appears when pl2nl is set.
            memo.AppendLine(string.Format("    {0,-10}{1}", nlProject, nlJob));
            memo.AppendLine();
            return memo;
        }
        // <- POP.clsPurchase

        // POP.clsPurchaseFunctions ->
        public static bool InsertPAnalRecord(string account, DateTime date, string reference, string type, SupplierDetails supp,
                                             string analysisCode, decimal value, decimal vatValue, string vatCountry, string vatType, string vatCode,
                                             OleDbTransaction tran, string nominalProject = "", string nominalJob = "")
        {
            // Inserts one panal row, combining the caller's values with supplier fields, flags
            // read from the analysis code and VAT code, and a VAT rate looked up for the
            // transaction date. Returns true when at least one row was inserted.
            if (supp == null)
            {
                throw new System.ArgumentNullException(nameof(supp));
            }
            // Both lookups run inside the same transaction so they can see rows written earlier in
            // it.
            SupplyCodeDetails supplyCode = new SupplyCodeDetails(analysisCode, tran);
            VatDetails vatDetails = new VatDetails(vatCountry, vatType, vatCode, tran);

            // The rate is looked up for the transaction date, so the same VAT code can give
            // different rates on different dates.
            decimal vatRate = Callarex.GetVatRate(vatCountry, vatType, vatCode, date, tran);

            // OleDb placeholders are positional: parameters must be added in exactly the order of
            // the question marks, and the names given to Parameters.Add are ignored. Constant
            // columns such as the literal 'N', 2, 'H', 'P' and the .F. logical take no parameter.
            string cmd = @"INSERT INTO panal (pa_account,pa_daccnt,pa_trdate,
pa_crdate,pa_taxdate,pa_trref,pa_trtype,pa_suptype,pa_supanal,pa_regctry,pa_regvat,pa_advance,pa_interbr,pa_country,
pa_nrthire,pa_fcdec,pa_setdisc,pa_ancode,pa_trvalue,pa_fcval,pa_vatval,pa_cost,pa_fccost,pa_vatctry,pa_vattype,
pa_anvat,pa_vatrate,pa_box7,pa_box9,pa_box2,pa_box4,pa_ssdpre,pa_ssdpost,pa_ssdsupp,pa_netmass,pa_suppqty,pa_ssdval,
pa_ssdfval,pa_sentvat,pa_project,pa_job,pa_qty,pa_box1,pa_box6,pa_domrc)
VALUES (?,?,?,?,?,?,?,?,?,?,?,'N',?,?,?,2,?,?,?,0,?,0,0,'H','P',?,?,?,?,?,?,?,?,?,0,0,0,0,.F.,?,?,?,?,?,?)";

            using (OleDbCommand command = new OleDbCommand(cmd, tran.Connection, tran))
            {
                // The creation date is the current clock time, while the transaction date and tax
                // point both come from the date argument.
                DateTime now = DateTime.Now;
                command.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                command.Parameters.Add("@DeliveryAccount", OleDbType.VarChar, 8).Value = account;
                command.Parameters.Add("@TransactionDate", OleDbType.Date).Value = date;
                command.Parameters.Add("@CreationDate", OleDbType.Date).Value = now;
                command.Parameters.Add("@TaxPoint", OleDbType.Date).Value = date;
                command.Parameters.Add("@Reference", OleDbType.VarChar, 20).Value = reference;
                command.Parameters.Add("@Type", OleDbType.VarChar, 1).Value = type;
                command.Parameters.Add("@SupplierType", OleDbType.VarChar, 3).Value = supp.SupplierType;
                command.Parameters.Add("@SupplierAnalysis", OleDbType.VarChar, 4).Value = supp.Analysis;
                // The VAT registration country is left empty when the supplier has no VAT number.
                command.Parameters.Add("@VatRegCountry", OleDbType.VarChar, 2).Value = string.IsNullOrWhiteSpace(supp.Vrn) ? string.Empty : supp.Country;
                command.Parameters.Add("@VatRegNo", OleDbType.VarChar, 15).Value = supp.Vrn;
                command.Parameters.Add("@InterBranch", OleDbType.Boolean).Value = supp.InterBranch;
                command.Parameters.Add("@Country", OleDbType.VarChar, 2).Value = supp.Country;
                command.Parameters.Add("@NorthernIreland", OleDbType.Boolean).Value = supp.NorthernIreland;
                command.Parameters.Add("@SettlementDiscount", OleDbType.Decimal).Value = supp.Set1Percent;     // Set Discount 1 Percentage;
                command.Parameters.Add("@AnalysisCode", OleDbType.VarChar, 8).Value = analysisCode;
                command.Parameters.Add("@Value", OleDbType.Decimal).Value = value;
                command.Parameters.Add("@VatValue", OleDbType.Decimal).Value = vatValue;
                command.Parameters.Add("@VatCode", OleDbType.VarChar, 1).Value = vatCode;
                command.Parameters.Add("@VatRate", OleDbType.Decimal).Value = vatRate;
                command.Parameters.Add("@Box7", OleDbType.Boolean).Value = vatDetails.Box7;
                command.Parameters.Add("@Box9", OleDbType.Boolean).Value = vatDetails.Box9;
                command.Parameters.Add("@Box2", OleDbType.Boolean).Value = vatDetails.Box2;
                command.Parameters.Add("@Box4", OleDbType.Boolean).Value = vatDetails.Box4;
                command.Parameters.Add("@SsdPre", OleDbType.Boolean).Value = vatDetails.SsdPre;
                command.Parameters.Add("@SsdPost", OleDbType.Boolean).Value = vatDetails.SsdPost;
                command.Parameters.Add("@SsdSupplies", OleDbType.Boolean).Value = vatDetails.SsdSupplies;
                command.Parameters.Add("@NominalProject", OleDbType.VarChar, 8).Value = nominalProject;
                command.Parameters.Add("@NominalJob", OleDbType.VarChar, 8).Value = nominalJob;
                // Quantity is stored as 1 when the supply code is flagged for quantity analysis
                // and as 0 otherwise; it is not a count taken from the caller.
                command.Parameters.Add("@Quantity", OleDbType.Decimal).Value = supplyCode.QuantityAnalysis ? 1 : 0;
                command.Parameters.Add("@Box1", OleDbType.Boolean).Value = vatDetails.Box1;
                command.Parameters.Add("@Box6", OleDbType.Boolean).Value = vatDetails.Box6;
                command.Parameters.Add("@DomRC", OleDbType.Boolean).Value = vatDetails.ReverseDomesticCharge;
                // ExecuteNonQuery returns the affected row count, so true means the insert wrote a
                // row.
                return command.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Inserts one pnoml row for the given account and cost centre, with all foreign-currency
        /// columns fixed at empty or zero.
        /// </summary>
        public static bool InsertPnomlRecord(string account, string costCentre, string type, DateTime date, decimal value, string reference, string comment,
                                             string sourceCompany, string description, string uniqueId, OleDbTransaction tran, string nominalProject = "", string nominalJob = "")
        {
            if (tran == null)
            {
                throw new System.ArgumentNullException(nameof(tran));
            }
            // The VALUES list has 18 placeholders, matching the 18 parameters added below in the
            // same order.
            string cmd = @"INSERT INTO pnoml (px_nacnt,px_ncntr,px_type,px_date,px_value,px_tref,px_comment,
px_fcurr,px_fvalue,px_fcrate,px_fcmult,px_fcdec,px_srcco,px_cdesc,px_unique,px_project,px_job,px_nlpdate) 
                        VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

            using (OleDbCommand command = new OleDbCommand(cmd, tran.Connection, tran))
            {
                command.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                command.Parameters.Add("@CostCentre", OleDbType.VarChar, 4).Value = costCentre;
                command.Parameters.Add("@Type", OleDbType.VarChar, 1).Value = type;
                command.Parameters.Add("@Date", OleDbType.Date).Value = date;
                command.Parameters.Add("@Value", OleDbType.Decimal).Value = value;
                command.Parameters.Add("@Reference", OleDbType.VarChar, 50).Value = reference;
                command.Parameters.Add("@Comment", OleDbType.VarChar, 50).Value = comment;
                // Currency, foreign value, rate, multiply flag and decimals are constants, so
                // every row written here is in base currency only.
                command.Parameters.Add("@Currency", OleDbType.VarChar, 3).Value = string.Empty;
                command.Parameters.Add("@ForeignValue", OleDbType.Decimal).Value = decimal.Zero;
                command.Parameters.Add("@ExchangeRate", OleDbType.Decimal).Value = decimal.Zero;
                command.Parameters.Add("@FcMultiply", OleDbType.Boolean).Value = false;
                command.Parameters.Add("@FcDecimals", OleDbType.Decimal).Value = decimal.Zero;
                command.Parameters.Add("@SourceCompany", OleDbType.VarChar, 1).Value = sourceCompany;
                command.Parameters.Add("@Description", OleDbType.VarChar, 40).Value = description;
                command.Parameters.Add("@UniqueId", OleDbType.VarChar, 10).Value = uniqueId;
                command.Parameters.Add("@NominalProject", OleDbType.VarChar, 8).Value = nominalProject;
                command.Parameters.Add("@NominalJob", OleDbType.VarChar, 8).Value = nominalJob;
                // The nominal posting date is the transaction date rather than the current time.
                command.Parameters.Add("@NLPostingDate", OleDbType.Date).Value = date;
                return command.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Inserts the ptran header row, storing the memo text built by PurchaseTransactionMemo and
        /// AddPurchaseAnalysisLine. Settlement days and the due date come from the supplier
        /// details.
        /// </summary>
        public static bool InsertPTranRecord(string account, DateTime date, string reference, string supplierReference, string type, decimal value,
                                             decimal vatValue, SupplierDetails supp, StringBuilder memo, string uniqueId, OleDbTransaction tran)
        {
            if (supp == null)
            {
                throw new System.ArgumentNullException(nameof(supp));
            }
            if (tran == null)
            {
                throw new System.ArgumentNullException(nameof(tran));
            }
            if (memo == null)
            {
                throw new System.ArgumentNullException(nameof(memo));
            }
            // Nine placeholders come before the literal 'N', then one each for the two
            // settlement-day columns and the due date, and three more before .F.; parameters below
            // follow that order.
            string cmd = @"INSERT INTO ptran (pt_account,pt_trdate,pt_trref,
pt_supref,pt_trtype,pt_trvalue,pt_vatval,pt_trbal,pt_crdate,pt_advance,pt_set1day,pt_set1,pt_set2day,pt_set2,
pt_dueday,pt_held,pt_fcrate,pt_fcdec,pt_fcval,pt_fcbal,pt_memo,pt_unique,pt_suptype,pt_revchrg,pt_nlpdate)
VALUES (?,?,?,?,?,?,?,?,?,'N',?,0,?,0,?,'N',0,0,0,0,?,?,?,.F.,?)";
            using (OleDbCommand command = new OleDbCommand(cmd, tran.Connection, tran))
            {
                DateTime now = DateTime.Now;
                command.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                command.Parameters.Add("@Date", OleDbType.Date).Value = date;
                command.Parameters.Add("@Reference", OleDbType.VarChar, 20).Value = reference;
                command.Parameters.Add("@SupplierReference", OleDbType.VarChar, 20).Value = supplierReference;
                command.Parameters.Add("@Type", OleDbType.VarChar, 1).Value = type;
                command.Parameters.Add("@Value", OleDbType.Decimal).Value = value;
                command.Parameters.Add("@VatValue", OleDbType.Decimal).Value = vatValue;
                // The outstanding balance starts equal to the full transaction value.
                command.Parameters.Add("@Balance", OleDbType.Decimal).Value = value;
                command.Parameters.Add("@CreationDate", OleDbType.Date).Value = now;
                command.Parameters.Add("@Set1Days", OleDbType.Decimal).Value = supp.Set1Day;
                command.Parameters.Add("@Set2Days", OleDbType.Decimal).Value = supp.Set2Day;
                // The due date is derived by Callarex.GetDueDate from the transaction date and the
                // supplier's due-date type and day count.
                command.Parameters.Add("@DueDate", OleDbType.Date).Value = Callarex.GetDueDate(date, supp.DueDateType, supp.DueDateDays);
                // No size is given, so the whole memo text is passed whatever its length.
                command.Parameters.Add("@Memo", OleDbType.VarChar).Value = memo.ToString();
                command.Parameters.Add("@UniqueId", OleDbType.VarChar, 10).Value = uniqueId;
                command.Parameters.Add("@SupplierType", OleDbType.VarChar, 3).Value = supp.SupplierType;
                command.Parameters.Add("@NLPostingDate", OleDbType.Date).Value = date;
                return command.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Bit flags that can be combined, for example NotOnStop | NotDormant, to choose which
        /// account states IsSupplierValid rejects.
        /// </summary>
        [Flags]
        public enum SupplierChecks
        {
            /// <summary>
            /// None skips the flag tests, leaving only the blank-account and not-found checks.
            /// </summary>
            None = 0,
            NotOnStop = 1,
            NotDormant = 2,
            PurchaseOrder = 4
        }
        /// <summary>
        /// Runs the check outside any transaction by passing a null transaction.
        /// </summary>
        public static string IsSupplierValid(string account, OleDbConnection conn, SupplierChecks checks)
        {
            return IsSupplierValid(account, conn, null, checks);
        }

        public static string IsSupplierValid(string account, OleDbTransaction tran, SupplierChecks checks)
        {
            if (tran == null)
            {
                throw new System.ArgumentNullException(nameof(tran));
            }
            return IsSupplierValid(account, tran.Connection, tran, checks);
        }

        /// <summary>
        /// Returns an empty string when the supplier passes, otherwise one error message.
        /// </summary>
        private static string IsSupplierValid(string account, OleDbConnection conn, OleDbTransaction tran, SupplierChecks checks)
        {
            string errMsg = string.Empty;
            if (string.IsNullOrWhiteSpace(account))
            {
                errMsg = "Supplier Account is blank.";
            }
            else
            {
                string cmd = @"SELECT pn_stop,pn_order,pn_dormant FROM pname
WHERE pn_account=?";
                using (OleDbCommand command = new OleDbCommand(cmd, conn, tran))
                {
                    // The key is upper-cased and right-padded to 8 characters, so "abc" is looked
                    // up as "ABC" followed by five spaces.
                    command.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account.ToUpperInvariant().PadRight(8);
                    using (OleDbDataReader rdr = command.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // The checks are tried in a fixed order: On Stop, then Purchase
                                // Order, then Dormant, and each row yields at most one message. If
                                // several rows match, the message from the last row read is the
                                // one returned.
                                if (checks.HasFlag(SupplierChecks.NotOnStop) && rdr.GetBoolean(rdr.GetOrdinal("pn_stop")))
                                {
                                    errMsg = "Supplier Account " + account + " is On Stop.";
                                }
                                else if (checks.HasFlag(SupplierChecks.PurchaseOrder) && !rdr.GetBoolean(rdr.GetOrdinal("pn_order")))
                                {
                                    errMsg = "Supplier Account " + account + " is not a Purchase Order supplier.";
                                }
                                else if (checks.HasFlag(SupplierChecks.NotDormant) && rdr.GetBoolean(rdr.GetOrdinal("pn_dormant")))
                                {
                                    errMsg = "Supplier Account " + account + " is Dormant.";
                                }
                            }
                        }
                        else
                        {
                            // No matching row at all gives a not-found message, whatever checks
                            // were requested.
                            errMsg = "Supplier Account " + account + " not found.";
                        }
                    }
                }
            }
            return errMsg;
        }

        /// <summary>
        /// Checks for an existing ptran row with the same account, transaction date and reference,
        /// outside any transaction.
        /// </summary>
        public static bool PurchaseInvoiceExists(string account, DateTime date, string reference, OleDbConnection conn)
        {
            return PurchaseInvoiceExists(account, date, reference, conn, null);
        }

        public static bool PurchaseInvoiceExists(string account, DateTime date, string reference, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new System.ArgumentNullException(nameof(tran));
            }
            return PurchaseInvoiceExists(account, date, reference, tran.Connection, tran);
        }

        /// <summary>
        /// Both public overloads land here; tran is null for the connection overload.
        /// </summary>
        private static bool PurchaseInvoiceExists(string account, DateTime date, string reference, OleDbConnection conn, OleDbTransaction tran)
        {
            string cmd = @"SELECT COUNT(*) FROM ptran WHERE pt_account=? .AND. pt_trdate=? .AND. pt_trref=?";
            using (OleDbCommand command = new OleDbCommand(cmd, conn, tran))
            {
                command.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                command.Parameters.Add("@Date", OleDbType.Date).Value = date;
                command.Parameters.Add("@Reference", OleDbType.VarChar, 20).Value = reference;
                // ExecuteScalar returns the COUNT(*) value, which is converted and compared with
                // zero.
                return System.Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Adds a transaction to the supplier's pname totals and returns false when no row matches
        /// the account.
        /// </summary>
        public static bool UpdateSupplierBalance(string account, decimal value, decimal vatValue, DateTime date, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new System.ArgumentNullException(nameof(tran));
            }
            // max keeps the later of the stored last-invoice date and the new date, so posting an
            // older transaction never moves the date back.
            string cmd = @"UPDATE pname SET pn_currbal=pn_currbal+?,pn_trnover=pn_trnover+?,
pn_lastinv=max(pn_lastinv,?) WHERE pn_account=?";
            using (OleDbCommand command = new OleDbCommand(cmd, tran.Connection, tran))
            {
                command.Parameters.Add("@Balance", OleDbType.Decimal).Value = value;
                // Turnover excludes VAT: a value of 120 with VAT of 20 adds 120 to the balance and
                // 100 to turnover.
                command.Parameters.Add("@Turnover", OleDbType.Decimal).Value = value - vatValue;
                command.Parameters.Add("@Date", OleDbType.Date).Value = date;
                command.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                return command.ExecuteNonQuery() > 0;
            }
        }
        // <- POP.clsPurchaseFunctions
    }
}
