/*
 * Checks the supplier helpers against seeded pname, pterms, pprfls, ppurch and doline rows.
 * IsSupplierValid returns an empty string or the message of the first failing check.
 * SupplierDetails joins a supplier to its terms and profile rows, and the supply-code validation,
 * supply-code details and purchase-order line details are covered too. Each test owns an OperaData
 * and calls the helpers through its connection or through a transaction begun on it.
 */
using System;
using Xunit;
using static ElreNex.OperaPurchaseFunctions;

namespace ElreNex.Tests
{
    public class SupplierTests
    {
        [Fact]
        public void IsSupplierValidReportsTheFirstFailingCheck()
        {
            using (var data = new OperaData())
            {
                // OK allows purchase orders and is neither on stop nor dormant.
                data.Execute("INSERT INTO pname (pn_account,pn_order) VALUES (?,?)", "OK", true);
                data.Execute("INSERT INTO pname (pn_account,pn_stop,pn_order) VALUES (?,?,?)", "STOP", true, false);
                // DORM leaves pn_order unset, and the tests treat that as not a purchase-order
                // supplier.
                data.Execute("INSERT INTO pname (pn_account,pn_dormant) VALUES (?,?)", "DORM", true);
                var all = SupplierChecks.NotOnStop | SupplierChecks.NotDormant | SupplierChecks.PurchaseOrder;

                // Lower-case ok still matches OK.
                Assert.Equal("", IsSupplierValid("ok", data.Connection, all));
                Assert.Equal("Supplier Account STOP is On Stop.", IsSupplierValid("STOP", data.Connection, all));
                Assert.Equal("Supplier Account STOP is not a Purchase Order supplier.", IsSupplierValid("STOP", data.Connection, SupplierChecks.PurchaseOrder));
                // STOP with every check reports On Stop, and DORM reports the purchase-order
                // message before Dormant, which fixes the order as stop, purchase order, then
                // dormant.
                Assert.Equal("Supplier Account DORM is not a Purchase Order supplier.", IsSupplierValid("DORM", data.Connection, all));
                Assert.Equal("Supplier Account DORM is Dormant.", IsSupplierValid("DORM", data.Connection, SupplierChecks.NotDormant));
                // None requests no checks, so DORM passes.
                Assert.Equal("", IsSupplierValid("DORM", data.Connection, SupplierChecks.None));
                Assert.Equal("Supplier Account NONE not found.", IsSupplierValid("NONE", data.Connection, all));
                Assert.Equal("Supplier Account is blank.", IsSupplierValid("", data.Connection, all));
                using (var tran = data.Connection.BeginTransaction())
                {
                    // The transaction overload gives the same first failure as the connection one.
                    Assert.Equal("Supplier Account STOP is On Stop.", IsSupplierValid("STOP", tran, all));
                }
            }
        }

