/*
 * Posts stock movements for item WIDGET in warehouse MAIN and checks the results. The checks cover
 * the ctran history rows, warehouse and item levels, the day's chval valuation, the cnoml nominal
 * entries and the company stock value in the system data. WithStockData seeds a factor record
 * (FIFO or not, with an optional price factor), a category, nominal defaults, and the item at cost
 * 10, sell 15 and landed cost 0.4. Receipts, issues, adjustments, returns and allocations each
 * have a test, and the FIFO test follows costed layers across several transactions.
 */
using System;
using System.Data.OleDb;
using Xunit;
using static ElreNex.OperaStockFunctions;

namespace ElreNex.Tests
{
    public class StockPostingTests
    {
        static readonly DateTime Date = new DateTime(2026, 1, 15);

        /// <summary>
        /// The caller disposes the returned data. Goods in post to nparm's 2150 and stock to 1400,
        /// while goods out use the category's 5100 rather than nparm's 5000.
        /// </summary>
        static OperaData WithStockData(bool fifo, int factor = 0)
        {
            var data = new OperaData();
            data.Execute("INSERT INTO cfact (cf_code,cf_dps,cf_selldps,cf_fifo,cf_stock,cf_dfprice,cf_factor) VALUES (?,?,?,?,?,?,?)", "STK", 0, 0, fifo, true, "S", factor);
            data.Execute("INSERT INTO ccatg (cg_code,cg_stgdoa) VALUES (?,?)", "CAT", "5100");
            data.Execute("INSERT INTO nparm (np_stgdia,np_stgdoa,np_stocka) VALUES (?,?,?)", "2150", "5000", "1400");
            data.Execute("INSERT INTO cname (cn_ref,cn_desc,cn_catag,cn_fact,cn_sell,cn_cost,cn_lc) VALUES (?,?,?,?,?,?,?)", "WIDGET", "Widget", "CAT", "STK", 15m, 10m, 0.4m);
            return data;
        }

        // A ctran row as its type, quantity, quantity moved, cost and sell value.
        static object CTran(OperaData data, int id)
        {
            // STR pads each number to a fixed width without decimals, so a row reads as one string
            // such as "R  10   0   10   0".
            return data.Scalar("SELECT ct_type+STR(ct_quan,4,0)+STR(ct_moved,4,0)+STR(ct_cost,5,0)+STR(ct_sell,4,0) FROM ctran WHERE id=?", id);
        }

        static object StockValue(OperaData data)
        {
            // The stock value is held on the company's seqco row in the system data, reached over
            // a separate system connection.
            using (OleDbConnection system = data.Opera.GetOperaSystemConnection())
            {
                system.Open();
                return OperaData.Scalar(system, "SELECT co_stockv FROM seqco WHERE co_code=?", "Z");
            }
        }

