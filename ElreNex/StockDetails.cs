/*
 * Builds a snapshot of one stock item as seen from one warehouse. A single query joins the item
 * record (cname) with its factor (cfact), category (ccatg) and per-warehouse (cstwh) rows. Two
 * public constructors take either a transaction or a bare connection, and both hand over to the
 * four-argument constructor, which does all the reading. Costs and the sell price prefer the
 * warehouse value and fall back to the item value when that value is zero. The sell price can also
 * come from dated special or new prices. NVL in the SQL replaces nulls from missing joined rows
 * with defaults, so typed getters can read those columns.
 */
namespace ElreNex
{
    using System;
    using System.Data.OleDb;

    public class StockDetails
    {
        public string Analysis { get; set; }
        public string Bin { get; private set; }
        public string Category { get; private set; }
        public string CommodityCode { get; set; }
        public decimal CostPrice { get; set; }
        public string Description { get; set; }
        public string ExtendedDescription { get; private set; }
        public int Dps { get; private set; }
        public int Factor { get; private set; }
        public bool Fifo { get; private set; }
        public string GoodsIn { get; private set; }
        public string GoodsOut { get; private set; }
        public decimal LandedCost { get; set; }
        public decimal LastCostPrice { get; set; }
        public bool LineDisc { get; private set; }
        public decimal NetMass { get; set; }
        public string OriginCountry { get; set; }
        public bool Over { get; private set; }
        public string ProductGroup { get; set; }
        public int SellDps { get; private set; }
        public decimal SellPrice { get; set; }
        public bool Sett { get; private set; }
        public string StockAccount { get; private set; }
        public string StockCode { get; private set; }
        public bool Stocked { get; private set; }
        public string DefaultIssuePrice { get; private set; }
        public bool Labour { get; private set; }
        public decimal SupplementaryUnits { get; set; }
        public bool AssemblyItem { get; private set; }
        public decimal MaterialCost { get; private set; }
        public decimal LabourCost { get; private set; }
        public int Yield { get; private set; }
        public bool Kitting { get; private set; }
        public int LeadTime { get; private set; }
        public string SupplyCode { get; private set; }

        /// <summary>
        /// CheckNonNull runs inside the constructor initializer, so a null transaction raises
        /// ArgumentNullException before .Connection is dereferenced.
        /// </summary>
        public StockDetails(string stockRef, string warehouse, OleDbTransaction tran) : this(stockRef, warehouse, CheckNonNull(tran).Connection, tran)
        {
        }

