/*
 * Posts sales and purchase invoices through the posting helpers inside one OleDb transaction on a
 * fresh company, then reads the tables back to pin each derived field. Each test seeds only the
 * lookup rows its postings need, such as country, tax code, accounts and terms. Further tests
 * cover the document number sequences, company balance totals kept in the system data, and a
 * rollback that must undo both the inserts and the balance update.
 */
using System;
using System.Data.OleDb;
using System.Linq;
using Xunit;

namespace ElreNex.Tests
{
    public class PostingTests
    {
        static readonly DateTime Date = new DateTime(2026, 1, 15);

        [Fact]
        public void SalesInvoiceIsPostedToTheLedgerAccount()
        {
            using (var data = new OperaData())
            {
                // GB is the home country and BRANCH is in GB, so the analysis row gets country
                // type H and uses the H/S/1 tax row, whose box 6 flag it copies.
                data.Execute("INSERT INTO vcntry (vt_country,vt_home) VALUES (?,?)", "GB", true);
                data.Execute("INSERT INTO ztax (tx_ctrytyp,tx_trantyp,tx_code,tx_box1,tx_box6) VALUES (?,?,?,?,?)", "H", "S", "1", true, true);
                data.Execute("INSERT INTO sname (sn_account,sn_currbal,sn_trnover,sn_lastinv) VALUES (?,?,?,?)", "HEAD", 500m, 1000m, Date.AddDays(10));
                // BRANCH names HEAD as its statement account. HEAD's terms row (blank code, type
                // 1, 30 days) gives a due date 30 days after the invoice date.
                data.Execute("INSERT INTO sname (sn_account,sn_ctry,sn_terrtry,sn_stmntac) VALUES (?,?,?,?)", "BRANCH", "GB", "N", "HEAD");
                data.Execute("INSERT INTO sterms (sr_code,sr_account,sr_termtyp,sr_termday) VALUES (?,?,?,?)", "", "HEAD", 1, 30);
                var memo = OperaSalesFunctions.SalesTransactionMemo("I", "INV1", Date, "VAT", true, "", "");
                memo.AddSalesAnalysisLine("SC1", 100m, "1", 20m, 2m, 0m, true, "4000", "CC1", "", "", false, "Widgets");

                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    var cust = new CustomerDetails("BRANCH", tran);
                    string unique = Callarex.UniqueId();
                    // The posting is made for BRANCH, but the asserts find it stored under HEAD
                    // with st_delacc BRANCH. st_trbal holds goods plus VAT: 100 + 20 = 120.
                    Assert.True(OperaSalesFunctions.InsertSTranRecord("BRANCH", Date, "INV1", "PO77", "I", 100m, 20m, cust, memo, unique, tran));
                    Assert.True(OperaSalesFunctions.InsertSAnalRecord("BRANCH", Date, "INV1", "I", cust, "SC1", 100m, 20m, "1", 20m, 2m, "Widgets", tran));
                    Assert.True(OperaSalesFunctions.InsertSNomlRecord("4000", "CC1", "I", Date, -100m, "INV1", "Widgets", "Z", "Sales", unique, tran));
                    // Balances are updated on HEAD directly. An unknown account returns false
                    // rather than throwing, and that false result does not stop the commit.
                    Assert.True(OperaSalesFunctions.UpdateCustomerBalance("HEAD", 100m, 20m, Date, tran));
                    Assert.False(OperaSalesFunctions.UpdateCustomerBalance("NONE", 1m, 0m, Date, tran));
                    tran.Commit();
                }

                Assert.True(OperaSalesFunctions.SalesInvoiceExists("HEAD", Date, "INV1", data.Connection));
                Assert.Equal("BRANCH  ", data.Scalar("SELECT st_delacc FROM stran WHERE st_account=?", "HEAD"));
                Assert.Equal(120m, data.Scalar("SELECT st_trbal FROM stran"));
                Assert.Equal(Date.AddDays(30), data.Scalar("SELECT st_dueday FROM stran"));
                Assert.Equal(memo.ToString(), data.Scalar("SELECT st_memo FROM stran"));
                Assert.Equal("HEAD    BRANCH  HS1", data.Scalar("SELECT sa_account+sa_daccnt+sa_vatctry+sa_vattype+sa_anvat FROM sanal"));
                Assert.Equal(true, data.Scalar("SELECT sa_box6 FROM sanal"));
                Assert.Equal(-100m, data.Scalar("SELECT sx_value FROM snoml WHERE sx_nacnt=?", "4000"));
                // The current balance grows by goods plus VAT, 500 + 120 = 620, while turnover
                // grows by goods only, 1000 + 100 = 1100. sn_lastinv keeps its later date instead
                // of taking the invoice date.
                Assert.Equal(620m, data.Scalar("SELECT sn_currbal FROM sname WHERE sn_account=?", "HEAD"));
                Assert.Equal(1100m, data.Scalar("SELECT sn_trnover FROM sname WHERE sn_account=?", "HEAD"));
                Assert.Equal(Date.AddDays(10), data.Scalar("SELECT sn_lastinv FROM sname WHERE sn_account=?", "HEAD"));
            }
        }

