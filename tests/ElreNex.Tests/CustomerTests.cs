/*
 * Database-backed tests for the sales ledger helpers in OperaSalesFunctions and for the customer
 * currency lookup. Each test opens an OperaData, seeds rows through Execute with parameterised
 * INSERTs, then queries through either its Connection or a transaction begun on it. Assertions
 * expect fixed-width text columns to come back padded with spaces, so the expected values are
 * padded or the actual ones trimmed. The transactions are only read from and are disposed without
 * a commit.
 */
using System;
using Xunit;
using static ElreNex.OperaSalesFunctions;

namespace ElreNex.Tests
{
    public class CustomerTests
    {
        [Fact]
        public void CustomerExistsByAccount()
        {
            using (var data = new OperaData())
            {
                data.Execute("INSERT INTO sname (sn_account) VALUES (?)", "A001");
                Assert.True(CustomerExists("A001", data.Connection));
                Assert.False(CustomerExists("A002", data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.True(CustomerExists("A001", tran));
                }
                // The cast picks the transaction overload; a null transaction must throw rather
                // than fall back to a connection.
                Assert.Throws<ArgumentNullException>(() => CustomerExists("A001", (System.Data.OleDb.OleDbTransaction)null));
            }
        }

        [Fact]
        public void IsCustomerValidReportsTheFirstFailingCheck()
        {
            using (var data = new OperaData())
            {
                // Four accounts isolate each flag. STOP is both on stop and dormant, which shows
                // which check wins.
                data.Execute("INSERT INTO sname (sn_account) VALUES (?)", "OK");
                data.Execute("INSERT INTO sname (sn_account,sn_stop,sn_dormant) VALUES (?,?,?)", "STOP", true, true);
                data.Execute("INSERT INTO sname (sn_account,sn_model) VALUES (?,?)", "MODEL", true);
                data.Execute("INSERT INTO sname (sn_account,sn_dormant) VALUES (?,?)", "DORM", true);

                // The lookup ignores case, so "ok" finds OK.
                Assert.Equal("", IsCustomerValid("ok", data.Connection));
                // The default checks cover both on-stop and dormant, and on-stop is tested first.
                Assert.Equal("Sales Account STOP is On Stop.", IsCustomerValid("STOP", data.Connection));
                Assert.Equal("Sales Account STOP is Dormant.", IsCustomerValid("STOP", data.Connection, CustomerChecks.NotDormant));
                // The model-account check still fires when no checks are requested.
                Assert.Equal("Sales Account MODEL is a Model Account.", IsCustomerValid("MODEL", data.Connection, CustomerChecks.None));
                Assert.Equal("Sales Account DORM is Dormant.", IsCustomerValid("DORM", data.Connection));
                // Asking only for the on-stop check lets a dormant account pass.
                Assert.Equal("", IsCustomerValid("DORM", data.Connection, CustomerChecks.NotOnStop));
                Assert.Equal("Sales Account NONE not found.", IsCustomerValid("NONE", data.Connection));
                Assert.Equal("Sales Account is blank.", IsCustomerValid(" ", data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.Equal("Sales Account STOP is On Stop.", IsCustomerValid("STOP", tran));
                }
            }
        }

        [Fact]
        public void CustomerDetailsJoinsTermsAndProfile()
        {
            using (var data = new OperaData())
            {
                // The sname row carries the profile code EXP. Terms are keyed by account with a
                // blank code. The profile row is keyed by code with a blank account.
                data.Execute("INSERT INTO sname (sn_account,sn_name,sn_terrtry,sn_ctry,sn_vrn,sn_cprfl,sn_priorty) VALUES (?,?,?,?,?,?,?)", "A001", "Acme", "N", "GB", "GB123", "EXP", 2);
                data.Execute("INSERT INTO sterms (sr_code,sr_account,sr_set1day,sr_set1pct,sr_termtyp,sr_termday) VALUES (?,?,?,?,?,?)", "", "A001", 10, 2.5m, 1, 30);
                data.Execute("INSERT INTO sprfls (sc_code,sc_account,sc_currncy,sc_dbtctrl,sc_vatcode) VALUES (?,?,?,?,?)", "EXP", "", "EUR", "1100", "1");

                var cust = new CustomerDetails("A001", data.Connection);

                // Name pads to 40, Territory to 3, DebtorsControl to 13 and LedgerAccount to 8
                // characters. LedgerAccount is all spaces when there is no statement account.
                Assert.Equal("Acme".PadRight(40), cust.Name);
                Assert.Equal("N  ", cust.Territory);
                Assert.Equal(2, cust.Priority);
                Assert.Equal(10, cust.Set1Day);
                Assert.Equal(2.5m, cust.Set1Percent);
                Assert.Equal(1, cust.DueDateType);
                Assert.Equal(30, cust.DueDateDays);
                Assert.Equal("EUR", cust.Currency);
                Assert.Equal("1100".PadRight(13), cust.DebtorsControl);
                Assert.Equal("1", cust.VatCode);
                Assert.Equal("        ", cust.LedgerAccount);
                Assert.Equal("EUR", Callarex.GetCurrencyForCustomer("A001", data.Connection));
                // An unknown account gives an empty currency, not an error.
                Assert.Equal("", Callarex.GetCurrencyForCustomer("NONE", data.Connection));
            }
        }

        [Fact]
        public void ALedgerAccountOverridesTheNameTermsAndCurrency()
        {
            using (var data = new OperaData())
            {
                data.Execute("INSERT INTO sname (sn_account,sn_name,sn_terrtry) VALUES (?,?,?)", "HEAD", "Head Office", "S");
                // BRANCH names HEAD as its statement account. HEAD's terms and profile rows are
                // keyed by its account.
                data.Execute("INSERT INTO sname (sn_account,sn_name,sn_terrtry,sn_stmntac) VALUES (?,?,?,?)", "BRANCH", "Branch", "N", "HEAD");
                data.Execute("INSERT INTO sterms (sr_code,sr_account,sr_termtyp,sr_termday) VALUES (?,?,?,?)", "", "HEAD", 1, 60);
                data.Execute("INSERT INTO sprfls (sc_code,sc_account,sc_currncy) VALUES (?,?,?)", "", "HEAD", "USD");

                using (var tran = data.Connection.BeginTransaction())
                {
                    var cust = new CustomerDetails("BRANCH", tran);
                    // Name, terms and currency come from HEAD, while Territory stays BRANCH's own.
                    // LedgerAccount holds HEAD padded to 8.
                    Assert.Equal("Head Office", cust.Name.Trim());
                    Assert.Equal(60, cust.DueDateDays);
                    Assert.Equal("USD", cust.Currency);
                    Assert.Equal("N  ", cust.Territory);
                    Assert.Equal("HEAD    ", cust.LedgerAccount);
                }

                // Without a terms or profile row the values come from NVL's defaults.
                data.Execute("INSERT INTO sname (sn_account) VALUES (?)", "NOTERMS");
                var noTerms = new CustomerDetails("NOTERMS", "", data.Connection);
                Assert.Equal(1, noTerms.DueDateType);
                Assert.Equal(0, noTerms.DueDateDays);
                // The default currency is three spaces, the width of the column, rather than
                // empty.
                Assert.Equal("   ", noTerms.Currency);
                // The second constructor argument is passed as given; PriceList2 comes back empty
                // for this account.
                Assert.Equal("", new CustomerDetails("NOTERMS", "22361", data.Connection).PriceList2);
            }
        }

        [Fact]
        public void AddressByAccountOrBySalesOrder()
        {
            using (var data = new OperaData())
            {
                data.Execute("INSERT INTO sname (sn_account,sn_name,sn_addr1,sn_pstcode,sn_teleno) VALUES (?,?,?,?,?)", "A001", "Acme", "1 High St", "AB1 2CD", "0123");
                // The ihead row carries an address and the sales order SO1, but no telephone.
                data.Execute("INSERT INTO ihead (ih_doc,ih_account,ih_name,ih_addr1,ih_addpc,ih_sorder) VALUES (?,?,?,?,?,?)", "DOC1", "A001", "Acme Site", "2 Low Rd", "EF3 4GH", "SO1");
                using (var tran = data.Connection.BeginTransaction())
                {
                    var byAccount = new Address("A001", tran);
                    Assert.Equal("A001", byAccount.Account);
                    Assert.Equal("1 High St", byAccount.Address1.Trim());
                    Assert.Equal("AB1 2CD", byAccount.Postcode.Trim());

                    // Lookup by sales order takes the name and postcode from the document. The
                    // telephone still comes from sname, and the account comes back padded to 8.
                    var byOrder = new Address("A001", "SO1", tran);
                    Assert.Equal("A001    ", byOrder.Account);
                    Assert.Equal("Acme Site", byOrder.Name.Trim());
                    Assert.Equal("EF3 4GH", byOrder.Postcode.Trim());
                    Assert.Equal("0123", byOrder.Telephone.Trim());

                    // An unknown account leaves Account null instead of throwing.
                    Assert.Null(new Address("NONE", tran).Account);
                }
                Assert.Throws<ArgumentNullException>(() => new Address("A001", null));
            }
        }

        [Fact]
        public void TerritoryAndSalesCodeChecks()
        {
            using (var data = new OperaData())
            {
                // Code S exists only under type G, so it shows that the territory check filters on
                // type T.
                data.Execute("INSERT INTO slook (lk_type,lk_code) VALUES (?,?)", "T", "N");
                data.Execute("INSERT INTO slook (lk_type,lk_code) VALUES (?,?)", "G", "S");
                data.Execute("INSERT INTO ssale (ss_acode,ss_adesc,ss_nominal,ss_vatcode,ss_qtyind,ss_costind) VALUES (?,?,?,?,?,?)", "SC1", "Sales", "4000", "1", "Y", "N");

                Assert.Equal("", IsTerritoryValid("n", data.Connection));
                Assert.Equal("Territory S not found.", IsTerritoryValid("S", data.Connection));
                Assert.Equal("Territory is blank.", IsTerritoryValid("", data.Connection));
                Assert.Equal("", IsSalesCodeValid("SC1", data.Connection));
                Assert.Equal("Sales Code SC2 not found.", IsSalesCodeValid("SC2", data.Connection));
                Assert.Equal("Sales Code is blank.", IsSalesCodeValid(null, data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.Equal("", IsTerritoryValid("N", tran));
                    Assert.Equal("", IsSalesCodeValid("SC1", tran));

                    var code = new SalesCodeDetails("SC1", tran);
                    Assert.Equal("4000", code.NominalCode.Trim());
                    Assert.Equal("1", code.VatCode);
                    // The flags stored as "Y" and "N" are read as true and false.
                    Assert.True(code.QuantityAnalysis);
                    Assert.False(code.CostAnalysis);
                    // An unknown code leaves Code null.
                    Assert.Null(new SalesCodeDetails("SC2", tran).Code);
                }
            }
        }
    }
}
