/*
 * Loads one purchase order line from the doline table into a plain property bag, using the
 * caller's OLE DB transaction. The parameterless constructor leaves every property at its default,
 * and the loading constructor runs one keyed query and copies each column into the matching
 * property. When no row matches, nothing is assigned and the object keeps those defaults without
 * throwing.
 */
namespace ElreNex
{
    using System;
    using System.Data.OleDb;

    public class PurchaseOrderLineDetails
    {
        public string PurchaseOrderNumber { get; set; }
        public int PurchaseOrderLine { get; set; }
        public string Account { get; set; }
        public string SupplierStockReference { get; set; }
        public string StockReference { get; set; }
        public string Description { get; set; }
        public string Warehouse { get; set; }
        public string Job { get; set; }
        public string Phase { get; set; }
        public string CostCode { get; set; }
        public string JobLine { get; set; }
        public decimal QuantityRequired { get; set; }
        public decimal QuantityInvoiced { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountedValue { get; set; }
        public int DecimalPlaces { get; set; }
        public decimal JobLineId { get; set; }

        public PurchaseOrderLineDetails()
        {
        }

        /// <summary>
        /// A null transaction throws before any query runs. The command is built on
        /// tran.Connection, so the transaction must belong to an open connection.
        /// </summary>
        public PurchaseOrderLineDetails(string orderNumber, decimal orderLine, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            // The WHERE clause compares a composite key: the order reference followed by
            // STR(do_dcline,7,0), which renders the line number as seven characters,
            // right-justified, with no decimals. The parameter below must be built in exactly the
            // same shape.
            using (OleDbCommand cmd = new OleDbCommand("SELECT do_dcref,do_dcline,do_account,do_supref,\r\ndo_cnref,do_desc,do_cwcode,do_jcstdoc,do_jphase,do_jccode,do_jline,do_reqqty,do_invqty,do_discp,do_discv,\r\ndo_dplace,do_jlineid FROM doline WHERE do_dcref+STR(do_dcline,7,0)=?", tran.Connection, tran))
            {
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 17).Value = string.Format("{0,-10}{1,7}", orderNumber, orderLine);
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // Each row read overwrites the properties, so if more than one row
                        // matched, the last one read wins.
                        while (reader.Read())
                        {
                            this.PurchaseOrderNumber = reader.GetString(reader.GetOrdinal("do_dcref"));
                            // Numeric columns arrive as decimal, so the line number and decimal
                            // places are cast to int, which drops any fractional part.
                            this.PurchaseOrderLine = (int)reader.GetDecimal(reader.GetOrdinal("do_dcline"));
                            this.Account = reader.GetString(reader.GetOrdinal("do_account"));
                            this.SupplierStockReference = reader.GetString(reader.GetOrdinal("do_supref"));
                            this.StockReference = reader.GetString(reader.GetOrdinal("do_cnref"));
                            this.Description = reader.GetString(reader.GetOrdinal("do_desc"));
                            this.Warehouse = reader.GetString(reader.GetOrdinal("do_cwcode"));
                            this.Job = reader.GetString(reader.GetOrdinal("do_jcstdoc"));
                            this.Phase = reader.GetString(reader.GetOrdinal("do_jphase"));
                            this.CostCode = reader.GetString(reader.GetOrdinal("do_jccode"));
                            this.JobLine = reader.GetString(reader.GetOrdinal("do_jline"));
                            this.QuantityRequired = reader.GetDecimal(reader.GetOrdinal("do_reqqty"));
                            this.QuantityInvoiced = reader.GetDecimal(reader.GetOrdinal("do_invqty"));
                            this.DiscountPercentage = reader.GetDecimal(reader.GetOrdinal("do_discp"));
                            this.DiscountedValue = reader.GetDecimal(reader.GetOrdinal("do_discv"));
                            this.DecimalPlaces = (int)reader.GetDecimal(reader.GetOrdinal("do_dplace"));
                            this.JobLineId = reader.GetDecimal(reader.GetOrdinal("do_jlineid"));
                        }
                    }
                }
            }
        }
    }
}