        [Fact]
        public void PurchaseInvoiceIsPostedWithTheSuppliersDueDate()
        {
            using (var data = new OperaData())
            {
                // Tax row H/P/1 carries a 20 rate from a start date plus a box 7 flag; the
                // purchase analysis copies both the rate and the flag.
                data.Execute("INSERT INTO ztax (tx_ctrytyp,tx_trantyp,tx_code,tx_rate1dy,tx_rate1,tx_box7) VALUES (?,?,?,?,?,?)", "H", "P", "1", new DateTime(2011, 1, 4), 20m, true);
                data.Execute("INSERT INTO ppurch (pp_acode,pp_qtyind) VALUES (?,?)", "PC1", "Y");
                data.Execute("INSERT INTO pname (pn_account,pn_suptype,pn_currbal) VALUES (?,?,?)", "S001", "TRD", 50m);
                // For this invoice date, terms of type 2 with 31 days give an asserted due date at
                // the end of the following month, not 31 days on.
                data.Execute("INSERT INTO pterms (pr_code,pr_account,pr_termtyp,pr_termday) VALUES (?,?,?,?)", "", "S001", 2, 31);
                data.Execute("INSERT INTO pprfls (pc_code,pc_account) VALUES (?,?)", "", "S001");
                var memo = OperaPurchaseFunctions.PurchaseTransactionMemo("I", "PINV1", Date, "VAT", false, "", "");
                memo.AddPurchaseAnalysisLine("PC1", "Paper", 100m, "1", 20m, 1m, false, "", "", "", "", false);

                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    var supp = new SupplierDetails("S001", tran);
                    string unique = Callarex.UniqueId();
                    // Unlike the sales call, the value passed here is the gross 120, and pt_trbal
                    // stores it as given; pt_suptype is copied from the supplier's TRD.
                    Assert.True(OperaPurchaseFunctions.InsertPTranRecord("S001", Date, "PINV1", "SUP9", "I", 120m, 20m, supp, memo, unique, tran));
                    Assert.True(OperaPurchaseFunctions.InsertPAnalRecord("S001", Date, "PINV1", "I", supp, "PC1", 100m, 20m, "H", "P", "1", tran));
                    Assert.True(OperaPurchaseFunctions.InsertPnomlRecord("5000", "CC1", "I", Date, 100m, "PINV1", "Paper", "Z", "Purchases", unique, tran));
                    // The balance grows by the full 120, 50 + 120 = 170, while turnover grows by
                    // 120 - 20 = 100. pn_lastinv takes the invoice date, as none was set before.
                    Assert.True(OperaPurchaseFunctions.UpdateSupplierBalance("S001", 120m, 20m, Date, tran));
                    tran.Commit();
                }

                Assert.True(OperaPurchaseFunctions.PurchaseInvoiceExists("S001", Date, "PINV1", data.Connection));
                Assert.Equal(new DateTime(2026, 2, 28), data.Scalar("SELECT pt_dueday FROM ptran"));
                Assert.Equal(120m, data.Scalar("SELECT pt_trbal FROM ptran"));
                Assert.Equal("TRD", data.Scalar("SELECT pt_suptype FROM ptran"));
                Assert.Equal(20m, data.Scalar("SELECT pa_vatrate FROM panal"));
                Assert.Equal(1m, data.Scalar("SELECT pa_qty FROM panal"));
                Assert.Equal(true, data.Scalar("SELECT pa_box7 FROM panal"));
                Assert.Equal(100m, data.Scalar("SELECT px_value FROM pnoml"));
                Assert.Equal(170m, data.Scalar("SELECT pn_currbal FROM pname"));
                Assert.Equal(100m, data.Scalar("SELECT pn_trnover FROM pname"));
                Assert.Equal(Date, data.Scalar("SELECT pn_lastinv FROM pname"));
            }
        }

        [Fact]
        public void NumbersAreHandedOutAndTheNextOneStored()
        {
            using (var data = new OperaData())
            {
                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    // With no iparm row, NextDocNo returns an empty string.
                    Assert.Equal("", Callarex.NextDocNo(tran));
                }
                data.Execute("INSERT INTO iparm (ip_docno,ip_invno) VALUES (?,?)", "000123", "INV0099");
                data.Execute("INSERT INTO cparm (cp_woref) VALUES (?)", "WO9");
                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    // Each call returns the stored number padded to 10 characters and stores the
                    // next one, keeping width and leading zeros: 000123 then 000124 leaves 000125,
                    // and INV0099 leaves INV0100.
                    Assert.Equal("000123    ", Callarex.NextDocNo(tran));
                    Assert.Equal("000124    ", Callarex.NextDocNo(tran));
                    Assert.Equal("INV0099   ", Callarex.NextInvNo(tran));
                    Assert.Equal("WO9       ", OperaStockFunctions.NextWoRef(tran));
                    tran.Commit();
                }
                Assert.Equal("000125    ", data.Scalar("SELECT ip_docno FROM iparm"));
                Assert.Equal("INV0100   ", data.Scalar("SELECT ip_invno FROM iparm"));
                // After handing out WO9, the stored work order reference reads WO1, not WO10.
                Assert.Equal("WO1       ", data.Scalar("SELECT cp_woref FROM cparm"));

            }
        }

        [Fact]
        public void CompanyBalancesAreAddedTo()
        {
            using (var data = new OperaData())
            using (OleDbConnection system = data.Opera.GetOperaSystemConnection())
            {
                // This overload is given the connection object, not an open system connection;
                // named arguments add only the totals they name.
                Assert.True(Callarex.UpdateCompanyBalances(data.Opera, "Z", debtors: 120m, stockValue: 30m));
                system.Open();
                Assert.True(Callarex.UpdateCompanyBalances(system, "Z", 5m, 6m, 7m, 8m, 9m));
                Assert.False(Callarex.UpdateCompanyBalances(system, "Q", 1m));
                // Amounts add to what is stored: debtors 120 + 5 = 125 and stock 30 + 7 = 37,
                // while the fields set once keep 6, 8 and 9. Unknown company Q returns false.
                Assert.Equal("125 6 37 8 9", string.Join(" ", new[] { "co_debtors", "co_crdtors", "co_stockv", "co_ordrbal", "co_bankbal" }
                    .Select(field => OperaData.Scalar(system, "SELECT " + field + " FROM seqco"))));
            }
        }

        [Fact]
        public void ARolledBackPostingLeavesNothing()
        {
            using (var data = new OperaData())
            {
                data.Execute("INSERT INTO sname (sn_account) VALUES (?)", "A001");
                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    var cust = new CustomerDetails("A001", tran);
                    OperaSalesFunctions.InsertSTranRecord("A001", Date, "INV1", "", "I", 100m, 20m, cust, new System.Text.StringBuilder(), "U1", tran);
                    OperaSalesFunctions.UpdateCustomerBalance("A001", 100m, 20m, Date, tran);
                    // Inside the transaction the uncommitted invoice is visible; after Rollback
                    // neither the stran row nor the balance change remains.
                    Assert.True(OperaSalesFunctions.SalesInvoiceExists("A001", Date, "INV1", tran));
                    tran.Rollback();
                }
                Assert.False(OperaSalesFunctions.SalesInvoiceExists("A001", Date, "INV1", data.Connection));
                Assert.Equal(0m, data.Scalar("SELECT sn_currbal FROM sname"));
            }
        }
    }
}
