/*
 * Posts stock movements (issues, receipts, adjustments, returns, allocations and de-allocations)
 * into the ctran, cname, cstwh, chval and cnoml tables over OleDb. It also offers lookup and
 * validation helpers for stock codes and warehouses. The public Stock* entry points all lead to
 * PostStockTransaction. That method resolves the unit cost, runs FIFO consumption or
 * negative-stock bookkeeping, updates daily valuation and company balances, and then calls
 * InsertCTranRecord. InsertCTranRecord writes the movement row and, except for negative-stock
 * rows, updates warehouse and global figures and can post two nominal lines. Each insert or update
 * built here runs on the caller's OleDbTransaction, and parameters bind by position.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

namespace ElreNex
{    
    /// <summary>
    /// Every member is static and there are no fields, so calls share nothing except the database
    /// reached through the passed connection or transaction.
    /// </summary>
    public static class OperaStockFunctions
    {
        /// <summary>
        /// Bit flags read by IsStockRefValid. Combine them with |; for example, NotDormant |
        /// AllowSO is 0x03 and runs the dormant check and then the sales-order check. None runs no
        /// checks, so only existence is tested.
        /// </summary>
        [Flags]
        public enum StockChecks
        {
            None = 0,
            NotDormant = 0x01,
            AllowSO = 0x02,
            AllowPO = 0x04,
            Assembly = 0x08
        }

        /// <summary>
        /// Bit flags read by IsWarehouseValid. Receipts | Issues (0x03) requires both cw_rec and
        /// cw_iss to be true, and None only tests that the code exists.
        /// </summary>
        [Flags]
        public enum WarehouseChecks
        {
            None = 0,
            Receipts = 0x01,
            Issues = 0x02
        }

        /// <summary>
        /// Makes sure a cstwh row exists for the stock and warehouse pair, creating one with only
        /// the two key columns filled when absent. Returns true when the row already existed or the
        /// insert affected a row. UpdateCStWh and UpdateSalesOrderQuantity call this first, because
        /// their UPDATE statements match on the same key and would change nothing without a row.
        /// </summary>
        public static bool CheckStockWarehouse(string stockRef, string warehouse,
                                               OleDbTransaction tran)
        {
            bool isSuccessful = false;
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            // The WHERE clause compares the concatenated cs_ref+cs_whar with one padded key, so
            // the key built below must use the same 16 plus 4 character layout.
            using (OleDbCommand cmdSelect = new OleDbCommand("SELECT COUNT(*) FROM cstwh WHERE cs_ref+cs_whar=?", tran.Connection, tran))
            {
                // {0,-16}{1,-4} left-aligns and pads each part. Stock 'AB1' and warehouse 'W1'
                // give 'AB1' plus 13 spaces, then 'W1' plus 2 spaces, 20 characters in all.
                // Alignment is a minimum width, so a longer value is not cut and makes a longer
                // key.
                cmdSelect.Parameters.Add("@Key", OleDbType.VarChar, 20).Value = string.Format("{0,-16}{1,-4}", stockRef, warehouse);
                if (Convert.ToInt32(cmdSelect.ExecuteScalar()) == 0)
                {
                    // The same command object is reused for the insert. Parameters.Clear drops the
                    // key, so the two new values bind to the two ? markers in column order:
                    // warehouse first, then stock.
                    cmdSelect.CommandText = "INSERT INTO cstwh (cs_whar,cs_ref) VALUES (?,?)";
                    cmdSelect.Parameters.Clear();
                    cmdSelect.Parameters.Add("@Warehouse", OleDbType.VarChar, 4).Value = warehouse;
                    cmdSelect.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockRef;
                    isSuccessful = cmdSelect.ExecuteNonQuery() > 0;
                }
                else
                {
                    isSuccessful = true;
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Turns a ctran type code into a display word; for example, 'J' gives 'Adjust' and 'XR'
        /// gives 'Release'. Lookup is case-sensitive, so 'j' gives 'Unknown', as does any code not
        /// in the table. A null type makes ContainsKey throw ArgumentNullException. The dictionary
        /// is rebuilt on every call.
        /// </summary>
        public static string ExpandStockType(string type)
        {
            string returnVal = "Unknown";
            Dictionary<string, string> types = new Dictionary<string, string>
            {
                { "R", "Receipt" }, { "I", "Issue" }, { "T", "Return" }, { "A", "Alloc" },
                { "D", "DeAlloc" }, { "J", "Adjust" }, { "X", "Transfer" }, { "N", "Negative" },
                { "O", "Order" }, { "W", "Discard" }, { "V", "R.T.V." }, { "XR", "Release" }
            };

            if (types.ContainsKey(type))
            {
                returnVal = types[type];
            }

            return returnVal;
        }

        /// <summary>
        /// Reads cs_freest for one stock and warehouse inside the caller's transaction, so postings
        /// made earlier on that transaction are included. A missing cstwh row or a null column
        /// gives 0, which callers cannot tell apart from a real zero free quantity.
        /// </summary>
        public static decimal GetFreeStock(string stockRef, string warehouse, OleDbTransaction tran)
        {
            decimal currentQuantity = 0;

            if (stockRef == null)
            {
                throw new ArgumentNullException("stockRef");
            }
            if (warehouse == null)
            {
                throw new ArgumentNullException("warehouse");
            }
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            using (OleDbCommand cmdGetFreeStock = new OleDbCommand("SELECT cs_freest FROM cstwh WHERE cs_ref+cs_whar=?", tran.Connection, tran))
            {
                cmdGetFreeStock.Parameters.Add("@Key", OleDbType.VarChar, 20).Value = string.Format("{0,-16}{1,-4}", stockRef, warehouse);
                object retVal = cmdGetFreeStock.ExecuteScalar();
                if (retVal != null && retVal != DBNull.Value)
                {
                    currentQuantity = (decimal)retVal;
                }
            }
            return currentQuantity;
        }

        /// <summary>
        /// Chooses the warehouse for a line from the cparm setup row. When cp_locflag is false the
        /// result is 'MAIN', whatever warehouse was passed. When it is true, a non-empty warehouse
        /// argument wins; otherwise the item's cn_defwh is used, and a blank cn_defwh falls back to
        /// cp_defware. Example: flag true, warehouse '' and cn_defwh of spaces give cp_defware,
        /// while a null cn_defwh or no cname row leaves 'MAIN'.
        /// </summary>
        public static string GetWarehouse(string warehouse, string stockRef, OleDbConnection conn)
        {
            string strRet = "MAIN";
            string defaultWarehouse = string.Empty; // cp_defware
            bool locFlag = false; // cp_locflag

            // Runs on conn with no transaction, unlike the posting methods. If cparm holds several
            // rows the loop keeps the last row's values; no rows leaves locFlag false, so the
            // result is 'MAIN'.
            using (OleDbCommand cmdGetWarehouse = new OleDbCommand("SELECT cp_locflag,cp_defware FROM cparm", conn)) // System Setups Table
            {
                using (OleDbDataReader dataReader = cmdGetWarehouse.ExecuteReader())
                {
                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            locFlag = dataReader.GetBoolean(dataReader.GetOrdinal("cp_locflag"));
                            defaultWarehouse = dataReader.GetString(dataReader.GetOrdinal("cp_defware"));
                        }
                    }
                }
            }
            if (locFlag)
            {
                if (!string.IsNullOrEmpty(warehouse))
                {
                    return warehouse;
                }
                // cn_defwh is looked up by the stock reference exactly as passed, with no padding
                // or upper-casing.
                using (OleDbCommand cmdGetWarehouse = new OleDbCommand("SELECT cn_defwh FROM cname WHERE cn_ref=?", conn))
                {
                    cmdGetWarehouse.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockRef;
                    object retVal = cmdGetWarehouse.ExecuteScalar();
                    if (retVal != null && retVal != DBNull.Value)
                    {
                        strRet = retVal.ToString();
                    }                    
                }
                if (string.IsNullOrWhiteSpace(strRet))
                {
                    return defaultWarehouse; // Warehouse not entered, so return Default Wharehouse
                }
            }
            return strRet;
        }

        /// <summary>
        /// Writes one ctran movement row and then applies it to balances: UpdateCStWh, then
        /// UpdateCName, then StockNominal when stock2Nominal is set and the type is I, R, J or T.
        /// Each step runs only if the earlier one succeeded, and the result is false at the first
        /// failure. An issue quantity is stored negated in ct_quan. UpdateCStWh and UpdateCName
        /// take it as passed and subtract it themselves.
        /// </summary>
        private static bool InsertCTranRecord(string stockRef, StockDetails stock, string warehouse, string type, DateTime date, decimal quantity,
                                       string reference, string account, decimal cost, decimal issuePrice, DateTime dueDate,
                                       string reference2, string comment, string worksOrder, string shippingRef, OleDbTransaction tran,
                                       string operaCompanyId, bool stock2Nominal, string cxUnique, bool kitting)
        {
            bool isSuccessful = false;                                                      

            // Quantities are held scaled: by Factor when it is non-zero, otherwise by 10^Dps. With
            // Dps 2 and Factor 0 the scale is 100, so a stored quantity of 300 means 3 units; with
            // Factor 12 the same 300 means 25.
            int quantityScale = stock.Factor == 0 ? (int)Math.Pow(10, stock.Dps) : stock.Factor;
            // Prices are scaled by 10^SellDps, so SellDps 2 gives a divisor of 100.
            int sellScale = (int)Math.Pow(10, stock.SellDps);

            // Movements without a works order get a fresh id from Callarex.UniqueId, and
            // works-order movements leave ct_unique empty. The same value goes to StockNominal as
            // cx_tranid, which ties the cnoml lines to this ctran row.
            string ctUnique = string.IsNullOrWhiteSpace(worksOrder) ? Callarex.UniqueId() : string.Empty;

            // There are twenty-three columns and twenty-three ? markers. OleDb binds by position,
            // so the Parameters.Add calls below must stay in this column order; their names are
            // only labels.
            using (OleDbCommand cmd = new OleDbCommand(@"INSERT INTO ctran (ct_ref,ct_loc,ct_type,ct_date,ct_crdate,ct_quan,ct_moved,
ct_referen,ct_account,ct_cost,ct_sell,ct_due,ct_ref2,ct_time,ct_comnt,ct_grnref,ct_lineno,ct_crref,ct_crline,ct_woref,ct_unique,ct_lc,
ct_shipref) 
VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", tran.Connection, tran))
            {
                // One timestamp feeds both ct_crdate and ct_time, so the creation date and time of
                // the row agree.
                DateTime dateNow = DateTime.Now;
                cmd.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockRef;
                cmd.Parameters.Add("@Warehouse", OleDbType.VarChar, 4).Value = warehouse;
                // ct_type is a single-character code. The types posted through this file are I, R,
                // J, T, A, D and N.
                cmd.Parameters.Add("@Type", OleDbType.VarChar, 1).Value = type;
                cmd.Parameters.Add("@Date", OleDbType.Date).Value = date;
                cmd.Parameters.Add("@CreationDate", OleDbType.Date).Value = dateNow;
                // Only issues are stored negative. ct_quan for a return ('T') is therefore
                // positive, even though UpdateCStWh and UpdateCName subtract it, and
                // UpdateFifoStock reads positive R, T, J and X rows as sources of stock.
                cmd.Parameters.Add("@Quantity", OleDbType.Decimal).Value = type == "I" ? -quantity : quantity;
                // Issues without a purchase order or works order (i.e. Stock Issue) are assumed to come out of warehouse - others , i.e. Sales Invoice are 
                // the other side of a Sales Delivery Note so don't reduce warehouse stock (need to check if warehouse has sufficient stock or no stock)
                cmd.Parameters.Add("@Moved", OleDbType.Decimal).Value = type == "I" && string.IsNullOrWhiteSpace(reference2) && string.IsNullOrWhiteSpace(worksOrder) ? -quantity : decimal.Zero;
                cmd.Parameters.Add("@Reference", OleDbType.VarChar, 10).Value = reference;
                cmd.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                // For issues ct_cost holds the line cost value, not the unit cost. For example
                // cost 1200, quantity 300, quantityScale 100 gives 3600. Other types store the unit
                // cost.
                cmd.Parameters.Add("@CostPrice", OleDbType.Decimal).Value = (type == "I") ? cost * quantity / quantityScale : cost;
                // The sell value is scaled by both sell and quantity factors. For example,
                // issuePrice 1500 with SellDps 2 gives 15, and quantity 300 with quantityScale 100 gives
                // 3, so the value is 45. Returns store issuePrice unscaled.
                cmd.Parameters.Add("@SellingValue", OleDbType.Decimal).Value = (type == "I" || (type == "A" || type == "D") && string.IsNullOrWhiteSpace(worksOrder)) ? issuePrice / sellScale * (quantity / quantityScale) : (type == "T" ? issuePrice : 0);
                cmd.Parameters.Add("@DueDate", OleDbType.Date).Value = dueDate;
                cmd.Parameters.Add("@Ref2", OleDbType.VarChar, 10).Value = reference2;
                cmd.Parameters.Add("@CreateTime", OleDbType.VarChar, 8).Value = dateNow.TimeOfDay.ToString();
                cmd.Parameters.Add("@Comment", OleDbType.VarChar, 35).Value = comment;
                // The GRN and RTV link columns are written blank or zero on every row; nothing in
                // this file sets them.
                cmd.Parameters.Add("@GrnReference", OleDbType.VarChar, 10).Value = string.Empty;
                cmd.Parameters.Add("@GrnLine", OleDbType.Decimal).Value = 0;
                cmd.Parameters.Add("@RtvReference", OleDbType.VarChar, 10).Value = string.Empty;
                cmd.Parameters.Add("@RtvLine", OleDbType.Decimal).Value = 0;
                cmd.Parameters.Add("@WoRef", OleDbType.VarChar, 10).Value = worksOrder;
                cmd.Parameters.Add("@Unique", OleDbType.VarChar, 10).Value = ctUnique;
                cmd.Parameters.Add("@LandedCost", OleDbType.Decimal).Value = 0;
                cmd.Parameters.Add("@ShippingRef", OleDbType.VarChar, 20).Value = shippingRef;
                isSuccessful = cmd.ExecuteNonQuery() > 0;
            }
            // Negative-stock ('N') rows only record a shortfall, so they skip the warehouse,
            // global and nominal updates. A failed insert also stops here, returning false.
            if (!isSuccessful || type == "N")
            {
                return isSuccessful;
            }

            // compWip marks a works-order issue that is not kitting. For such an issue the
            // quantity is also added to cs_compwip and cn_compwip.
            bool compWip = type == "I" && !string.IsNullOrWhiteSpace(worksOrder) && !kitting;
            isSuccessful = UpdateCStWh(stockRef, warehouse, type, quantity, cost, tran, compWip);
            if (isSuccessful)
            {
                isSuccessful = UpdateCName(stockRef, type, quantity, cost, tran, compWip);                
            }
            if (isSuccessful && stock2Nominal) // Post to Nominal Ledger
            {
                // Allocations and de-allocations move no value, so only I, R, J and T reach the
                // nominal ledger.
                if (type == "I" || type == "R" || type == "J" || type == "T")
                {
                    // The quantity is passed signed here, negative for issues and returns, so
                    // StockNominal can tell goods out from goods in by its sign.
                    isSuccessful = StockNominal(stockRef, warehouse, type, reference, date, reference2, 
                                                account, type == "I" || type == "T" ? -quantity : quantity, cost, stock, ctUnique, 
                                                tran, operaCompanyId, cxUnique);
                }                
            }
            return isSuccessful;
        }

        /// <summary>
        /// Overload for callers without a transaction; the query runs on conn alone.
        /// </summary>
        public static bool IsStockedItem(string stockRef, OleDbConnection conn)
        {
            if (conn == null) throw new ArgumentNullException("conn");
            return IsStockedItem(stockRef, conn, null);
        }

        /// <summary>
        /// Overload that runs the lookup inside tran, on tran's own connection.
        /// </summary>
        public static bool IsStockedItem(string stockRef, OleDbTransaction tran)
        {
            if (tran == null) throw new ArgumentNullException("tran");
            return IsStockedItem(stockRef, tran.Connection, tran);
        }

        /// <summary>
        /// Is this a Stocked Item?
        /// </summary>

        private static bool IsStockedItem(string stockRef, OleDbConnection conn, OleDbTransaction tran)
        {
            // A blank or null code is never treated as stocked, and no query runs.
            if (string.IsNullOrWhiteSpace(stockRef))
            {
                return false;
            }
            bool returnVal = false;
            // cf_stock comes from the cfact category linked through cn_fact, and NVL turns a null
            // flag into false. An item with no cname row or no matching category returns no row,
            // which also gives false. The code is sent as passed, not padded or upper-cased as
            // IsStockRefValid does.
            using (OleDbCommand cmd = new OleDbCommand("SELECT NVL(cf_stock,.F.) FROM cname INNER JOIN cfact ON cn_fact=cf_code WHERE cn_ref=?", conn, tran))
            {
                cmd.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockRef;
                object retVal = cmd.ExecuteScalar();
                if (retVal != null && retVal != DBNull.Value)
                {
                    returnVal = Convert.ToBoolean(retVal);
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Check that Stock exists, is not DO-NOT-USE, allows Purchase/Sales Orders & is an assembly (if that checkbox set); 
        /// returns an empty string if all goes well, otherwise return an error message
        /// </summary>

        public static string IsStockRefValid(string stockRef, OleDbConnection conn, StockChecks checks)
        {
            if (string.IsNullOrWhiteSpace(stockRef))            
            {
                return "Stock Code is blank.";
            }
            using (OleDbCommand cmd = new OleDbCommand(@"SELECT cn_dormant,cn_model,cn_allowso,cn_allowpo,cn_assmflg FROM cname
WHERE cn_ref=?", conn))
            {
                // The lookup uses the code upper-cased and right-padded to 16 characters, so 'ab1'
                // is sent as 'AB1' followed by 13 spaces.
                cmd.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockRef.ToUpperInvariant().PadRight(16);
                using (OleDbDataReader dataReader = cmd.ExecuteReader())
                {
                    // HasRows is tested before reading, so a missing item reports 'not found'
                    // instead of falling through to the empty-string success result.
                    if (!dataReader.HasRows)
                    {
                        return "Stock Reference " + stockRef + " not found.";
                    }
                    while (dataReader.Read())
                    {
                        // Checks run in the order dormant, sales orders, purchase orders,
                        // assembly, and the first failure is returned. A dormant item that is also
                        // on hold for sales orders reports only Dormant when both flags are
                        // requested.
                        if (checks.HasFlag(StockChecks.NotDormant) && dataReader.GetBoolean(dataReader.GetOrdinal("cn_dormant")))
                        {
                            return "Stock Item " + stockRef + " is Dormant.";                            
                        }

                        // The allow and assembly flags fail when false, whereas cn_dormant fails
                        // when true.
                        if (checks.HasFlag(StockChecks.AllowSO) && !dataReader.GetBoolean(dataReader.GetOrdinal("cn_allowso")))
                        {
                            return "Stock Item " + stockRef + " is on hold for Sales Orders.";                            
                        }

                        if (checks.HasFlag(StockChecks.AllowPO) && !dataReader.GetBoolean(dataReader.GetOrdinal("cn_allowpo")))
                        {
                            return "Stock Item " + stockRef + " is on hold for Purchase Orders.";                            
                        }

                        if (checks.HasFlag(StockChecks.Assembly) && !dataReader.GetBoolean(dataReader.GetOrdinal("cn_assmflg")))
                        {
                            return "Stock Item " + stockRef + " is not an Assembly.";                            
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Check that Warehouse exists, allows receipts; returns an empty string if all goes well, otherwise return an error message
        /// </summary>

        public static string IsWarehouseValid(string warehouse, OleDbConnection conn, WarehouseChecks checks)
        {
            if (string.IsNullOrWhiteSpace(warehouse))
            {
                return "Warehouse Code is blank.";
            }
            using (OleDbCommand cmd = new OleDbCommand(@"SELECT cw_rec,cw_iss FROM cware
WHERE cw_code=?", conn))
            {
                // The warehouse code is sent as given, with no padding or upper-casing.
                cmd.Parameters.Add("@Warehouse", OleDbType.VarChar, 4).Value = warehouse;
                using (OleDbDataReader dataReader = cmd.ExecuteReader())
                {
                    if (!dataReader.HasRows)
                    {
                        return "Warehouse Code " + warehouse + " not found.";
                    }
                    while (dataReader.Read())
                    {
                        // Receipts is tested before Issues. A warehouse that bars both reports
                        // only the receipts message when both flags are requested.
                        if (checks.HasFlag(WarehouseChecks.Receipts) && !dataReader.GetBoolean(dataReader.GetOrdinal("cw_rec")))
                        {
                            return "Warehouse Code " + warehouse + " does not allow Receipts.";
                        }

                        if (checks.HasFlag(WarehouseChecks.Issues) && !dataReader.GetBoolean(dataReader.GetOrdinal("cw_iss")))
                        {
                            return "Warehouse Code " + warehouse + " does not allow Issues.";
                        }
                    }
                }                
            }
            return string.Empty;  // No error
        }

        /// <summary>
        /// Tracks one 'N' ctran row per stock and warehouse against the projected balance,
        /// cs_instock minus quantity. A negative projection inserts that row, or updates the first
        /// one found, with the shortfall and cost. A zero or positive projection sets an existing
        /// row's quantity to 0. Example: cs_instock 4 and an issue of 10 give -6, so the N row
        /// holds -6.
        /// </summary>
        private static string NegativeStock(string stockRef, StockDetails stock, string warehouse, decimal quantity, decimal unitCost, OleDbTransaction tran,
                                     string operaCompanyId, bool stock2Nominal, string cxUnique)
        {
            string strRet = string.Empty;
            decimal id = 0;
            using (OleDbCommand cmdStockOut = new OleDbCommand("SELECT cs_instock FROM cstwh WHERE cs_ref+cs_whar=?", tran.Connection, tran))
            {
                cmdStockOut.Parameters.Add("@Key", OleDbType.VarChar, 20).Value = string.Format("{0,-16}{1,-4}", stockRef, warehouse);
                // A missing cstwh row counts as no stock; UpdateCStWh creates the row afterwards.
                decimal inStock = (decimal?)cmdStockOut.ExecuteScalar() ?? 0;
                // A receipt passes its quantity negated, so cs_instock -5 and a receipt of 3 gives
                // -2 here.
                inStock -= quantity; // Quantity is +ve for an issue
                // See if we already have a Negative record ready to be updated
                cmdStockOut.CommandText = "SELECT id FROM ctran WHERE ct_ref+ct_loc=? AND ct_type='N'";
                // The @Key parameter from the cs_instock query is still attached, so this ctran
                // lookup matches the same padded stock-and-warehouse key.
                object retVal = cmdStockOut.ExecuteScalar();
                // ExecuteScalar gives null when no N row exists. id then stays 0, which the
                // branches below read as no row.
                if (retVal != null)
                {
                    id = (decimal)retVal;
                }

                if (inStock < 0)
                {
                    // InsertCTranRecord returns straight after the insert for type N, so the
                    // nominal-related arguments passed through here post nothing. The shortfall is
                    // stored as the negative inStock with reference 'Issue'.
                    if (id == 0) // If not insert
                    { 
                        // Write negative stock into transaction file
                        InsertCTranRecord(stockRef, stock, warehouse, "N", DateTime.Now, inStock, "Issue", string.Empty, unitCost,
                                          0, DateTime.Now, string.Empty, string.Empty, string.Empty, string.Empty, tran, operaCompanyId,
                                          stock2Nominal, cxUnique, false);                                          
                    }
                    else
                    {
                        // Refreshes the existing row to the new shortfall and the current date, so
                        // no second N row is added. Parameters are cleared first because binding
                        // is positional and the key parameter would otherwise come first.
                        cmdStockOut.CommandText = "UPDATE ctran SET ct_date=?,ct_quan=?,ct_referen='Issue',ct_cost=? WHERE id=?";
                        cmdStockOut.Parameters.Clear();
                        cmdStockOut.Parameters.Add("@Date", OleDbType.Date).Value = DateTime.Now;
                        cmdStockOut.Parameters.Add("@Quantity", OleDbType.Decimal).Value = inStock;
                        cmdStockOut.Parameters.Add("@UnitCost", OleDbType.Decimal).Value = unitCost;
                        cmdStockOut.Parameters.Add("@Id", OleDbType.Decimal).Value = id;
                        cmdStockOut.ExecuteNonQuery();
                    }
                }
                else if (id > 0)
                {
                    // Stock is no longer short, so the N row is kept but its quantity is zeroed.
                    cmdStockOut.CommandText = "UPDATE ctran SET ct_quan=0 WHERE id=?";
                    cmdStockOut.Parameters.Clear();
                    cmdStockOut.Parameters.Add("@Id", OleDbType.Decimal).Value = id;
                    cmdStockOut.ExecuteNonQuery();
                }
            }
            // strRet is never set to anything other than the empty string, so that is what every
            // call returns.
            return strRet;
        }

        /// <summary>
        /// Hands out the next works-order reference from cparm.cp_woref, returning the value read
        /// before the increment. The successor, from Callarex.CallarexSyIncr, is stored back. An
        /// empty result means cparm had no row to update or the write of the new value changed
        /// nothing.
        /// </summary>
        public static string NextWoRef(OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            string woRef = string.Empty;
            // Setting cp_woref to itself changes no data, but it touches the row inside the
            // caller's transaction before it is read, which the inline note calls a lock. The
            // read, increment and write below depend on that step coming first.
            using (OleDbCommand cmdUpdate = new OleDbCommand("UPDATE cparm SET cp_woref=cp_woref", tran.Connection, tran)) // Lock system setups  
            {
                if (cmdUpdate.ExecuteNonQuery() > 0)
                {
                    cmdUpdate.CommandText = "SELECT cp_woref FROM cparm";
                    woRef = cmdUpdate.ExecuteScalar().ToString();
                    // The first two commands carry no parameters, so the single parameter added
                    // next is the only one bound to this UPDATE.
                    cmdUpdate.CommandText = "UPDATE cparm SET cp_woref=?";
                    cmdUpdate.Parameters.Add("@woRef", OleDbType.VarChar, 10).Value = Callarex.CallarexSyIncr(woRef);
                    if (cmdUpdate.ExecuteNonQuery() == 0)
                    {
                        woRef = string.Empty;
                    }
                }
            }
            return woRef;
        }

        /// <summary>
        /// Common path for every movement type. It resolves the cost (FIFO on issues), updates
        /// daily valuation and company balances for non-allocation types, then writes the ctran
        /// row. It returns an empty string on success or an error message.
        /// </summary>
        private static string PostStockTransaction(string stockRef, string warehouse, string type, DateTime date, decimal quantity,
                                                   string reference, DateTime dueDate, StockDetails stock,
                                                   OleDbTransaction tran, OperaConnection opera, string operaCompanyId, bool updateCompanyBalances, bool stockToNominal,
                                                   string account = "", decimal unitCost = 0, decimal issuePrice = 0,
                                                   string reference2 = "", string comment = "", string worksOrder = "", string cxUnique = "",
                                                   string shippingRef = "", bool kitting = false)
        {
            string strRet = string.Empty;            

            // A zero unitCost means no cost was given, so the item's CostPrice is used instead. A
            // real zero cost cannot be posted through this path.
            if (stock == null)
            {
                throw new ArgumentNullException("stock");
            }

            if (unitCost == 0)
            {
                unitCost = stock.CostPrice;
            }

            // Only FIFO items take these branches. An issue replaces unitCost with the blended
            // cost returned by UpdateFifoStock, and a receipt only adjusts the negative-stock row.
            // Non-FIFO items keep the cost chosen above and leave any N row alone.
            if (stock.Fifo) // Stock is FIFO 
            {
                if (type == "I")
                {
                    unitCost = UpdateFifoStock(stockRef, stock, warehouse, quantity, unitCost, tran, operaCompanyId, stockToNominal, cxUnique);                    
                }
                else if (type == "R")
                {
                    // Delete any negative stock; the receipt adds to stock, so its quantity goes in negated
                    strRet = NegativeStock(stockRef, stock, warehouse, -quantity, unitCost, tran, string.Empty, false, string.Empty);
                }
            }

            // Allocation types A and D reserve stock without moving value, so they skip valuation
            // and company balances.
            if (string.IsNullOrWhiteSpace(strRet) && type != "A" && type != "D") // Is OK and not allocation type
            {                
                // value is the movement's money amount: unitCost over 10^SellDps, times quantity
                // over the quantity scale. Example: unitCost 1250, SellDps 2, quantity 400, Dps 2
                // and Factor 0 give 12.5 * 4 = 50.
                decimal value = unitCost / (int)Math.Pow(10, stock.SellDps) * (quantity / (stock.Factor == 0 ? (int)Math.Pow(10, stock.Dps) : stock.Factor));                
                bool compWip = type == "I" && !string.IsNullOrWhiteSpace(worksOrder) && !kitting;
                // Works-order issues that are not kitting also record that value and quantity as
                // work in progress in chval; every other movement passes zeros.
                UpdateHistoricalStock(stockRef, warehouse, type, date, stock, quantity, unitCost,
                                      compWip ? value : 0, compWip ? quantity : 0, tran);

                if (updateCompanyBalances)
                {
                    // Update Opera Company Accounts Balance 
                    if (!Callarex.UpdateCompanyBalances(opera, operaCompanyId, 0, 0, type == "I" || type == "T" ? -value : value, 0, 0))
                    {
                        strRet = "Failed to update Company Balances";                        
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(strRet))
            {
                // A works-order issue takes the resolved unit cost, FIFO-blended or default, as
                // its issue price. ct_sell then values the issue at cost instead of the price the
                // caller supplied.
                if (type == "I" && !string.IsNullOrWhiteSpace(worksOrder))
                {
                    issuePrice = unitCost;
                }
                
                // The ctran row and its balance updates come last, after costing and valuation. If
                // this step fails, the earlier writes made on tran are undone only when the caller
                // rolls back.
                if (!InsertCTranRecord(stockRef, stock, warehouse, type, date, quantity, reference, account, unitCost,                                     
                                  issuePrice, dueDate, reference2, comment, worksOrder, shippingRef, tran, operaCompanyId, stockToNominal, cxUnique, kitting))
                {
                    strRet = "Failed to post Stock Transaction";
                }
            }
            return strRet;
        }

        /// <summary>
        /// Posts a 'J' adjustment with a blank due date. The warehouse, global and daily totals add
        /// the quantity, so a negative quantity reduces stock, and StockNominal books a negative
        /// adjustment as goods out.
        /// </summary>
        public static string StockAdjust(string stockRef, string warehouse, DateTime date,
                                            decimal quantity, string reference, string comment,
                                            decimal unitCost, bool updateCompanyBalances,
                                            bool stockToNominal, StockDetails stock, OperaConnection opera,
                                            string operaCompanyId, OleDbTransaction tran)
        {
            if (opera == null) throw new ArgumentNullException("opera");

            return PostStockTransaction(stockRef, warehouse, "J", date, quantity, reference, Callarex._blankDate, stock,
                                 tran, opera, operaCompanyId, updateCompanyBalances, stockToNominal,
                                 unitCost: unitCost, comment: comment);
        }


        /// <summary>
        /// Does no database work and returns the empty string that the other posting methods use to
        /// signal success.
        /// </summary>
        [Obsolete("Use alternate method with OperaConnection parameter")]
        public static string StockAllocate(string stockRef, string warehouse, DateTime date,
                                    decimal quantity, string reference, DateTime dueDate,
                                    StockDetails stock, OleDbTransaction tran, OleDbConnection operaSystem, string operaCompanyId, bool updateCompanyBalances,
                                    bool stockToNominal, string account, decimal issuePrice, string reference2)
        {
            return string.Empty;
        }

        /// <summary>
        /// Posts an 'A' row. ct_sell gets issuePrice scaled by SellDps and the quantity scale, and
        /// cstwh and cname gain allocated stock and lose the same amount of free stock. Valuation,
        /// company balances and nominal lines are skipped. account binds by position; issuePrice
        /// and reference2 are passed by name.
        /// </summary>
        public static string StockAllocate(string stockRef, string warehouse, DateTime date,
                                    decimal quantity, string reference, DateTime dueDate,
                                    StockDetails stock, OleDbTransaction tran, OperaConnection opera,
                                    string operaCompanyId, bool updateCompanyBalances,
                                    bool stockToNominal, string account, decimal issuePrice, string reference2)
        {
            if (opera == null) throw new ArgumentNullException("opera");

            return PostStockTransaction(stockRef, warehouse, "A", date, quantity, reference, dueDate, stock,                                         
                                        tran, opera, operaCompanyId, updateCompanyBalances, stockToNominal,                                        
                                        account, issuePrice: issuePrice, reference2: reference2);

        }

        /// <summary>
        /// Posts a 'D' row. UpdateCStWh and UpdateCName send D through the same branch as 'A',
        /// adding quantity to allocated stock and taking it from free stock. The sign of quantity
        /// therefore decides whether the allocation grows or shrinks; UpdateStockAllocation also
        /// passes a negative figure with type A.
        /// </summary>
        public static string StockDeAllocate(string stockRef, string warehouse, DateTime date,
                                            decimal quantity, string reference, DateTime dueDate,
                                            StockDetails stock, OleDbTransaction tran, OperaConnection opera,
                                            string operaCompanyId, bool updateCompanyBalances, bool stockToNominal,
                                            string account, decimal issuePrice, string reference2)
        {
            if (opera == null) throw new ArgumentNullException("opera");

            return PostStockTransaction(stockRef, warehouse, "D", date, quantity, reference, dueDate, stock, tran, opera,   
                                       operaCompanyId, updateCompanyBalances, stockToNominal,
                                       account, issuePrice: issuePrice, reference2: reference2);               
        }

        /// <summary>
        /// Unlike the newer overload, a zero issuePrice is passed through unchanged. ct_sell is
        /// then 0, unless a works order makes PostStockTransaction use the unit cost.
        /// </summary>
        [Obsolete("Please use alternate version with optional parameters.")]
        public static string StockIssue(string stockRef, string warehouse, DateTime date, decimal quantity, string reference, string comment,
                                string account, string reference2, decimal issuePrice, string cxUnique, string worksOrderRef, DateTime dueDate,
                                bool updateCompanyBalances, bool stockToNominal, StockDetails stock, OperaConnection opera, string operaCompanyId,
                                OleDbTransaction tran, bool kitting)
        {
            if (opera == null) throw new ArgumentNullException("opera");

            return PostStockTransaction(stockRef, warehouse, "I", date, quantity, reference, dueDate,
                                        stock, tran, opera, operaCompanyId, updateCompanyBalances, stockToNominal,
                                        account, issuePrice: issuePrice, reference2: reference2, comment: comment, worksOrder: worksOrderRef,
                                        cxUnique: cxUnique, kitting: kitting);        
        }

        /// <summary>
        /// Issues stock with type 'I'. A zero issuePrice is replaced according to
        /// stock.DefaultIssuePrice, and a missing dueDate becomes the posting date. Costing, FIFO
        /// consumption and negative-stock tracking all happen in PostStockTransaction.
        /// </summary>
        public static string StockIssue(string stockRef, string warehouse, DateTime date, decimal quantity, string reference,                                       
                                       StockDetails stock, OleDbTransaction tran, OperaConnection opera, string operaCompanyId,
                                       bool updateCompanyBalances, bool stockToNominal,
                                       string comment = "", string account = "", string reference2 = "", decimal issuePrice = 0,
                                       string cxUnique = "", string worksOrderRef = "", DateTime? dueDate = null, bool kitting = false)
        {
            if (stock == null) throw new ArgumentNullException("stock");
            if (opera == null) throw new ArgumentNullException("opera");

            // Calculate issue price if not supplied
            if (issuePrice == 0)
            {
                switch (stock.DefaultIssuePrice) // Opera 3 stores 'L' 'S' or 'A'. OperaRMC stores 1, 2 or 3
                {
                    case "S" : // Selling Price
                        issuePrice = stock.SellPrice;
                        break;
                    case "L" : // Last Cost
                        issuePrice = stock.LastCostPrice;
                        break;
                    // Any code other than 'S' or 'L', including a numeric code or null, uses
                    // CostPrice.
                    default : // Average Cost
                        issuePrice = stock.CostPrice;
                        break;
                }
            }
            
            return PostStockTransaction(stockRef, warehouse, "I", date, quantity, reference, dueDate ?? date,
                                        stock, tran, opera, operaCompanyId, updateCompanyBalances, stockToNominal,
                                        account, issuePrice: issuePrice, reference2: reference2, comment: comment, worksOrder: worksOrderRef,
                                        cxUnique: cxUnique, kitting: kitting);
        }        
        
        /// <summary>
        /// Writes a pair of cnoml lines for one movement: a goods-in or goods-out line, then a
        /// stock-valuation line of opposite sign, so the two sum to zero. Accounts set on the item
        /// win over the nparm defaults through Callarex.FirstNonEmptyString. The second line is
        /// written only when the first insert succeeds, and the result is false if either insert
        /// affects no rows.
        /// </summary>
        private static bool StockNominal(string stockRef, string warehouse, string type, string reference, DateTime date,
                                         string reference2, string account, decimal quantity, decimal unitCost,
                                         StockDetails stock, string unique, OleDbTransaction tran, string operaCompanyId, string cxUnique)
        {
            bool isSuccessful = false;

            string stockInAccount = string.Empty;
            string stockOutAccount = string.Empty;
            string stockAccount = string.Empty;
            // Default accounts come from nparm. With several rows the last one read wins, and with
            // none the defaults stay empty.
            using (OleDbCommand cmd = new OleDbCommand(@"SELECT np_stgdia,np_stgdoa,np_stocka FROM nparm", tran.Connection, tran))
            {
                using (OleDbDataReader dataReader = cmd.ExecuteReader())
                {
                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            stockInAccount = dataReader.GetString(dataReader.GetOrdinal("np_stgdia"));
                            stockOutAccount = dataReader.GetString(dataReader.GetOrdinal("np_stgdoa"));
                            stockAccount = dataReader.GetString(dataReader.GetOrdinal("np_stocka"));
                        }
                    }
                }
            }
 
            // The value is negated, so goods out give a positive goods-out line and a negative
            // stock line. The quantity is scaled like the ctran and chval values, by Factor when
            // set, else by 10^Dps. For example, unitCost 1000 with SellDps 2 gives 10, and quantity
            // -300 with Dps 2 and Factor 0 gives 3, so the value is 30.
            decimal value = unitCost / (int)Math.Pow(10, stock.SellDps) * (-quantity / (stock.Factor == 0 ? (int)Math.Pow(10, stock.Dps) : stock.Factor));
            // Post stock cost to Nominal
            using (OleDbCommand cmd = new OleDbCommand("INSERT INTO cnoml (cx_nacnt,cx_ncntr,cx_type,cx_date,cx_value,cx_tref,cx_comment," +
"cx_srcco,cx_cdesc,cx_unique,cx_jrnl,cx_tranid,cx_project,cx_job,cx_mtype,cx_nlpdate) VALUES (?,'',?,?,?,?,?,?,?,?,0,?,'','',?,?)", tran.Connection, tran))
            {
                // Post 2 lines to invloved g/ledger accounts
                if (quantity < 0) // Going Out
                {
                    // The quantity arrives signed from InsertCTranRecord, negative for issues,
                    // returns and negative adjustments, and that picks the goods-out account. A
                    // zero or positive quantity picks goods in.
                    cmd.Parameters.Add("@NomAcnt", OleDbType.VarChar, 8).Value = Callarex.FirstNonEmptyString(stock.GoodsOut, stockOutAccount);                    
                }
                else  // Coming in - Stock Dr - GRNI Cr (on delivery)
                {
                    cmd.Parameters.Add("@NomAcnt", OleDbType.VarChar, 8).Value = Callarex.FirstNonEmptyString(stock.GoodsIn, stockInAccount);                    
                }

                // Parameters follow the order of the twelve ? markers. The account comes first in
                // both branches, then type, date, value, reference, comment, company, description,
                // unique, transaction id, movement type and posting date. The literals fill
                // cx_ncntr, cx_jrnl, cx_project and cx_job.
                cmd.Parameters.Add("@Type", OleDbType.VarChar, 1).Value = type;
                cmd.Parameters.Add("@Date", OleDbType.Date).Value = date;
                cmd.Parameters.Add("@Value", OleDbType.Decimal).Value = value;
                // cx_tref joins stock, warehouse and reference with single spaces, for example
                // 'AB1 MAIN PO123'.
                cmd.Parameters.Add("@TrRef", OleDbType.VarChar, 40).Value = stockRef + " " + warehouse + " " + reference;
                cmd.Parameters.Add("@Comment", OleDbType.VarChar, 40).Value = reference2 + " " + account;
                cmd.Parameters.Add("@Company", OleDbType.VarChar, 1).Value = operaCompanyId;
                cmd.Parameters.Add("@Desc", OleDbType.VarChar, 40).Value = stock.Description;
                cmd.Parameters.Add("@Unique", OleDbType.VarChar, 8).Value = cxUnique;
                // unique is the ctran row's ct_unique, which is empty for works-order movements,
                // while cx_unique takes the caller's cxUnique.
                cmd.Parameters.Add("@TranID", OleDbType.VarChar, 10).Value = unique;
                cmd.Parameters.Add("@MovementType", OleDbType.VarChar, 10).Value = quantity < 0 ? "GOODS_OUT" : "GOODS_IN";
                cmd.Parameters.Add("@NlpDate", OleDbType.Date).Value = date;
                
                isSuccessful = cmd.ExecuteNonQuery() > 0;
                if (isSuccessful)
                {
                    // The second line reuses the bound parameters and changes only account, value
                    // and movement type. Its type, dates, references and ids therefore match the
                    // first line.
                    cmd.Parameters["@NomAcnt"].Value = Callarex.FirstNonEmptyString(stock.StockAccount, stockAccount);                    
                    cmd.Parameters["@Value"].Value = -value;
                    cmd.Parameters["@MovementType"].Value = "STOCK_VAL";
                    isSuccessful = cmd.ExecuteNonQuery() > 0;
                }
            }            
            return isSuccessful;
        }

        /// <summary>
        /// Posts an 'R' receipt; unitCost binds by position after account, and zero falls back to
        /// CostPrice. For FIFO items the receipt first reduces or clears the negative-stock row,
        /// and the new ctran row later serves as a FIFO source for issues. cstwh and cname add the
        /// quantity, and cn_lcost is set to the unit cost.
        /// </summary>
        public static string StockReceipt(string stockRef, string warehouse, StockDetails stock, DateTime date,
                                          decimal quantity, string reference, string reference2, string comment,
                                          decimal unitCost, string account, string cxUnique, string worksOrderRef, DateTime dueDate,
                                          string shippingRef, bool updateCompanyBalances, bool stockToNominal,
                                          OperaConnection opera, string operaCompanyId, OleDbTransaction tran)
        {
            if (opera == null) throw new ArgumentNullException("opera");
                        
            return PostStockTransaction(stockRef, warehouse, "R", date, quantity, reference, dueDate,
                                        stock, tran, opera, operaCompanyId, updateCompanyBalances, stockToNominal,
                                        account, unitCost, reference2: reference2, comment: comment, worksOrder: worksOrderRef,
                                        cxUnique: cxUnique, shippingRef: shippingRef);            
        }

        /// <summary>
        /// Same posting as the newer overload, but every argument is required. costPrice and
        /// issuePrice bind by position to unitCost and issuePrice.
        /// </summary>
        [Obsolete("Please use alternate version with optional parameters.")]
        public static string StockReturn(string stockRef, string warehouse, DateTime date, decimal quantity, string reference, string comment,
                                    string account, string reference2, decimal costPrice, decimal issuePrice, string cxUnique, string worksOrderRef, DateTime dueDate,
                                    bool updateCompanyBalances, bool stockToNominal, StockDetails stock, OperaConnection opera, string operaCompanyId,
                                    OleDbTransaction tran)
        {
            if (opera == null) throw new ArgumentNullException("opera");

            return PostStockTransaction(stockRef, warehouse, "T", date, quantity, reference, dueDate,
                                        stock, tran, opera, operaCompanyId, updateCompanyBalances, stockToNominal,
                                        account, costPrice, issuePrice, reference2, comment, worksOrderRef, cxUnique);            
        }

        /// <summary>
        /// Posts a 'T' return, which takes stock out: cstwh, cname and chval are reduced, cs_iss1
        /// grows, company balances are lowered and StockNominal books goods out. A missing dueDate
        /// becomes the posting date. No FIFO consumption runs for a return, although positive T
        /// rows are read as FIFO sources by later issues.
        /// </summary>
        public static string StockReturn(string stockRef, string warehouse, DateTime date, decimal quantity,
                                         string reference, StockDetails stock, OleDbTransaction tran, OperaConnection opera, string operaCompanyId,
                                         bool updateCompanyBalances, bool stockToNominal,
                                         string comment = "", string account = "", string reference2 = "",
                                         decimal costPrice = 0, decimal issuePrice = 0, string cxUnique = "",
                                         string worksOrderRef = "", DateTime? dueDate = null)
        {
            if (opera == null) throw new ArgumentNullException("opera");

            return PostStockTransaction(stockRef, warehouse, "T", date, quantity, reference, dueDate ?? date,
                                        stock, tran, opera, operaCompanyId, updateCompanyBalances, stockToNominal,
                                        account, costPrice, issuePrice, reference2, comment, worksOrderRef, cxUnique);    
        }

        /// <summary>
        /// Applies one movement to the item's global totals in cname. Each branch adds its own
        /// leading parameters, then the shared date, time and stock-ref parameters are appended for
        /// the last three ? markers. Every branch's SQL must therefore end with cn_lupdate,
        /// cn_luptime and the WHERE key. Only types A, D, I, R, J and T set a command.
        /// </summary>
        private static bool UpdateCName(string stockRef, string type, decimal quantity, decimal cost, OleDbTransaction tran, bool compWip)
        {
            bool isSuccessful = false;
            
            using (OleDbCommand cmd = new OleDbCommand(string.Empty, tran.Connection, tran))
            {
                switch (type)
                {
                    case "A":
                    case "D":
                        cmd.CommandText = @"UPDATE cname SET cn_alloc=cn_alloc+?,cn_freest=cn_freest-?,
cn_lupdate=?,cn_luptime=? WHERE cn_ref=?";
                        cmd.Parameters.Add("@Alloc", OleDbType.Decimal).Value = quantity;
                        cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;
                        break;
                    case "I":
                        cmd.CommandText = @"UPDATE cname SET cn_instock=cn_instock-?,cn_freest=cn_freest-?,
cn_compwip=cn_compwip+?,cn_lastiss=?,cn_lupdate=?,cn_luptime=? WHERE cn_ref=?";                        
                        cmd.Parameters.Add("@InStock", OleDbType.Decimal).Value = quantity;
                        cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;
                        // Passing 0 when compWip is false leaves cn_compwip unchanged while
                        // keeping the parameter count in step with the markers.
                        cmd.Parameters.Add("@CompWip", OleDbType.Decimal).Value = compWip ? quantity : 0;                        
                        cmd.Parameters.Add("@LastIssue", OleDbType.Date).Value = DateTime.Now;
                        break;
                    case "R":
                        cmd.CommandText = @"UPDATE cname SET cn_instock=cn_instock+?,cn_freest=cn_freest+?,
cn_lastrct=?,cn_lcost=?,cn_lupdate=?,cn_luptime=? WHERE cn_ref=?";                        
                        cmd.Parameters.Add("@InStock", OleDbType.Decimal).Value = quantity;
                        cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;
                        cmd.Parameters.Add("@LastReceipt", OleDbType.Date).Value = DateTime.Now;
                        // cn_lcost is overwritten with the unit cost of each receipt.
                        cmd.Parameters.Add("@LastCost", OleDbType.Decimal).Value = cost;                        
                        break;
                    case "J":
                        cmd.CommandText = @"UPDATE cname SET cn_instock=cn_instock+?,cn_freest=cn_freest+?,
cn_lupdate=?,cn_luptime=? WHERE cn_ref=?";                        
                        cmd.Parameters.Add("@InStock", OleDbType.Decimal).Value = quantity;
                        cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;                        
                        break;
                    case "T":
                        cmd.CommandText = @"UPDATE cname SET cn_instock=cn_instock-?,cn_freest=cn_freest-?,
cn_lastiss=?,cn_lupdate=?,cn_luptime=? WHERE cn_ref=?";   
                        cmd.Parameters.Add("@InStock", OleDbType.Decimal).Value = quantity;
                        cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;
                        cmd.Parameters.Add("@LastIssue", OleDbType.Date).Value = DateTime.Now;
                        break;
                }

                // The update date is stored without its time part, and the time is stored
                // separately as text from TimeOfDay.
                DateTime now = DateTime.Now;
                cmd.Parameters.Add("@UpdateDate", OleDbType.Date).Value = now.Date;
                cmd.Parameters.Add("@UpdateTime", OleDbType.VarChar, 8).Value = now.TimeOfDay.ToString();
                cmd.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockRef;
                isSuccessful = cmd.ExecuteNonQuery() > 0;
            }
            return isSuccessful;
        }

        /// <summary>
        /// Warehouse-level counterpart of UpdateCName for the cstwh row found by the padded
        /// stock-and-warehouse key. CheckStockWarehouse runs first, so the first movement into a
        /// new warehouse has a row to update. If it fails, nothing changes and the result is false.
        /// Issues and returns also add the quantity to cs_iss1.
        /// </summary>
        private static bool UpdateCStWh(string stockRef, string warehouse, string type, decimal quantity, decimal cost, OleDbTransaction tran, bool compWip)
        {
            bool isSuccessful = false;
            
            if (CheckStockWarehouse(stockRef, warehouse, tran))
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Empty, tran.Connection, tran))
                {
                    switch (type)
                    {
                        case "A":
                        case "D":
                            cmd.CommandText = @"UPDATE cstwh SET cs_alloc=cs_alloc+?,
cs_freest=cs_freest-?,cs_lupdate=?,cs_luptime=? WHERE cs_ref+cs_whar=?";
                            cmd.Parameters.Add("@Alloc", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;                            
                            break;
                        case "I":
                            cmd.CommandText = @"UPDATE cstwh SET cs_instock=cs_instock-?,
cs_freest=cs_freest-?,cs_compwip=cs_compwip+?,cs_iss1=cs_iss1+?,cs_lastiss=?,cs_lupdate=?,cs_luptime=? 
WHERE cs_ref+cs_whar=?";                            
                            cmd.Parameters.Add("@InStock", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@CompWip", OleDbType.Decimal).Value = compWip ? quantity : 0;                                                   
                            cmd.Parameters.Add("@Iss1", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@LastIssue", OleDbType.Date).Value = DateTime.Now;
                            break;
                        case "R":
                            // For a receipt, cs_lcost takes the unit cost only when cs_cost is not
                            // empty; an empty cs_cost keeps the old cs_lcost. The ? inside IIF is
                            // still the fourth positional marker, which @LastCost fills.
                            cmd.CommandText = @"UPDATE cstwh SET cs_instock=cs_instock+?,
cs_freest=cs_freest+?,cs_lastrct=?,cs_lcost=IIF(EMPTY(cs_cost),cs_lcost,?),cs_lupdate=?,cs_luptime=?
WHERE cs_ref+cs_whar=?";
                            cmd.Parameters.Add("@InStock", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@LastReceipt", OleDbType.Date).Value = DateTime.Now;
                            cmd.Parameters.Add("@LastCost", OleDbType.Decimal).Value = cost;                            
                            break;
                        case "J":
                            cmd.CommandText = @"UPDATE cstwh SET cs_instock=cs_instock+?,
cs_freest=cs_freest+?,cs_lupdate=?,cs_luptime=? WHERE cs_ref+cs_whar=?";
                            cmd.Parameters.Add("@InStock", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;                            
                            break;
                        case "T":
                            cmd.CommandText = @"UPDATE cstwh SET cs_instock=cs_instock-?,
cs_freest=cs_freest-?,cs_iss1=cs_iss1+?,cs_lastiss=?,cs_lupdate=?,cs_luptime=? 
WHERE cs_ref+cs_whar=?";
                            cmd.Parameters.Add("@InStock", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@FreeStock", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@Iss1", OleDbType.Decimal).Value = quantity;
                            cmd.Parameters.Add("@LastIssue", OleDbType.Date).Value = DateTime.Now;                            
                            break;
                    }

                    DateTime now = DateTime.Now;
                    cmd.Parameters.Add("@UpdateDate", OleDbType.Date).Value = now.Date;
                    cmd.Parameters.Add("@UpdateTime", OleDbType.VarChar, 8).Value = now.TimeOfDay.ToString();
                    // The key uses the same 16 plus 4 padding as CheckStockWarehouse, so both
                    // statements address the same row.
                    cmd.Parameters.Add("@Key", OleDbType.VarChar, 20).Value = string.Format("{0,-16}{1,-4}", stockRef, warehouse);
                    isSuccessful = cmd.ExecuteNonQuery() > 0;
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Consumes stock for a FIFO issue from the oldest open ctran rows of type R, T, J or X. It
        /// records each used part in ct_moved and returns the blended unit cost. Any quantity those
        /// rows cannot cover is costed at the unitCost passed in. It then calls NegativeStock with
        /// the blended cost so that a shortfall is recorded.
        /// </summary>
        private static decimal UpdateFifoStock(string stockRef, StockDetails stock, string warehouse, decimal quantity, decimal unitCost, OleDbTransaction tran,
                                 string operaCompanyId, bool stock2Nominal, string cxUnique)
        {
            if (stockRef == null) throw new ArgumentNullException("stockRef");
            if (warehouse == null) throw new ArgumentNullException("warehouse");
            if (tran == null) throw new ArgumentNullException("tran");

            decimal totalCost = 0;
            decimal quantityLeft = quantity;
            decimal totalQtyUsed = 0;
            // A row qualifies while ct_moved is below ct_quan. Rows are taken in ct_date order;
            // rows sharing a date come in whatever order the provider returns.
            using (OleDbCommand cmdStockOut = new OleDbCommand("SELECT ct_quan,ct_moved,ct_cost,id FROM ctran WHERE ct_ref+ct_loc=? " +
                                                               "AND ct_quan>0 AND ct_moved<ct_quan AND INLIST(ct_type,'R','T','J','X') ORDER BY ct_date", tran.Connection, tran))
            {
                cmdStockOut.Parameters.Add("@Key", OleDbType.VarChar, 20).Value = string.Format("{0,-16}{1,-4}", stockRef, warehouse);
                using (OleDbDataReader dataReaderOut = cmdStockOut.ExecuteReader())
                {
                    if (dataReaderOut.HasRows)
                    {
                        using (OleDbCommand cmdUpOut = new OleDbCommand("UPDATE ctran SET ct_moved=ct_moved+? WHERE ID=?", tran.Connection, tran))
                        {
                            // The loop stops when the issue is covered or the rows run out.
                            // Example: an issue of 10 against a row with 6 received and 2 moved at
                            // cost 5, then a row with 10 received at cost 7, takes 4 at 5 and 6 at
                            // 7, so totalCost is 62.
                            while (dataReaderOut.Read() && quantityLeft > 0)
                            {
                                decimal available = dataReaderOut.GetDecimal(dataReaderOut.GetOrdinal("ct_quan")) - dataReaderOut.GetDecimal(dataReaderOut.GetOrdinal("ct_moved"));
                                decimal qtyAt = available < quantityLeft ? available : quantityLeft;
                                if (qtyAt > 0)
                                {
                                    // ct_cost on source rows is a per-unit cost. The product is
                                    // divided by quantity again below, so no quantity scaling is
                                    // applied here.
                                    totalCost += qtyAt * dataReaderOut.GetDecimal(dataReaderOut.GetOrdinal("ct_cost"));
                                    quantityLeft -= qtyAt;
                                    totalQtyUsed += qtyAt;
                                    // Update ctran record allocation
                                    cmdUpOut.Parameters.Clear();
                                    // Each consumed part is written back at once, so later issues
                                    // on the same transaction see the reduced availability.
                                    cmdUpOut.Parameters.Add("@QtyAt", OleDbType.Decimal).Value = qtyAt;
                                    cmdUpOut.Parameters.Add("@Id", OleDbType.Decimal).Value = dataReaderOut.GetDecimal(dataReaderOut.GetOrdinal("ID"));
                                    cmdUpOut.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
            // Blending runs only when something was consumed, which also keeps a zero quantity out
            // of the division. In the example, 62 over 10 gives 6.2. Had only 4 been available at
            // 5, with an incoming unitCost of 8, the result would be (20 + 6 * 8) / 10 = 6.8.
            if (totalQtyUsed > 0)
            {
                unitCost = (totalCost + (quantity - totalQtyUsed) * unitCost) / quantity;
            }
            // NegativeStock reads cs_instock before InsertCTranRecord applies this issue, so the
            // shortfall is measured against the pre-issue balance.
            NegativeStock(stockRef, stock, warehouse, quantity, unitCost, tran, operaCompanyId, stock2Nominal, cxUnique);
            return unitCost;
        }

        /// <summary>
        /// Adds one movement to the chval row for the stock, warehouse and posting date, creating
        /// that row with zero WIP first when absent. Quantity, cost value, landed cost value and
        /// sell value accumulate, while cj_cost and cj_sell are overwritten with the item's current
        /// prices. The result is true only when the row check or insert and the update both
        /// succeed.
        /// </summary>
        public static bool UpdateHistoricalStock(string stockRef, string warehouse, string type, DateTime date, StockDetails stock,
                                                 decimal quantity, decimal unitCost, decimal wipValue, decimal wipQuantity, OleDbTransaction tran)
        {   
            bool isSuccessful = false;
            if (stock == null)
            {
                throw new ArgumentNullException("stock");
            }
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            using (OleDbCommand cmd = new OleDbCommand(@"SELECT COUNT(*) FROM chval 
WHERE cj_ref+cj_loc+DTOS(cj_date)=?", tran.Connection, tran))
            {
                // The third part is the date as eight digits, year then month then day, to match
                // DTOS(cj_date). It follows the 20 padded stock-and-warehouse characters.
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 30).Value = string.Format("{0,-16}{1,-4}{2:yyyyMMdd}", stockRef, warehouse, date);
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    cmd.CommandText = "INSERT INTO chval (cj_ref,cj_loc,cj_date,cj_bin,cj_wipval,cj_wipqty) VALUES (?,?,?,?,0,0)";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockRef;
                    cmd.Parameters.Add("@Warehouse", OleDbType.VarChar, 4).Value = warehouse;
                    cmd.Parameters.Add("@Date", OleDbType.Date).Value = date;
                    cmd.Parameters.Add("@Bin", OleDbType.VarChar, 10).Value = stock.Bin;
                    isSuccessful = cmd.ExecuteNonQuery() > 0;
                }
                else
                {
                    isSuccessful = true;
                }
                if (isSuccessful)
                {
                    // Issues and returns ("T") take stock out, so they are made negative.
                    if (type == "I" || type == "T")
                    {
                        quantity = -quantity;  // Issues are -ve
                    }

                    decimal sellPrice = stock.SellPrice;
                    // Values here use the quantity scale but not the sell scale. Example: unitCost
                    // 800, quantity 250 and Factor 50 give 4000, and an issue of the same gives
                    // -4000.
                    decimal costValue = unitCost * quantity / (stock.Factor == 0 ? (int)Math.Pow(10, stock.Dps) : stock.Factor);
                    decimal sellValue = sellPrice * quantity / (stock.Factor == 0 ? (int)Math.Pow(10, stock.Dps) : stock.Factor);
                                        
                    cmd.CommandText = @"UPDATE chval SET cj_quan=cj_quan+?,cj_costval=cj_costval+?,cj_lc=cj_lc+?,cj_sellval=cj_sellval+?,cj_wipval=cj_wipval+?,cj_wipqty=cj_wipqty+?,cj_cost=?,cj_sell=?
WHERE cj_ref+cj_loc+DTOS(cj_date)=?";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@Quan", OleDbType.Decimal).Value = quantity;
                    cmd.Parameters.Add("@CostVal", OleDbType.Decimal).Value = costValue;
                    cmd.Parameters.Add("@LandedCost", OleDbType.Decimal).Value = stock.LandedCost * quantity / (stock.Factor == 0 ? (int)Math.Pow(10, stock.Dps) : stock.Factor);
                    cmd.Parameters.Add("@SellVal", OleDbType.Decimal).Value = sellValue;
                    // wipValue and wipQuantity arrive already chosen by the caller, so they are
                    // not negated along with an issue quantity.
                    cmd.Parameters.Add("@WipVal", OleDbType.Decimal).Value = wipValue;
                    cmd.Parameters.Add("@WipQty", OleDbType.Decimal).Value = wipQuantity;
                    cmd.Parameters.Add("@Cost", OleDbType.Decimal).Value = stock.CostPrice;
                    cmd.Parameters.Add("@Sell", OleDbType.Decimal).Value = sellPrice;
                    cmd.Parameters.Add("@Key", OleDbType.VarChar, 30).Value = string.Format("{0,-16}{1,-4}{2:yyyyMMdd}", stockRef, warehouse, date);
                    isSuccessful = cmd.ExecuteNonQuery() > 0;
                    
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Adds a signed quantity to the warehouse row's sales-order figure. When that update
        /// touched a row, it also adds it to the item's cn_saleord. A negative quantity reduces
        /// both, and nothing is returned to the caller.
        /// </summary>
        public static void UpdateSalesOrderQuantity(string stockCode, string warehouse, decimal quantity, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            // The warehouse row is created if needed; if CheckStockWarehouse returns false,
            // neither total changes.
            if (OperaStockFunctions.CheckStockWarehouse(stockCode, warehouse, tran))
            {
                // Posting directly from in-core file so update w/h - need to update global as well
                using (OleDbCommand cmd = new OleDbCommand(@"UPDATE cstwh SET cs_saleord=cs_saleord+? WHERE cs_ref+cs_whar=?", tran.Connection, tran))
                {
                    cmd.Parameters.Add("@Quantity", OleDbType.Decimal).Value = quantity;                    
                    cmd.Parameters.Add("@Key", OleDbType.VarChar, 20).Value = string.Format("{0,-16}{1,-4}", stockCode, warehouse);
                    if (cmd.ExecuteNonQuery() > 0)                    
                    {
                        // Update Global Stock                        
                        cmd.CommandText = "UPDATE cname SET cn_saleord=cn_saleord+? WHERE cn_ref=?";
                        // The reused command still carries the warehouse key, so it is cleared,
                        // and the cname statement then binds quantity and stock ref in that order.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@Quantity", OleDbType.Decimal).Value = quantity;
                        cmd.Parameters.Add("@StockRef", OleDbType.VarChar, 16).Value = stockCode;                        
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Releases allocations made against one document. It walks the open 'A' ctran rows whose
        /// ct_ref2 equals document, oldest first, adding to ct_moved until quantity is covered. The
        /// total released is then taken off allocated stock and put back into free stock. Example:
        /// rows of 5 and 3, the second with 1 already moved, and a quantity of 6 take 5 from the
        /// first row and 1 from the second.
        /// </summary>
        public static void UpdateStockAllocation(string stockRef, string warehouse, string document, decimal quantity, OleDbTransaction tran)
        {
            if (stockRef == null)
            {
                throw new ArgumentNullException("stockRef");
            }
            if (warehouse == null)
            {
                throw new ArgumentNullException("warehouse");
            }
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            decimal quantityLeft = quantity;
            decimal totalQtyUsed = 0;
            string stockKey = string.Format("{0,-16}{1,-4}", stockRef, warehouse);
            using (OleDbCommand cmdStockOut = new OleDbCommand("SELECT ct_quan,ct_moved,id FROM ctran WHERE ct_ref+ct_loc=? " +
                                                               "AND ct_quan>0 AND ct_moved<ct_quan AND ct_type='A' AND ct_ref2=? ORDER BY ct_date", tran.Connection, tran))
            {
                cmdStockOut.Parameters.Add("@Key", OleDbType.VarChar, 20).Value = stockKey;
                // document binds to ct_ref2, the column that StockAllocate fills from reference2.
                cmdStockOut.Parameters.Add("@Document", OleDbType.VarChar, 10).Value = document;
                using (OleDbDataReader dataReaderOut = cmdStockOut.ExecuteReader())
                {
                    if (dataReaderOut.HasRows)
                    {
                        using (OleDbCommand cmdUpOut = new OleDbCommand("UPDATE ctran SET ct_moved=ct_moved+? WHERE ID=?", tran.Connection, tran))
                        {
                            while (dataReaderOut.Read() && quantityLeft > 0)
                            {
                                // Math.Min caps each row at what is still open and at what is left
                                // to release. Quantity beyond the open total is not released; only
                                // totalQtyUsed is.
                                decimal qtyAt = Math.Min(dataReaderOut.GetDecimal(dataReaderOut.GetOrdinal("ct_quan")) - dataReaderOut.GetDecimal(dataReaderOut.GetOrdinal("ct_moved")), quantityLeft);
                                if (qtyAt > 0)
                                {
                                    quantityLeft -= qtyAt;
                                    totalQtyUsed += qtyAt;
                                    // Update ctran record allocation
                                    cmdUpOut.Parameters.Clear();
                                    cmdUpOut.Parameters.Add("@QtyAt", OleDbType.Decimal).Value = qtyAt;
                                    cmdUpOut.Parameters.Add("@Id", OleDbType.Decimal).Value = dataReaderOut.GetDecimal(dataReaderOut.GetOrdinal("ID"));
                                    cmdUpOut.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
            if (totalQtyUsed > 0) // Always Deallocate
            {
                // Type 'A' with a negative quantity turns cn_alloc + ? into a decrease and
                // cn_freest - ? into an increase. The cstwh row changes only after cname succeeds,
                // and no ctran row is written for this release.
                if (UpdateCName(stockRef, "A", -totalQtyUsed, 0, tran, false))
                {
                    UpdateCStWh(stockRef, warehouse, "A", -totalQtyUsed, 0, tran, false);
                }
            }
        }
    }
}
