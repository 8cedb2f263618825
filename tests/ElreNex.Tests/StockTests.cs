/*
 * Exercises the stock helpers of OperaStockFunctions against an OperaData store seeded row by row.
 * The validity checks return an empty string when every requested check passes, or else the
 * message of the first check that fails. The other helpers covered are the stocked-item test, the
 * price and account lookup of StockDetails, the choice of warehouse in GetWarehouse, and the free
 * stock read by GetFreeStock. Each test owns its OperaData and inserts rows with positional ?
 * parameters. It then queries through the open connection or through a transaction begun on it,
 * and several helpers are called both ways.
 */
using System;
using Xunit;
using static ElreNex.OperaStockFunctions;

namespace ElreNex.Tests
{
    public class StockTests
    {
        [Fact]
        public void IsStockRefValidReportsTheFirstFailingCheck()
        {
            using (var data = new OperaData())
            {
                // OK sets all three allow flags and leaves cn_dormant unset, and the test expects
                // it to pass every check, so an unset dormant flag counts as not dormant.
                data.Execute("INSERT INTO cname (cn_ref,cn_allowso,cn_allowpo,cn_assmflg) VALUES (?,?,?,?)", "OK", true, true, true);
                // DORM is dormant, has both order flags false and leaves cn_assmflg unset, so it
                // fails every check; the calls below drop the requested flags one at a time to
                // expose each message in turn.
                data.Execute("INSERT INTO cname (cn_ref,cn_dormant,cn_allowso,cn_allowpo) VALUES (?,?,?,?)", "DORM", true, false, false);
                // StockChecks is a flags value, so OR-ing its members asks for every check in one
                // call.
                var all = StockChecks.NotDormant | StockChecks.AllowSO | StockChecks.AllowPO | StockChecks.Assembly;

                // Lower-case ok finds the row inserted as OK, so the reference lookup ignores
                // case.
                Assert.Equal("", IsStockRefValid("ok", data.Connection, all));
                Assert.Equal("Stock Item DORM is Dormant.", IsStockRefValid("DORM", data.Connection, all));
                // Dropping NotDormant exposes the sales-order message, then dropping AllowSO
                // exposes the purchase-order one, which fixes the order checked as dormant, sales,
                // purchase, then assembly.
                Assert.Equal("Stock Item DORM is on hold for Sales Orders.", IsStockRefValid("DORM", data.Connection, StockChecks.AllowSO | StockChecks.AllowPO));
                Assert.Equal("Stock Item DORM is on hold for Purchase Orders.", IsStockRefValid("DORM", data.Connection, StockChecks.AllowPO));
                Assert.Equal("Stock Item DORM is not an Assembly.", IsStockRefValid("DORM", data.Connection, StockChecks.Assembly));
                // StockChecks.None asks for nothing, so a row that fails everything still yields
                // an empty string.
                Assert.Equal("", IsStockRefValid("DORM", data.Connection, StockChecks.None));
                // A missing reference and a blank one each give their own message with every check
                // requested.
                Assert.Equal("Stock Reference NONE not found.", IsStockRefValid("NONE", data.Connection, all));
                Assert.Equal("Stock Code is blank.", IsStockRefValid("", data.Connection, all));
            }
        }