        /// <summary>
        /// Passes a null transaction, so the query runs on the connection without enlisting in any
        /// transaction.
        /// </summary>
        public StockDetails(string stockRef, string warehouse, OleDbConnection conn) : this(stockRef, warehouse, conn, null)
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
        /// StockCode is set from the requested reference before the query runs. It therefore holds
        /// stockRef even when no item row exists, and in that case every other property stays at
        /// its default.
        /// </summary>
        public StockDetails(string stockRef, string warehouse, OleDbConnection conn, OleDbTransaction tran)
        {
            // Only the date part is kept, so the special-price and new-price checks work on whole
            // days. On the last day of a special-price window, now <= endDate still holds.
            DateTime now = DateTime.Now.Date;
            this.StockCode = stockRef;
            // NVL supplies these defaults when a joined row is missing: factor 0, both
            // decimal-place counts 2, Visual FoxPro false (.F.) for the flags, 'C' for the default
            // issue price, blank strings and zero warehouse costs and prices. The cstwh join
            // matches cn_ref followed by the warehouse parameter against cs_ref+cs_whar.
            using (OleDbCommand cmd = new OleDbCommand("SELECT cn_desc,cn_anal,cn_catag,cn_sell,cn_cost,cn_lcost,cn_discmat,\r\ncn_exten,cn_ssell,cn_sdate1,cn_sdate2,cn_nsell,cn_ndate,cn_sett,cn_line,cn_over,cn_ntmass,cn_comcode,cn_cntorig,cn_supunit,cn_panal,cn_lc,\r\ncn_assmflg,cn_matcost,cn_labcost,cn_assmmin,cn_kitting,cn_mantime,NVL(cf_factor,0) AS cf_factor,NVL(cf_dps,2) AS cf_dps,\r\nNVL(cf_selldps,2) AS cf_selldps,NVL(cf_fifo,.F.) AS cf_fifo,NVL(cf_stock,.F.) AS cf_stock,NVL(cf_dfprice,'C') AS cf_dfprice,\r\nNVL(cf_labour,.F.) AS cf_labour,NVL(cg_stgdia,'') AS cg_stgdia,NVL(cg_stgdoa,'') AS cg_stgdoa,NVL(cg_stocka,'') AS cg_stocka,\r\nNVL(cs_bin,'') AS cs_bin,NVL(cs_cost,0) AS cs_cost,NVL(cs_sell,0) AS cs_sell,NVL(cs_lcost,0) AS cs_lcost,NVL(cs_matcost,0) AS cs_matcost,\r\nNVL(cs_labcost,0) AS cs_labcost\r\nFROM cname\r\nLEFT JOIN cfact ON cname.cn_fact=cfact.cf_code\r\nLEFT JOIN ccatg ON cname.cn_catag=ccatg.cg_code\r\nLEFT JOIN cstwh ON cname.cn_ref+?=cstwh.cs_ref+cstwh.cs_whar\r\nWHERE cn_ref=?", conn, tran))
            {
                // OLE DB binds ? placeholders by position, not by name. The first ? sits in the
                // cstwh join and the second in the WHERE clause, so warehouse must be added before
                // stockRef.
                cmd.Parameters.Add("@Warehouse", OleDbType.VarChar, 4).Value = warehouse;
                cmd.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockRef;
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // Each row read overwrites the properties, so if the joins returned
                        // several rows, the last one read wins.
                        while (reader.Read())
                        {
                            this.Description = reader.GetString(reader.GetOrdinal("cn_desc"));
                            this.Analysis = reader.GetString(reader.GetOrdinal("cn_anal"));
                            this.Category = reader.GetString(reader.GetOrdinal("cn_catag"));
                            // The warehouse sell price comes first. NVL turns a missing cstwh row
                            // into 0, and a zero value starts the fallback chain below.
                            this.SellPrice = reader.GetDecimal(reader.GetOrdinal("cs_sell"));
                            if (this.SellPrice == decimal.Zero)
                            {
                                DateTime startDate = reader.GetDateTime(reader.GetOrdinal("cn_sdate1"));
                                DateTime endDate = reader.GetDateTime(reader.GetOrdinal("cn_sdate2"));
                                // A special price applies only when both dates are later than
                                // Callarex._blankDate and today lies inside the window, inclusive
                                // at both ends. For example, with a window of 1 to 31 March,
                                // today's date of 31 March uses cn_ssell, while 1 April moves on
                                // to the new-price check.
                                if ((startDate > Callarex._blankDate) && ((endDate > Callarex._blankDate) && ((now >= startDate) && (now <= endDate))))
                                {
                                    this.SellPrice = reader.GetDecimal(reader.GetOrdinal("cn_ssell"));
                                }
                                else
                                {
                                    // Outside a special window, the new price applies once its
                                    // date is set and reached. Otherwise the standard item price
                                    // cn_sell is used. All three dates are read only when the
                                    // warehouse price is zero.
                                    DateTime newPriceDate = reader.GetDateTime(reader.GetOrdinal("cn_ndate"));
                                    if ((newPriceDate > Callarex._blankDate) && (now >= newPriceDate))
                                    {
                                        this.SellPrice = reader.GetDecimal(reader.GetOrdinal("cn_nsell"));
                                    }
                                    else
                                    {
                                        this.SellPrice = reader.GetDecimal(reader.GetOrdinal("cn_sell"));
                                    }
                                }
                            }
                            // Cost, last cost, material cost and labour cost all use the same
                            // rule: a zero warehouse value falls back to the item-level column. A
                            // warehouse figure that really is 0 cannot be told apart from a
                            // missing one.
                            this.CostPrice = reader.GetDecimal(reader.GetOrdinal("cs_cost"));
                            if (this.CostPrice == decimal.Zero)
                            {
                                this.CostPrice = reader.GetDecimal(reader.GetOrdinal("cn_cost"));
                            }
                            this.LastCostPrice = reader.GetDecimal(reader.GetOrdinal("cs_lcost"));
                            if (this.LastCostPrice == decimal.Zero)
                            {
                                this.LastCostPrice = reader.GetDecimal(reader.GetOrdinal("cn_lcost"));
                            }
                            this.ProductGroup = reader.GetString(reader.GetOrdinal("cn_discmat"));
                            this.ExtendedDescription = reader.GetString(reader.GetOrdinal("cn_exten"));
                            this.Sett = reader.GetBoolean(reader.GetOrdinal("cn_sett"));
                            this.LineDisc = reader.GetBoolean(reader.GetOrdinal("cn_line"));
                            this.Over = reader.GetBoolean(reader.GetOrdinal("cn_over"));
                            this.NetMass = reader.GetDecimal(reader.GetOrdinal("cn_ntmass"));
                            this.CommodityCode = reader.GetString(reader.GetOrdinal("cn_comcode"));
                            this.OriginCountry = reader.GetString(reader.GetOrdinal("cn_cntorig"));
                            this.SupplementaryUnits = reader.GetDecimal(reader.GetOrdinal("cn_supunit"));
                            this.SupplyCode = reader.GetString(reader.GetOrdinal("cn_panal"));
                            this.LandedCost = reader.GetDecimal(reader.GetOrdinal("cn_lc"));
                            // Factor and the decimal-place counts come from cfact and are
                            // truncated to int. With no cfact row they default to 0 and 2.
                            this.Factor = (int)reader.GetDecimal(reader.GetOrdinal("cf_factor"));
                            this.Dps = (int)reader.GetDecimal(reader.GetOrdinal("cf_dps"));
                            this.SellDps = (int)reader.GetDecimal(reader.GetOrdinal("cf_selldps"));
                            // These flags are logical columns read with GetBoolean. When no cfact
                            // row exists, NVL makes them false.
                            this.Fifo = reader.GetBoolean(reader.GetOrdinal("cf_fifo"));
                            this.Stocked = reader.GetBoolean(reader.GetOrdinal("cf_stock"));
                            this.DefaultIssuePrice = reader.GetString(reader.GetOrdinal("cf_dfprice"));
                            this.Labour = reader.GetBoolean(reader.GetOrdinal("cf_labour"));
                            this.GoodsIn = reader.GetString(reader.GetOrdinal("cg_stgdia"));
                            this.GoodsOut = reader.GetString(reader.GetOrdinal("cg_stgdoa"));
                            this.StockAccount = reader.GetString(reader.GetOrdinal("cg_stocka"));
                            // Bin comes from the warehouse row and is blank when the item has no
                            // record for this warehouse.
                            this.Bin = reader.GetString(reader.GetOrdinal("cs_bin"));
                            this.AssemblyItem = reader.GetBoolean(reader.GetOrdinal("cn_assmflg"));
                            this.MaterialCost = reader.GetDecimal(reader.GetOrdinal("cs_matcost"));
                            if (this.MaterialCost == decimal.Zero)
                            {
                                this.MaterialCost = reader.GetDecimal(reader.GetOrdinal("cn_matcost"));
                            }
                            this.LabourCost = reader.GetDecimal(reader.GetOrdinal("cs_labcost"));
                            if (this.LabourCost == decimal.Zero)
                            {
                                this.LabourCost = reader.GetDecimal(reader.GetOrdinal("cn_labcost"));
                            }
                            // The yield (cn_assmmin) and lead time (cn_mantime) numbers are cast
                            // from decimal to int, which drops any fraction.
                            this.Yield = (int)reader.GetDecimal(reader.GetOrdinal("cn_assmmin"));
                            this.Kitting = reader.GetBoolean(reader.GetOrdinal("cn_kitting"));
                            this.LeadTime = (int)reader.GetDecimal(reader.GetOrdinal("cn_mantime"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The constructor is private, so outside code can create instances only through the
        /// querying constructors.
        /// </summary>
        private StockDetails()
        {
        }
    }
}