        [Fact]
        public void SupplierDetailsJoinsTermsAndProfile()
        {
            using (var data = new OperaData())
            {
                // pn_tprfl T30 ties the supplier to the pterms row of that code, and pn_branch
                // shows up as InterBranch.
                data.Execute("INSERT INTO pname (pn_account,pn_name,pn_suptype,pn_ctry,pn_vrn,pn_tprfl,pn_branch) VALUES (?,?,?,?,?,?,?)", "S001", "Paper Co", "TRD", "GB", "GB999", "T30", true);
                // The terms row is keyed by pr_code with a blank pr_account, and it supplies the
                // due-date type, the days and the first settlement day and percent.
                data.Execute("INSERT INTO pterms (pr_code,pr_account,pr_termtyp,pr_termday,pr_set1day,pr_set1pct) VALUES (?,?,?,?,?,?)", "T30", "", 2, 31, 7, 1.5m);
                // The profile row is the other way round, with a blank pc_code and the supplier in
                // pc_account, and it supplies Currency, CreditorsControl and VatCode.
                data.Execute("INSERT INTO pprfls (pc_code,pc_account,pc_currncy,pc_crdctrl,pc_vatcode) VALUES (?,?,?,?,?)", "", "S001", "GBP", "2100", "1");

                var supp = new SupplierDetails("S001", data.Connection);

                Assert.Equal("Paper Co", supp.Name.Trim());
                Assert.Equal("TRD", supp.SupplierType);
                Assert.Equal(2, supp.DueDateType);
                Assert.Equal(31, supp.DueDateDays);
                Assert.Equal(7, supp.Set1Day);
                Assert.Equal(1.5m, supp.Set1Percent);
                Assert.Equal("GBP", supp.Currency);
                Assert.Equal("2100", supp.CreditorsControl.Trim());
                Assert.Equal("1", supp.VatCode);
                Assert.True(supp.InterBranch);
                // NorthernIreland is false when no column for it is set.
                Assert.False(supp.NorthernIreland);
                // The cast to OleDbTransaction selects the transaction overload, and a null
                // transaction throws ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => new SupplierDetails("S001", (System.Data.OleDb.OleDbTransaction)null));

                // Without a terms or profile row the supplier still loads, on day terms.
                data.Execute("INSERT INTO pname (pn_account) VALUES (?)", "NOTERMS");
                var noTerms = new SupplierDetails("NOTERMS", data.Connection);
                // The defaults are DueDateType 1 with 0 days, and Currency is empty rather than
                // null.
                Assert.Equal(1, noTerms.DueDateType);
                Assert.Equal(0, noTerms.DueDateDays);
                Assert.Equal("", noTerms.Currency);
            }
        }

        [Fact]
        public void SupplyCodesAndPurchaseOrderLines()
        {
            using (var data = new OperaData())
            {
                // A pp_qtyind of Y reads back as QuantityAnalysis true.
                data.Execute("INSERT INTO ppurch (pp_acode,pp_adesc,pp_nominal,pp_vatcode,pp_qtyind) VALUES (?,?,?,?,?)", "PC1", "Paper", "5000", "1", "Y");
                data.Execute("INSERT INTO doline (do_dcref,do_dcline,do_account,do_cnref,do_desc,do_cwcode,do_reqqty,do_invqty,do_discp,do_dplace,do_jlineid) VALUES (?,?,?,?,?,?,?,?,?,?,?)",
                             "PO1", 2, "S001", "WIDGET", "Widget", "MAIN", 10, 4, 5, 2, 7);

                // IsSupplyCodeValid sits on Callarex, which the static using does not bring in, so
                // the call is qualified.
                Assert.Equal("", Callarex.IsSupplyCodeValid("PC1", data.Connection));
                Assert.Equal("Supply Code PC2 not found.", Callarex.IsSupplyCodeValid("PC2", data.Connection));
                // A code of a single space counts as blank.
                Assert.Equal("Supply Code is blank.", Callarex.IsSupplyCodeValid(" ", data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.Equal("", Callarex.IsSupplyCodeValid("PC1", tran));

                    var code = new SupplyCodeDetails("PC1", tran);
                    Assert.Equal("Paper", code.Description.Trim());
                    Assert.Equal("5000", code.NominalCode.Trim());
                    Assert.True(code.QuantityAnalysis);

                    // A line is looked up by order number together with line number.
                    var line = new PurchaseOrderLineDetails("PO1", 2, tran);
                    Assert.Equal(2, line.PurchaseOrderLine);
                    Assert.Equal("S001", line.Account.Trim());
                    Assert.Equal("WIDGET", line.StockReference.Trim());
                    Assert.Equal("MAIN", line.Warehouse);
                    Assert.Equal(10m, line.QuantityRequired);
                    Assert.Equal(4m, line.QuantityInvoiced);
                    // do_jlineid reads back as a decimal.
                    Assert.Equal(7m, line.JobLineId);
                    // A line number with no row leaves PurchaseOrderNumber null instead of
                    // throwing.
                    Assert.Null(new PurchaseOrderLineDetails("PO1", 3, tran).PurchaseOrderNumber);
                }
            }
        }
    }
}