        [Fact]
        public void WarehouseAndStockedChecks()
        {
            using (var data = new OperaData())
            {
                // MAIN allows both receipts and issues, while SHOP allows neither.
                data.Execute("INSERT INTO cware (cw_code,cw_rec,cw_iss) VALUES (?,?,?)", "MAIN", true, true);
                data.Execute("INSERT INTO cware (cw_code,cw_rec,cw_iss) VALUES (?,?,?)", "SHOP", false, false);
                data.Execute("INSERT INTO cfact (cf_code,cf_stock) VALUES (?,?)", "STK", true);
                data.Execute("INSERT INTO cfact (cf_code,cf_stock) VALUES (?,?)", "SRV", false);
                // The stocked flag lives on cfact, so WIDGET is stocked through its cn_fact link
                // to STK, and LABOUR is not through SRV.
                data.Execute("INSERT INTO cname (cn_ref,cn_fact) VALUES (?,?)", "WIDGET", "STK");
                data.Execute("INSERT INTO cname (cn_ref,cn_fact) VALUES (?,?)", "LABOUR", "SRV");
                var both = WarehouseChecks.Receipts | WarehouseChecks.Issues;

                Assert.Equal("", IsWarehouseValid("MAIN", data.Connection, both));
                // With both checks requested the receipts message wins, so receipts are checked
                // before issues.
                Assert.Equal("Warehouse Code SHOP does not allow Receipts.", IsWarehouseValid("SHOP", data.Connection, both));
                Assert.Equal("Warehouse Code SHOP does not allow Issues.", IsWarehouseValid("SHOP", data.Connection, WarehouseChecks.Issues));
                Assert.Equal("", IsWarehouseValid("SHOP", data.Connection, WarehouseChecks.None));
                Assert.Equal("Warehouse Code NONE not found.", IsWarehouseValid("NONE", data.Connection, both));
                // A single space counts as blank, so the code is trimmed before the blank test.
                Assert.Equal("Warehouse Code is blank.", IsWarehouseValid(" ", data.Connection, both));

                Assert.True(IsStockedItem("WIDGET", data.Connection));
                Assert.False(IsStockedItem("LABOUR", data.Connection));
                // A missing or blank reference gives false rather than an error.
                Assert.False(IsStockedItem("NONE", data.Connection));
                Assert.False(IsStockedItem("", data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.True(IsStockedItem("WIDGET", tran));
                }
            }
        }

        [Fact]
        public void StockDetailsTakesWarehousePricesOverItemPrices()
        {
            using (var data = new OperaData())
            {
                // cf_dps and cf_selldps differ, 0 against 2, which shows SellDps comes from
                // cf_selldps.
                data.Execute("INSERT INTO cfact (cf_code,cf_dps,cf_selldps,cf_fifo,cf_stock,cf_dfprice) VALUES (?,?,?,?,?,?)", "STK", 0, 2, true, true, "S");
                // The category supplies GoodsIn from cg_stgdia and StockAccount from cg_stocka.
                data.Execute("INSERT INTO ccatg (cg_code,cg_stgdia,cg_stgdoa,cg_stocka) VALUES (?,?,?,?)", "CAT", "1500", "5100", "1400");
                data.Execute("INSERT INTO cname (cn_ref,cn_desc,cn_catag,cn_fact,cn_sell,cn_cost,cn_lcost) VALUES (?,?,?,?,?,?,?)", "WIDGET", "Widget", "CAT", "STK", 15m, 10m, 9m);
                // Only MAIN has a cstwh row, with its own sell 20, cost 12 and bin B1.
                data.Execute("INSERT INTO cstwh (cs_ref,cs_whar,cs_bin,cs_sell,cs_cost) VALUES (?,?,?,?,?)", "WIDGET", "MAIN", "B1", 20m, 12m);

                // For MAIN the warehouse prices win over the item's, 20 over 15 and 12 over 10,
                // while the last cost of 9 still comes from cname because the warehouse row sets
                // none.
                var main = new StockDetails("WIDGET", "MAIN", data.Connection);
                // Text fields are trimmed before comparing because they can come back padded, as
                // the "DEF " result further down shows.
                Assert.Equal("Widget", main.Description.Trim());
                Assert.Equal(20m, main.SellPrice);
                Assert.Equal(12m, main.CostPrice);
                Assert.Equal(9m, main.LastCostPrice);
                Assert.Equal("B1", main.Bin.Trim());
                Assert.Equal(2, main.SellDps);
                Assert.True(main.Fifo);
                Assert.True(main.Stocked);
                Assert.Equal("S", main.DefaultIssuePrice);
                Assert.Equal("1500", main.GoodsIn.Trim());
                Assert.Equal("1400", main.StockAccount.Trim());

                // SHOP has no cstwh row, so the item prices 15 and 10 apply and Bin is an empty
                // string rather than null.
                var other = new StockDetails("WIDGET", "SHOP", data.Connection);
                Assert.Equal(15m, other.SellPrice);
                Assert.Equal(10m, other.CostPrice);
                Assert.Equal("", other.Bin);
                // An unknown item gives a null Description instead of throwing.
                Assert.Null(new StockDetails("NONE", "MAIN", data.Connection).Description);
            }
        }

        /// <summary>
        /// Each row gives day offsets from today for the special window's start and end and for the
        /// new price's start, with 0 meaning a blank date. The prices are cn_sell 15, special 11
        /// and new 12. Tracing the rows: today inside the window gives 11; a window starting
        /// tomorrow gives 15; a window that ended plus a new price from yesterday gives 12; a new
        /// price starting tomorrow gives 15; and a blank window with a new price from yesterday
        /// gives 12.
        /// </summary>
        [Theory]
        [InlineData(-1, 1, 0, 11)]
        [InlineData(1, 2, 0, 15)]
        [InlineData(-2, -1, -1, 12)]
        [InlineData(-2, -1, 1, 15)]
        [InlineData(0, 0, -1, 12)]
        public void StockDetailsSellPriceFollowsItsDateWindows(int specialFrom, int specialTo, int newFrom, decimal expected)
        {
            using (var data = new OperaData())
            {
                DateTime today = DateTime.Today;
                // A zero offset writes ExtensionMethods.BlankDate instead of a real date.
                data.Execute("INSERT INTO cname (cn_ref,cn_sell,cn_ssell,cn_sdate1,cn_sdate2,cn_nsell,cn_ndate) VALUES (?,?,?,?,?,?,?)", "WIDGET", 15m, 11m,
                             specialFrom == 0 ? ExtensionMethods.BlankDate : today.AddDays(specialFrom), specialTo == 0 ? ExtensionMethods.BlankDate : today.AddDays(specialTo), 12m, newFrom == 0 ? ExtensionMethods.BlankDate : today.AddDays(newFrom));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.Equal(expected, new StockDetails("WIDGET", "MAIN", tran).SellPrice);
                }
            }
        }

