// Example: a caller of ElreNex checking a customer and posting a sales invoice for one stock line to
// Opera company Z. Opera's data is the stand-in's (stubs/opera), set up in a temporary folder with
// one customer, one stock item, a VAT code and the parameter rows. The customer account may be
// given as an argument (A001 exists).
using System;
using System.Data.OleDb;
using System.IO;
using ElreNex;
using Opera;

string account = args.Length > 0 ? args[0] : "A001";
DateTime date = DateTime.Today;
string root = Path.Combine(Path.GetTempPath(), "elrenex-example-" + Guid.NewGuid().ToString("N"));
OperaSetup.CreateSystem(Path.Combine(root, "System"));
OperaSetup.CreateCompany(Path.Combine(root, "System"), "Z", Path.Combine(root, "Z"));

var opera = new OperaConnection(Path.Combine(root, "System"));
using (OleDbConnection data = opera.GetOperaDataConnection("Z"))
{
    data.Open();
    Callarex.SetNullOff(data);
    // These inserts go through the Execute helper, which gives its command no transaction, so they
    // must all run before BeginTransaction below, since a command without the pending transaction
    // fails.
    Execute("INSERT INTO sname (sn_account,sn_name,sn_ctry) VALUES (?,?,?)", "A001", "Acme Ltd", "GB");
    Execute("INSERT INTO sterms (sr_account,sr_termtyp,sr_termday) VALUES (?,?,?)", "A001", 1, 30);
    Execute("INSERT INTO vcntry (vt_country,vt_home) VALUES (?,?)", "GB", true);
    Execute("INSERT INTO ztax (tx_ctrytyp,tx_trantyp,tx_code,tx_rate1dy,tx_rate1) VALUES (?,?,?,?,?)", "H", "S", "1", new DateTime(2011, 1, 4), 20m);
    Execute("INSERT INTO cfact (cf_code,cf_dps,cf_selldps,cf_stock,cf_dfprice) VALUES (?,?,?,?,?)", "STK", 0, 0, true, "S");
    Execute("INSERT INTO cname (cn_ref,cn_desc,cn_fact,cn_sell,cn_cost,cn_instock,cn_freest) VALUES (?,?,?,?,?,?,?)", "WIDGET", "Widget", "STK", 15m, 10m, 100, 100);
    // The warehouse row is what StockIssue later updates and what the final stock query at the end
    // reads back.
    Execute("INSERT INTO cstwh (cs_ref,cs_whar,cs_instock,cs_freest) VALUES (?,?,?,?)", "WIDGET", "MAIN", 100, 100);
    Execute("INSERT INTO nparm (np_stgdia,np_stgdoa,np_stocka) VALUES (?,?,?)", "2150", "5000", "1400");
    Execute("INSERT INTO iparm (ip_invno) VALUES (?)", "INV00001");

    string error = OperaSalesFunctions.IsCustomerValid(account, data);
    Console.WriteLine(error == "" ? "Customer " + account + " is valid." : error);
    if (error == "")
    {
        using (OleDbTransaction tran = data.BeginTransaction())
        {
            var customer = new CustomerDetails(account, tran);
            var stock = new StockDetails("WIDGET", "MAIN", tran);
            // The number is trimmed before it is passed on as the invoice reference to each of the
            // postings below.
            string invoice = Callarex.NextInvNo(tran).Trim();
            decimal quantity = 3, goods = stock.SellPrice * quantity;
            // VAT is goods × rate / 100 rounded to two places, so goods of 45 at 20% give 9.00.
            decimal rate = Callarex.GetVatRate("H", "S", "1", date, tran), vat = Math.Round(goods * rate / 100, 2);
            var memo = OperaSalesFunctions.SalesTransactionMemo("I", invoice, date, "VAT", true, "", "");
            memo.AddSalesAnalysisLine("SC1", goods, "1", vat, quantity, stock.CostPrice * quantity, true, "4000", "", "", "", false, stock.Description.Trim());
            // The same id goes to both the sales transaction record and the nominal record, which
            // ties the two postings together.
            string unique = Callarex.UniqueId();
            OperaSalesFunctions.InsertSTranRecord(account, date, invoice, "", "I", goods, vat, customer, memo, unique, tran);
            OperaSalesFunctions.InsertSAnalRecord(account, date, invoice, "I", customer, "SC1", goods, vat, "1", rate, quantity, stock.Description, tran, "WIDGET");
            // The sales nominal line takes the goods as a negative amount, opposite to the
            // positive goods on the transaction record.
            OperaSalesFunctions.InsertSNomlRecord("4000", "", "I", date, -goods, invoice, stock.Description, "Z", "Sales invoices", unique, tran);
            OperaSalesFunctions.UpdateCustomerBalance(account, goods, vat, date, tran);
            OperaStockFunctions.StockIssue("WIDGET", "MAIN", date, quantity, invoice, stock, tran, opera, "Z", true, true, account: account);
            // If any posting throws before this, the transaction is disposed without Commit and
            // all of its inserts are rolled back.
            tran.Commit();
            Console.WriteLine($"Posted invoice {invoice}: {quantity} x WIDGET, goods {goods:F2}, VAT {vat:F2} at {rate}%.");
        }
        // Both reads run after the transaction's using block has ended, because Read's command
        // carries no transaction.
        Console.WriteLine($"Balance of {account}: {Read("SELECT sn_currbal FROM sname WHERE sn_account=?", account):F2}");
        // The key matches cs_ref followed by cs_whar. Character fields are stored padded and +
        // joins them, so the ten spaces after WIDGET must fill cs_ref to its width, while any
        // padding after MAIN is ignored by the comparison.
        Console.WriteLine($"Stock of WIDGET in MAIN: {Read("SELECT cs_instock FROM cstwh WHERE cs_ref+cs_whar=?", "WIDGET          MAIN"):F0}");
    }

    // Every marker is named "?" because parameters bind by position, so values must follow the
    // order of the markers in the SQL.
    int Execute(string sql, params object[] values)
    {
        using (var command = new OleDbCommand(sql, data))
        {
            foreach (object value in values)
            {
                command.Parameters.Add(new OleDbParameter("?", value));
            }
            return command.ExecuteNonQuery();
        }
    }

    decimal Read(string sql, string key)
    {
        using (var command = new OleDbCommand(sql, data))
        {
            command.Parameters.Add(new OleDbParameter("?", key));
            // With no matching row, ExecuteScalar gives null and this unboxing throws, as it also
            // does when the field holds DBNull.
            return (decimal)command.ExecuteScalar();
        }
    }
}
// This runs after the connection's using block, so the database file is closed before its folder
// is deleted. It is skipped if anything above throws.
Directory.Delete(root, true);
