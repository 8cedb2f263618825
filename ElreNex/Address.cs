/*
 * Loads a customer's name, address lines, postcode, telephone and fax into an Address by querying
 * through a caller-supplied OleDb transaction. With no sales order given, it reads the sname row
 * for the account. Otherwise it takes the address stored on the ihead row for that sales order,
 * and reads telephone and fax from the joined sname row. Both queries run on the transaction's
 * connection and inside the transaction, so it must still be open. If no row matches, every
 * property stays null.
 */
using System;
using System.Data.OleDb;

namespace ElreNex
{
    public class Address
    {
        public string Account { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string Postcode { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }

        /// <summary>
        /// Creates an empty instance of the Address class
        /// </summary>
        public Address()
        {
        }

        /// <summary>
        /// Passes a null sales order, so this overload always reads the account's own sname
        /// address.
        /// </summary>
        public Address(string account, OleDbTransaction tran)
        : this(account, null, tran)
        {
        }

        public Address(string account, string salesOrder, OleDbTransaction tran)
        {
            // The commands below take their connection from tran, so a null transaction is
            // rejected here.
            if (tran == null) { throw new ArgumentNullException(nameof(tran)); }
            if (String.IsNullOrWhiteSpace(salesOrder))
            {
                using (OleDbCommand command = new OleDbCommand(
                    @"SELECT sn_name,sn_addr1,sn_addr2,sn_addr3,sn_addr4,sn_pstcode,sn_teleno,sn_faxno
FROM sname WHERE sn_account=?", tran.Connection, tran))
                {
                    // OleDb binds the ? placeholder by position, so the parameter name is only a
                    // label; the declared size is 8 characters.
                    command.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Each row read overwrites the properties, so if several rows match,
                            // the last one wins.
                            while (reader.Read())
                            {
                                Account = account;
                                // GetString throws if the column holds a database NULL, so every
                                // column read here must be non-null.
                                Name = reader.GetString(reader.GetOrdinal("sn_name"));
                                Address1 = reader.GetString(reader.GetOrdinal("sn_addr1"));
                                Address2 = reader.GetString(reader.GetOrdinal("sn_addr2"));
                                Address3 = reader.GetString(reader.GetOrdinal("sn_addr3"));
                                Address4 = reader.GetString(reader.GetOrdinal("sn_addr4"));
                                Postcode = reader.GetString(reader.GetOrdinal("sn_pstcode"));
                                Telephone = reader.GetString(reader.GetOrdinal("sn_teleno"));
                                Fax = reader.GetString(reader.GetOrdinal("sn_faxno"));
                            }
                        }
                    }
                }
            }
            else
            {
                // The inner join means a sales order whose account has no sname row returns no
                // rows and leaves the properties null.
                using (OleDbCommand command = new OleDbCommand(
                @"SELECT ih_account,ih_name,ih_addr1,ih_addr2,ih_addr3,ih_addr4,ih_addpc,sn_teleno,sn_faxno
FROM ihead INNER JOIN sname ON ihead.ih_account=sname.sn_account WHERE ih_sorder=?", tran.Connection, tran))
                {
                    // The declared size for the sales order parameter is 10 characters.
                    command.Parameters.Add("@SalesOrder", OleDbType.VarChar, 10).Value = salesOrder;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // In this branch the account comes from the order header, and the
                                // account argument is not used.
                                Account = reader.GetString(reader.GetOrdinal("ih_account"));
                                Name = reader.GetString(reader.GetOrdinal("ih_name"));
                                Address1 = reader.GetString(reader.GetOrdinal("ih_addr1"));
                                Address2 = reader.GetString(reader.GetOrdinal("ih_addr2"));
                                Address3 = reader.GetString(reader.GetOrdinal("ih_addr3"));
                                Address4 = reader.GetString(reader.GetOrdinal("ih_addr4"));
                                Postcode = reader.GetString(reader.GetOrdinal("ih_addpc"));
                                Telephone = reader.GetString(reader.GetOrdinal("sn_teleno"));
                                Fax = reader.GetString(reader.GetOrdinal("sn_faxno"));
                            }
                        }
                    }
                }
            }
        }
    }
}