        [Fact]
        public void GetWarehouseAndFreeStock()
        {
            using (var data = new OperaData())
            {
                // cp_locflag starts off, with DEF as the default warehouse.
                data.Execute("INSERT INTO cparm (cp_locflag,cp_defware) VALUES (?,?)", false, "DEF");
                data.Execute("INSERT INTO cname (cn_ref,cn_defwh) VALUES (?,?)", "WIDGET", "SHOP");
                data.Execute("INSERT INTO cname (cn_ref) VALUES (?)", "GADGET");
                data.Execute("INSERT INTO cstwh (cs_ref,cs_whar,cs_freest) VALUES (?,?,?)", "WIDGET", "MAIN", 7.5m);

                // With cp_locflag off the test expects MAIN, passing over both the given EAST and
                // WIDGET's own default SHOP.
                Assert.Equal("MAIN", GetWarehouse("EAST", "WIDGET", data.Connection));
                // With cp_locflag on, a given warehouse is kept. A blank one falls back to the
                // item's cn_defwh and then to cp_defware, while an unknown item gives MAIN.
                data.Execute("UPDATE cparm SET cp_locflag=?", true);
                Assert.Equal("EAST", GetWarehouse("EAST", "WIDGET", data.Connection));
                Assert.Equal("SHOP", GetWarehouse("", "WIDGET", data.Connection));
                // DEF comes back untrimmed, with its trailing space.
                Assert.Equal("DEF ", GetWarehouse("", "GADGET", data.Connection));
                Assert.Equal("MAIN", GetWarehouse("", "NONE", data.Connection));

                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.Equal(7.5m, GetFreeStock("WIDGET", "MAIN", tran));
                    // A warehouse without a cstwh row gives 0 rather than an error, while a null
                    // reference throws ArgumentNullException.
                    Assert.Equal(0m, GetFreeStock("WIDGET", "SHOP", tran));
                    Assert.Throws<ArgumentNullException>(() => GetFreeStock(null, "MAIN", tran));
                }
            }
        }
    }
}