        [Fact]
        public void ReceiptAndIssueMoveStockValueAndNominal()
        {
            using (var data = WithStockData(false))
            {
                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    var stock = new StockDetails("WIDGET", "MAIN", tran);
                    // Ten are received at 10 each for a value of 100, posted -100 to goods-in 2150
                    // and +100 to stock 1400.
                    Assert.Equal("", StockReceipt("WIDGET", "MAIN", stock, Date, 10m, "GRN1", "", "", 10m, "S001", "", "", Date, "", true, true, data.Opera, "Z", tran));
                    // Four issued at the item cost: ct_cost 4 × 10 = 40 and ct_sell 4 × 15 = 60.
                    // The nominal moves 40 from 1400 to 5100, 6 stay in stock and free, and the
                    // company value is 100 - 40 = 60.
                    Assert.Equal("", StockIssue("WIDGET", "MAIN", Date, 4m, "INV1", stock, tran, data.Opera, "Z", true, true));
                    tran.Commit();
                }

                Assert.Equal("R  10   0   10   0", CTran(data, 1));
                Assert.Equal("I  -4  -4   40  60", CTran(data, 2));
                Assert.Equal(8, ((string)data.Scalar("SELECT ct_time FROM ctran")).Trim().Length);
                Assert.Equal("   6   6   4", data.Scalar("SELECT STR(cs_instock,4,0)+STR(cs_freest,4,0)+STR(cs_iss1,4,0) FROM cstwh WHERE cs_whar=?", "MAIN"));
                Assert.Equal("   6   6", data.Scalar("SELECT STR(cn_instock,4,0)+STR(cn_freest,4,0) FROM cname"));
                Assert.Equal("   6  60  90  10  15", data.Scalar("SELECT STR(cj_quan,4,0)+STR(cj_costval,4,0)+STR(cj_sellval,4,0)+STR(cj_cost,4,0)+STR(cj_sell,4,0) FROM chval WHERE cj_date=?", Date));
                // The landed cost of the day's net 6 in.
                Assert.Equal(2.4m, data.Scalar("SELECT cj_lc FROM chval"));
                Assert.Equal(-100m, data.Scalar("SELECT cx_value FROM cnoml WHERE cx_nacnt=? AND cx_mtype=?", "2150", "GOODS_IN"));
                Assert.Equal(100m, data.Scalar("SELECT cx_value FROM cnoml WHERE cx_nacnt=? AND cx_type=?", "1400", "R"));
                Assert.Equal(40m, data.Scalar("SELECT cx_value FROM cnoml WHERE cx_nacnt=? AND cx_mtype=?", "5100", "GOODS_OUT"));
                Assert.Equal(-40m, data.Scalar("SELECT cx_value FROM cnoml WHERE cx_nacnt=? AND cx_type=?", "1400", "I"));
                Assert.Equal(60m, StockValue(data));

                // An item missing from cname is not reported as posted.
                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    var ghost = new StockDetails("GHOST", "MAIN", tran);
                    // With GHOST absent from cname, the receipt returns the failure message
                    // instead of an empty string, and the transaction is never committed.
                    Assert.Equal("Failed to post Stock Transaction", StockReceipt("GHOST", "MAIN", ghost, Date, 1m, "GRN2", "", "", 10m, "S001", "", "", Date, "", false, false, data.Opera, "Z", tran));
                }
            }
        }

        [Fact]
        public void FactorItemNominalMovesByItsStockValue()
        {
            // Priced per 10: 50 received at 3.00 are worth 15.00.
            using (var data = WithStockData(false, 10))
            {
                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    var stock = new StockDetails("WIDGET", "MAIN", tran);
                    // The same 15 reaches chval, the company stock value and both nominal entries,
                    // not 50 × 3 = 150.
                    Assert.Equal("", StockReceipt("WIDGET", "MAIN", stock, Date, 50m, "GRN1", "", "", 3m, "S001", "", "", Date, "", true, true, data.Opera, "Z", tran));
                    tran.Commit();
                }

                Assert.Equal(15m, data.Scalar("SELECT cj_costval FROM chval"));
                Assert.Equal(15m, StockValue(data));
                Assert.Equal(-15m, data.Scalar("SELECT cx_value FROM cnoml WHERE cx_nacnt=?", "2150"));
                Assert.Equal(15m, data.Scalar("SELECT cx_value FROM cnoml WHERE cx_nacnt=?", "1400"));
            }
        }

        [Fact]
        public void AdjustmentAndReturnChangeTheLevels()
        {
            using (var data = WithStockData(false))
            {
                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    var stock = new StockDetails("WIDGET", "MAIN", tran);
                    // Calling the check twice still leaves a single cstwh row.
                    Assert.True(CheckStockWarehouse("WIDGET", "MAIN", tran));
                    Assert.True(CheckStockWarehouse("WIDGET", "MAIN", tran));
                    // The adjustment adds 5 at the item cost of 10, and the return removes 1
                    // priced for sale at issuePrice 15. That leaves 5 - 1 = 4 and a stock value of
                    // 50 - 10 = 40, with two nominal entries for each.
                    Assert.Equal("", StockAdjust("WIDGET", "MAIN", Date, 5m, "ADJ1", "count", 0m, true, true, stock, data.Opera, "Z", tran));
                    Assert.Equal("", StockReturn("WIDGET", "MAIN", Date, 1m, "RET1", stock, tran, data.Opera, "Z", true, true, issuePrice: 15m));
                    tran.Commit();
                }

                Assert.Equal(1m, data.Scalar("SELECT COUNT(*) FROM cstwh"));
                Assert.Equal("J   5   0   10   0", CTran(data, 1));
                Assert.Equal("T   1   0   10  15", CTran(data, 2));
                Assert.Equal(4m, data.Scalar("SELECT cs_instock FROM cstwh"));
                Assert.Equal(4m, data.Scalar("SELECT cn_freest FROM cname"));
                Assert.Equal(4m, data.Scalar("SELECT cj_quan FROM chval"));
                Assert.Equal(40m, StockValue(data));
                Assert.Equal(4m, data.Scalar("SELECT COUNT(*) FROM cnoml"));
                // The return takes stock out, like an issue.
                Assert.Equal(10m, data.Scalar("SELECT cx_value FROM cnoml WHERE cx_nacnt=? AND cx_mtype=?", "5100", "GOODS_OUT"));
                Assert.Equal(-10m, data.Scalar("SELECT cx_value FROM cnoml WHERE cx_nacnt=? AND cx_type=?", "1400", "T"));
            }
        }

        [Fact]
        public void AllocationsAndSalesOrdersChangeFreeStockOnly()
        {
            using (var data = WithStockData(false))
            {
                using (OleDbTransaction tran = data.Connection.BeginTransaction())
                {
                    var stock = new StockDetails("WIDGET", "MAIN", tran);
                    // Both flags are false here, and the allocations below post nothing to cnoml
                    // even with their flags set.
                    StockReceipt("WIDGET", "MAIN", stock, Date, 10m, "GRN1", "", "", 0m, "", "", "", Date, "", false, false, data.Opera, "Z", tran);
                    // Allocating 3 and de-allocating 1 leaves 10 - 3 + 1 = 8 free; ct_sell is
                    // quantity × 15, giving 45 and -15.
                    Assert.Equal("", StockAllocate("WIDGET", "MAIN", Date, 3m, "SO1", Date, stock, tran, data.Opera, "Z", true, true, "A001", 15m, "SO1"));
                    Assert.Equal("", StockDeAllocate("WIDGET", "MAIN", Date, -1m, "SO1", Date, stock, tran, data.Opera, "Z", true, true, "A001", 15m, "SO1"));
                    Assert.Equal(8m, GetFreeStock("WIDGET", "MAIN", tran));
                    // After these calls the allocation row shows 2 moved, allocated stock reads 0
                    // and free stock 10 on both tables, and sales orders read 4.
                    UpdateStockAllocation("WIDGET", "MAIN", "SO1", 2m, tran);
                    UpdateSalesOrderQuantity("WIDGET", "MAIN", 4m, tran);
                    tran.Commit();
                }

                Assert.Equal("A   3   2   10  45", CTran(data, 2));
                Assert.Equal("D  -1   0   10 -15", CTran(data, 3));
                Assert.Equal("  10   0  10   4", data.Scalar("SELECT STR(cs_instock,4,0)+STR(cs_alloc,4,0)+STR(cs_freest,4,0)+STR(cs_saleord,4,0) FROM cstwh"));
                Assert.Equal("   0  10   4", data.Scalar("SELECT STR(cn_alloc,4,0)+STR(cn_freest,4,0)+STR(cn_saleord,4,0) FROM cname"));
                Assert.Equal(0m, StockValue(data));
                Assert.Equal(0m, data.Scalar("SELECT COUNT(*) FROM cnoml"));
            }
        }

        [Fact]
        public void FifoIssuesConsumeTheOldestLayersFirst()
        {
            using (var data = WithStockData(true))
            {
                // Each step gets its own committed transaction and a fresh StockDetails, so it
                // sees the levels the previous step left.
                void Post(Action<StockDetails, OleDbTransaction> post)
                {
                    using (OleDbTransaction tran = data.Connection.BeginTransaction())
                    {
                        post(new StockDetails("WIDGET", "MAIN", tran), tran);
                        tran.Commit();
                    }
                }
                void Receive(int day, decimal quantity, decimal cost) => Post((stock, tran) =>
                    StockReceipt("WIDGET", "MAIN", stock, Date.AddDays(day), quantity, "GRN", "", "", cost, "", "", "", Date, "", false, false, data.Opera, "Z", tran));
                void Issue(int day, decimal quantity) => Post((stock, tran) =>
                    StockIssue("WIDGET", "MAIN", Date.AddDays(day), quantity, "INV", stock, tran, data.Opera, "Z", false, false));

                // The first receipt creates the warehouse row.
                Receive(1, 10m, 120m);
                // This receipt is dated a day earlier, so FIFO consumes its layer first although
                // it was posted second.
                Receive(0, 10m, 100m);
                // All 10 of the earlier layer at 100 plus 5 of the later layer at 120 cost 1000 +
                // 600 = 1600, and sell for 15 × 15 = 225. Each receipt's ct_moved records what it
                // has given up: 10 and 5.
                Issue(2, 15m);
                Assert.Equal("R  10   5  120   0", CTran(data, 1));
                Assert.Equal("R  10  10  100   0", CTran(data, 2));
                Assert.Equal("I -15 -15 1600 225", CTran(data, 3));

                // 5 are left at 120: the other 5 are costed at the item's cost of 10 and go negative.
                Issue(3, 10m);
                // The issue row's cost of 650 is 5 × 120 + 5 × 10 and its sell is 10 × 15 = 150;
                // the shortfall of 5 is kept on a separate N row.
                Assert.Equal("N  -5   0   65   0", CTran(data, 4));
                Assert.Equal("I -10 -10  650 150", CTran(data, 5));

                // Later receipts fill the N row first: 2 in takes it from -5 to -3, and 4 more
                // clear it to 0, leaving 1 in stock.
                Receive(4, 2m, 130m);
                Assert.Equal(-3m, data.Scalar("SELECT ct_quan FROM ctran WHERE ct_type='N'"));
                Receive(5, 4m, 130m);
                Assert.Equal(0m, data.Scalar("SELECT ct_quan FROM ctran WHERE ct_type='N'"));
                Assert.Equal(1m, data.Scalar("SELECT cs_instock FROM cstwh"));
            }
        }
    }
}
