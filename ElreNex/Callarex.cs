using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Text;

namespace ElreNex
{
    public static class Callarex
    {
        /// <summary>
        /// SOAP Credentials
        /// </summary>
        /// <param name="userName">Windows Username</param>
        /// <param name="password">Windows Password</param>
        public static ClientCredentials GetCredentials(string userName, string password)
        {
            // Both credential kinds are filled in, so the same object serves a binding that
            // authenticates by user name or by Windows identity. The Windows side always uses the
            // current process's network credentials, not the user name and password passed in.
            return new ClientCredentials { UserName = { UserName = userName, Password = password }, Windows = { ClientCredential = CredentialCache.DefaultNetworkCredentials } };
        }

        /// <summary>
        /// Add a Backslash to a Path
        /// </summary>
        /// <param name="path">Path</param>
        public static string AddBS(string path)
        {
            // A null, empty or all-space path returns an empty string, never null.
            string returnString = "";
            if (!string.IsNullOrEmpty(path))
            {
                returnString = path.Trim();
                // A trimmed path of one character gets no backslash, so "C" stays "C". "C:"
                // becomes "C:\" and "C:\Data" becomes "C:\Data\". A path already ending in a
                // backslash is left as it is.
                if (returnString.Length >= 2 && returnString.Substring(returnString.Length - 1, 1) != "\\")
                {
                    returnString += "\\";
                }
            }
            return returnString;
        }

        /// <summary>
        /// Foreign Currency Unit Decimals
        /// </summary>
        /// <param name="sellDps">Foreign Currency Decimals</param>
        /// <param name="useFUnDec">Foreign Price List enabled</param>
        /// <param name="currency">Foreign Currency Code</param>
        /// <param name="fcDecimals">Foreign Currency Decimals</param>
        public static int FUnDec(int sellDps, bool useFUnDec, string currency, int fcDecimals)
        {
            // With no foreign currency the selling decimals apply unchanged.
            if (string.IsNullOrWhiteSpace(currency))
            {
                return sellDps;
            }
            if (useFUnDec)
            {
                // The unit decimals shift by how far the currency's decimals differ from 2. With
                // sellDps 4, fcDecimals 0 gives 4-(2-0)=2 and fcDecimals 3 gives 5. The result
                // never drops below 0.
                return Math.Max(0, (sellDps - (2 - fcDecimals)));
            }
            // Without a foreign price list the currency's own decimals apply and sellDps is
            // ignored.
            return fcDecimals;
        }

        /// <summary>
        /// Simulate Opera's order value and invoice number/ypan code incement functionality
        /// </summary>
        /// <param name="value">Value to be incremented</param>
        public static string CallarexSyIncr(string value)
        {
            // The string splits into a prefix and the run of trailing digits. Only the trailing
            // digits are incremented, and they keep their width. "INV0099" becomes "INV0100" and
            // "0042" becomes "0043".
            if (value == null)
                throw new ArgumentNullException("value");
            value = value.Trim();      // Use the first non-numerical character as the splitter                     
            int newIndex = 0;
            // Scanning from the end finds the last non-digit. When every character is a digit,
            // newIndex stays 0 and the whole value is numeric.
            for (int n = value.Length - 1; n >= 0; n--)
            {
                if (!Char.IsDigit(value, n))
                {
                    newIndex = n + 1;
                    break;
                }
            }
            // length is the width of the digit run, and it can be 0.
            int length = value.Length - newIndex;
            int val;
            // With no digit run, or one too long for Int32, TryParse fails and val stays 0. The
            // check below then resets it to 1.
            if (Int32.TryParse(value.Substring(newIndex), out val))
                val++;
            // Wrapping keeps the width fixed. "A9999" goes to 10000, which does not fit 4 digits,
            // so it becomes "A0001". "ABC" with no digits becomes "ABC1", and an empty string
            // becomes "1".
            if (val <= 0 || val >= Math.Pow(10, length))
                val = 1;
            // PadLeft restores leading zeros lost by the integer parse. Invariant culture keeps
            // the digits ASCII whatever the thread culture.
            value = value.Substring(0, newIndex) + val.ToString(CultureInfo.InvariantCulture).PadLeft(length, '0');
            return value;
        }

        /// <summary>
        /// Determine Country Type based on Country Code
        /// </summary>
        /// <param name="country">Country Code</param>
        /// <param name="tran">Database Transaction</param>
        public static string EcVatCountry(string country, OleDbTransaction tran)
        {
            // Every database helper that takes a transaction runs its command on tran.Connection
            // inside tran, so the transaction must not be null.
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            // Returns one letter: "H" home, "N" non-member, "R" member with VAT registration, "U"
            // member without.
            const string selectSql = "SELECT vt_home,vt_member,vt_vatregd FROM vcntry\r\nWHERE vt_country=?";
            using (var cmdOleDb = new OleDbCommand(selectSql, tran.Connection, tran))
            {
                // The country code parameter is declared two characters wide.
                cmdOleDb.Parameters.Add("@Country", OleDbType.VarChar, 2).Value = country;

                using (OleDbDataReader dr = cmdOleDb.ExecuteReader())
                {
                    // A country not found in vcntry is treated as home ("H").
                    if (dr.HasRows)
                    {
                        // Only the first row decides. The checks run in order: home first, then
                        // non-member, then registration.
                        while (dr.Read())
                        {
                            if (dr.GetBoolean(dr.GetOrdinal("vt_home")))
                            {
                                return "H";
                            }
                            if (!dr.GetBoolean(dr.GetOrdinal("vt_member")))
                            {
                                return "N";
                            }
                            if (dr.GetBoolean(dr.GetOrdinal("vt_vatregd")))
                            {
                                return "R";
                            }
                            return "U";
                        }
                    }
                    else
                    {
                        return "H";
                    }
                }
            }
            // Reached only when rows exist but none could be read.
            return "U";
        }

        /// <summary>
        /// Check Documents's commodity code requirement for a second quantity
        /// </summary>
        /// <param name="commodityCode">Commodity code</param>
        /// <param name="tran">Database Transaction</param>
        /// <returns>Does commodity code specify second quantity</returns>
        public static bool EcVatIsSecondQuantityRequired(string commodityCode, OleDbTransaction tran)
        {
            bool retVal = false;
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            // Deleted commodity rows are excluded. Any non-blank vc_2ndqty counts as requiring a
            // second quantity.
            const string cmdStr = @"SELECT vc_2ndqty FROM vcomm WHERE vc_commod=? AND !DELETED()";
            using (var cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                cmd.Parameters.Add("@CommodityCode", OleDbType.VarChar, 11).Value = commodityCode;
                object val = cmd.ExecuteScalar();
                // An unknown commodity code, or a null field, gives false.
                if (null != val && val != DBNull.Value)
                {
                    string test = val.ToString();
                    retVal = !string.IsNullOrWhiteSpace(test);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Check Document's physical goods nature based on Vat codes
        /// </summary>
        /// <param name="vatCountry">VAT Country</param>
        /// <param name="vatType">VAT Type</param>
        /// <param name="vatCode">VAT Code</param>
        /// <param name="tran">Database Transaction</param>
        /// <returns>Is tax code a physical goods code</returns>
        public static bool EcVatSsdSupp(string vatCountry, string vatType, string vatCode, OleDbTransaction tran)
        {
            bool retVal = false;
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            // The key joins three one-character fields. Country "H", type "S" and code "1" give
            // "HS1".
            const string cmdStr = @"SELECT tx_ssdsupp FROM ztax
WHERE tx_ctrytyp+tx_trantyp+tx_code=?";
            using (var cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 3).Value = vatCountry + vatType + vatCode;
                object val = cmd.ExecuteScalar();
                // A missing ztax row gives false, not an error.
                if (null != val && val != DBNull.Value)
                {
                    retVal = Convert.ToBoolean(val, CultureInfo.InvariantCulture);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Obtain VAT Type for the VAT Country and VAT Code using Table ztax
        /// </summary>
        /// <param name="vatCountry">VAT Country</param>
        /// <param name="vatCode">VAT Code</param>
        /// <param name="vrn">VRN</param>
        /// <param name="tran">Database Transaction</param>
        public static string EcVatType(string vatCountry, string vatCode, string vrn, OleDbTransaction tran)
        {
            // "S" is the default transaction type when the caller supplies none.
            return EcVatType(vatCountry, "S", vatCode, vrn, tran);
        }

        /// <summary>
        /// Obtain VAT Type for the VAT Country and VAT Code using Table ztax
        /// </summary>
        /// <param name="vatCountry">VAT Country</param>
        /// <param name="defaultType">Default Type</param>
        /// <param name="vatCode">VAT Code</param>
        /// <param name="vrn">VRN</param>
        /// <param name="tran">Database Transaction</param>
        public static string EcVatType(string vatCountry, string defaultType, string vatCode, string vrn, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            string vatType;
            // Home and non-member countries, or any country when a VRN is present, use the default
            // type. A member country with no VRN uses type "U".
            if (vatCountry == "H" || vatCountry == "N" || !string.IsNullOrWhiteSpace(vrn))
            {
                vatType = defaultType;
            }
            else
            {
                vatType = "U";
            }

            // If the chosen country, type and code combination has no ztax row, type "N" is
            // returned instead. The caller gets a type that may itself have no row.
            const string cmdStr = @"SELECT COUNT(*) FROM ztax 
WHERE tx_ctrytyp+tx_trantyp+tx_code=?";
            using (var cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 3).Value = vatCountry + vatType + vatCode;
                int cnt = Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                if (cnt == 0)
                {
                    vatType = "N";
                }
            }

            return vatType;
        }

        /// <summary>
        /// Convert Foreign to Home Currency
        /// </summary>
        /// <param name="foreignValue">Value</param>
        /// <param name="exchangeRate">Exchange rate</param>
        /// <param name="multiply">Multiply</param>
        /// <param name="decimals">Decimals</param>
        public static decimal ForeignToHome(decimal foreignValue, decimal exchangeRate, bool multiply, int decimals)
        {
            // multiply selects whether the rate multiplies or divides going from foreign to home.
            // HomeToForeign applies the opposite operation. With rate 1.25 and multiply true, 100
            // foreign becomes 125.00 home. A zero rate with a division throws
            // DivideByZeroException.
            return Math.Round(multiply ? foreignValue * exchangeRate : foreignValue / exchangeRate, decimals);
        }

        /// <summary>
        /// Convert Home to Foreign Currency
        /// </summary>
        /// <param name="homeValue">Value</param>
        /// <param name="exchangeRate">Exchange rate</param>
        /// <param name="multiply">Multiply</param>
        /// <param name="decimals">Decimals</param>
        public static decimal HomeToForeign(decimal homeValue, decimal exchangeRate, bool multiply, int decimals)
        {
            // The inverse of ForeignToHome for the same rate and flag. With rate 1.25 and multiply
            // true, 125 home becomes 100.00 foreign. Rounding is Math.Round's default banker's
            // rounding.
            return Math.Round(multiply ? homeValue / exchangeRate : homeValue * exchangeRate, decimals);
        }

        /// <summary>
        /// Get Currency for Account
        /// </summary>
        public static string GetCurrencyForCustomer(string account, OleDbConnection conn)
        {
            string retVal = string.Empty;
            // If sn_cprfl is blank, the join matches the customer's own sprfls row by account.
            // Otherwise it matches the profile row whose account part is blank (SPACE(8)).
            const string cmdStr = @"SELECT sc_currncy FROM sname
LEFT JOIN sprfls ON sn_cprfl+IIF(EMPTY(sn_cprfl),sn_account,SPACE(8))=sc_code+sc_account
WHERE sn_account=?";
            using (var cmd = new OleDbCommand(cmdStr, conn))
            {
                cmd.Parameters.Add("@Account", OleDbType.VarChar, 8).Value = account;

                object val = cmd.ExecuteScalar();
                // An unknown account, or one with no matching profile, returns an empty string.
                if (null != val && val != DBNull.Value)
                {
                    retVal = val.ToString();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Find Home Currency Decimals
        /// </summary>
        /// <param name="conn">Database Connection</param>
        /// <returns>Number of Decimal Places</returns>
        public static int GetHomeDecimals(OleDbConnection conn)
        {
            // 2 decimals is assumed when no undeleted home-currency row exists in zxchg.
            var retVal = 2;
            const string cmdStr = @"SELECT xc_dec FROM zxchg WHERE xc_home AND !DELETED()";
            using (var cmd = new OleDbCommand(cmdStr, conn))
            {
                object val = cmd.ExecuteScalar();
                if (null != val && val != DBNull.Value)
                {
                    retVal = Convert.ToInt32(val, CultureInfo.InvariantCulture);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Read Opera legacy .ini value
        /// </summary>
        /// <param name="iniFile">Path to Opera legacy .ini file</param>
        /// <param name="section">Section within Opera legacy .ini file</param>
        /// <param name="key">Key within Opera legacy .ini file</param>
        /// <returns>String value of key within specified section, otherwise empty string</returns>
        public static string ReadIniValue(string iniFile, string section, string key)
        {
            string retVal = "";
            var temp = new StringBuilder(255);
            // The buffer holds up to 255 characters, so longer values come back cut short. A
            // missing section or key returns the default, "", and the result is then empty.
            if (SafeNativeMethods.GetPrivateProfileString(section, key, "", temp, 255, iniFile) > 0)
            {
                retVal = temp.ToString();
            }
            return retVal;
        }

        ///<summary>Generate a unique string based on Random String Generation</summary>
        public static string UniqueId()
        {
            // GetRandomFileName gives an 8.3 name. With the dot removed it is 11 characters, and 9
            // are kept, so the id is "_" plus 9 upper-case characters, 10 in all.
            return '_' + Path.GetRandomFileName().Replace(".", "").Substring(0, 9).ToUpperInvariant();
        }

        /// <summary>
        /// Test using VAT Country type and Trans Type
        /// </summary>
        /// <param name="vatCountry">VAT Country</param>
        /// <param name="vatType">VAT Type</param>
        /// <param name="vatCode">VAT Code</param>
        /// <param name="conn">Database Connection</param>
        /// <returns>Returns blank or error message</returns>
        public static string IsVatCodeValid(string vatCountry, string vatType, string vatCode, OleDbConnection conn)
        {
            // Passing a null transaction runs the check outside any transaction on the given
            // connection.
            return IsVatCodeValid(vatCountry, vatType, vatCode, conn, null);
        }

        /// <summary>
        /// Test using VAT Country type and Trans Type
        /// </summary>
        /// <param name="vatCountry">VAT Country</param>
        /// <param name="vatType">VAT Type</param>
        /// <param name="vatCode">VAT Code</param>
        /// <param name="tran">Database Transaction</param>
        /// <returns>Returns blank or error message</returns>
        public static string IsVatCodeValid(string vatCountry, string vatType, string vatCode, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            return IsVatCodeValid(vatCountry, vatType, vatCode, tran.Connection, tran);
        }

        static string IsVatCodeValid(string vatCountry, string vatType, string vatCode, OleDbConnection conn, OleDbTransaction tran)
        {
            if (conn == null)
            {
                throw new ArgumentNullException("conn");
            }

            // Returns an empty string when valid, otherwise a message. A blank code is reported
            // before any query runs.
            if (string.IsNullOrWhiteSpace(vatCode))
            {
                return "VAT Code is blank";
            }

            const string cmdStr = @"SELECT COUNT(*) FROM ztax
WHERE tx_ctrytyp+tx_trantyp+tx_code=?";
            using (var cmd = new OleDbCommand(cmdStr, conn, tran))
            {
                // The key is a one-character country, type and code, as in the other ztax lookups.
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 3).Value = vatCountry + vatType + vatCode;
                var cnt = Convert.ToInt32(cmd.ExecuteScalar());
                if (cnt == 0)
                {
                    // The same code is accepted if it exists under type "N" for the country. The
                    // same command is reused and only the parameter value changes.
                    cmd.Parameters["@Key"].Value = vatCountry + "N" + vatCode;
                    cnt = Convert.ToInt32(cmd.ExecuteScalar());
                    if (cnt == 0)
                    {
                        return "VAT Code " + vatCode + " not found";
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Read VAT Code from Transaction if available otherwise defaulted from Account Master and otherwise from Sales Code
        /// </summary>
        /// <param name="vatCode">VAT code from the Transaction</param>
        /// <param name="customerVatCode">VAT code from the Customer</param>
        /// <param name="salesCode">Sales Code</param>
        /// <param name="tran">Database Transaction</param>
        /// <returns>Default or supplied VAT code</returns>
        public static string ReadVatCode(string vatCode, string customerVatCode, string salesCode, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            // Precedence is the transaction's code, then the customer's code, then the sales
            // code's default.
            if (!string.IsNullOrWhiteSpace(vatCode))
            {
                return vatCode;
            }

            if (!string.IsNullOrWhiteSpace(customerVatCode))
            {
                return customerVatCode;
            }

            const string cmdStr = @"SELECT ss_vatcode FROM ssale WHERE ss_acode=?";
            using (var cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                cmd.Parameters.Add("@SalesCode", OleDbType.VarChar, 8).Value = salesCode;

                // An unknown sales code makes ExecuteScalar return null, which gives an empty string.
                return cmd.ExecuteScalar()?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Check if multiple strings are empty
        /// </summary>
        /// <param name="values">List of values to check</param>
        /// <returns>First non empty string</returns>
        public static string FirstNonEmptyString(params string[] values)
        {
            // Blank and whitespace entries are skipped. If every entry is blank, or none is
            // passed, the result is an empty string. A null array throws.
            return values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;
        }

        /// <summary>
        /// Check if two numbers are of the same sign (both negative or both positive)
        /// </summary>
        /// <param name="num1">First number to check</param>
        /// <param name="num2">Second number to check</param>
        /// <returns>True if both of same sign otherwise false</returns>
        public static bool SameSign(decimal num1, decimal num2)
        {
            bool retVal = true;
            // Zero counts as the same sign as anything, so (0, -5) returns true.
            if ((num1 > Decimal.Zero && num2 < Decimal.Zero) || (num1 < Decimal.Zero && num2 > Decimal.Zero))
                retVal = false;
            return retVal;
        }

        /// <summary>
        /// VAT Rate applicable at the Document Date
        /// </summary>
        /// <param name="vatCountry">VAT Country</param>
        /// <param name="vatType">VAT Type</param>
        /// <param name="vatCode">VAT Code</param>
        /// <param name="docDate">Document Date</param>
        /// <param name="tran">Database Transaction</param>
        public static decimal GetVatRate(string vatCountry, string vatType, string vatCode, DateTime docDate, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            const string cmdStr = @"SELECT tx_rate1dy,tx_rate1,tx_rate2dy,tx_rate2 FROM ztax
WHERE tx_ctrytyp+tx_trantyp+tx_code=?";
            using (var cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 3).Value = vatCountry + vatType + vatCode;

                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // A blank date field reads as _blankDate, the OLE Automation zero
                            // date.
                            DateTime rate1Date = dr.GetDateTime(dr.GetOrdinal("tx_rate1dy"));
                            decimal rate1 = dr.GetDecimal(dr.GetOrdinal("tx_rate1"));
                            DateTime rate2Date = dr.GetDateTime(dr.GetOrdinal("tx_rate2dy"));
                            decimal rate2 = dr.GetDecimal(dr.GetOrdinal("tx_rate2"));
                            // A code with neither rate date set has rate 0.
                            if (rate1Date == _blankDate && rate2Date == _blankDate)
                            {
                                return Decimal.Zero;
                            }
                            // The second rate is checked first, so when both dates have passed the
                            // later-dated rate wins. This relies on tx_rate2dy being the later
                            // date.
                            if (rate2Date > _blankDate && docDate >= rate2Date)
                            {
                                return rate2;
                            }
                            if (rate1Date > _blankDate && docDate >= rate1Date)
                            {
                                return rate1;
                            }
                        }
                    }
                }
            }

            // -1 means no ztax row, or a document dated before every set rate date. Callers must
            // check for it before using the value as a rate.
            return Decimal.MinusOne;
        }

        /// <summary>
        /// Is Currency valid
        /// </summary>
        public static bool IsCurrencyValid(string currency, OleDbConnection conn)
        {
            return IsCurrencyValid(currency, conn, null);
        }

        /// <summary>
        /// Is Currency valid
        /// </summary>
        public static bool IsCurrencyValid(string currency, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            return IsCurrencyValid(currency, tran.Connection, tran);
        }

        static bool IsCurrencyValid(string currency, OleDbConnection conn, OleDbTransaction tran)
        {
            bool retVal = true;
            // A blank currency counts as valid, meaning home currency. Only a non-blank code is
            // looked up, and deleted rows are ignored.
            if (!string.IsNullOrWhiteSpace(currency))
            {
                const string cmdStr = "SELECT COUNT(*) FROM zxchg WHERE xc_curr=? AND !DELETED()";
                using (var cmd = new OleDbCommand(cmdStr, conn, tran))
                {
                    cmd.Parameters.Add("@Currency", OleDbType.VarChar, 3).Value = currency;
                    retVal = Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determine Next Order Number
        /// </summary>
        /// <param name="tran">Database Transaction</param>
        /// <returns>Proposed Document Number</returns>
        public static string NextDocNo(OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            var retVal = string.Empty;
            // This no-op update writes the parameter row inside the transaction before it is read.
            // If iparm has no row, nothing is read and an empty string is returned.
            const string cmdStr = "UPDATE iparm SET ip_docno=ip_docno";
            using (OleDbCommand cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                if (cmd.ExecuteNonQuery() > 0)
                {
                    cmd.CommandText = "SELECT ip_docno FROM iparm";
                    // The current value is the number handed out. The stored value is moved on to
                    // the next one by CallarexSyIncr, so "000123" is returned and "000124" is
                    // stored.
                    retVal = cmd.ExecuteScalar().ToString();
                    cmd.CommandText = "UPDATE iparm SET ip_docno=?";
                    cmd.Parameters.Add(new OleDbParameter("?docNo", CallarexSyIncr(retVal)));
                    // If the write-back updates nothing, empty is returned, so callers treat an
                    // empty result as no number issued.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        retVal = string.Empty;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Determine Next Invoice Number
        /// </summary>
        /// <param name="tran">Database Transaction</param>
        /// <returns>Proposed Document Number</returns>
        public static string NextInvNo(OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            var retVal = string.Empty;
            // The same read, increment and write-back sequence as NextDocNo, applied to ip_invno.
            const string cmdStr = "UPDATE iparm SET ip_invno=ip_invno";
            using (OleDbCommand cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                if (cmd.ExecuteNonQuery() > 0)
                {
                    cmd.CommandText = "SELECT ip_invno FROM iparm";
                    retVal = cmd.ExecuteScalar().ToString();
                    cmd.CommandText = "UPDATE iparm SET ip_invno=?";
                    cmd.Parameters.Add(new OleDbParameter("?invNo", CallarexSyIncr(retVal)));
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        retVal = string.Empty;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Does Document Exist
        /// </summary>
        /// <param name="doc">Document Number</param>
        /// <param name="conn">Database Connection</param>
        public static bool DocExists(string doc, OleDbConnection conn)
        {
            // Only this overload rejects a null document. The transaction overload passes null on
            // to the query.
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }
            return DocExists(doc, conn, null);
        }

        /// <summary>
        /// Does Document Exist
        /// </summary>
        /// <param name="doc">Document Number</param>
        /// <param name="tran">Database Transaction</param>
        public static bool DocExists(string doc, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            return DocExists(doc, tran.Connection, tran);
        }

        static bool DocExists(string doc, OleDbConnection conn, OleDbTransaction tran)
        {
            const string cmdStr = @"SELECT COUNT(*) FROM ihead WHERE ih_doc=?";
            using (OleDbCommand cmd = new OleDbCommand(cmdStr, conn, tran))
            {
                // The document parameter is declared ten characters wide, matching ih_doc as used
                // in itran queries.
                cmd.Parameters.Add("@Document", OleDbType.VarChar, 10).Value = doc;
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Validate Quantity
        /// </summary>
        /// <param name="quantity">The Quantity</param>
        /// <param name="description">Line Description</param>
        /// <param name="checks">Line Rules</param>
        public static string IsQuantityValid(decimal quantity, string description, QuantityChecks checks)
        {
            // Checks are flags and combine. The negative test runs before the zero test, so with
            // both set a negative quantity reports "negative".
            if ((checks & QuantityChecks.NotNegative) != 0)
            {
                if (quantity < Decimal.Zero)
                {
                    return description + " may not be negative.";
                }
            }
            if ((checks & QuantityChecks.NotZero) != 0)
            {
                if (quantity == Decimal.Zero)
                {
                    return description + " may not be zero.";
                }
            }
            // The limit is asymmetric: -99,999,999 to 999,999,999 inclusive, checked whatever
            // flags are set.
            if (quantity < -99999999m || quantity > 999999999m)
            {
                return description + " exceeds system limit.";
            }
            return String.Empty;
        }

        /// <summary>
        /// Form 10 char Job + 3 char Phase Keys
        /// </summary>
        /// <param name="job">Job</param>
        /// <param name="phase">Phase</param>
        public static string GetJobPhase(string job, string phase)
        {
            // Each part is padded to a fixed width to match the concatenated key
            // jh_cstdoc+jh_phase. "J1" and "01" give "J1" plus 8 spaces, then "01" plus 1 space,
            // 13 characters. Longer parts are not cut, so the key grows beyond 13.
            return String.Format("{0,-10}{1,-3}", job, phase);
        }

        /// <summary>
        /// Combine Job + Phase References
        /// </summary>
        /// <param name="job">Job</param>
        /// <param name="phase">Phase</param>
        public static string GetJobRef(string job, string phase)
        {
            if (job == null)
                throw new ArgumentNullException("job");
            // The display form is "JOB/PHASE", or just "JOB" when the phase is blank. "J1 " and "
            // 01" give "J1/01".
            return job.Trim() + (String.IsNullOrWhiteSpace(phase) ? "" : "/" + phase.Trim());
        }

        /// <summary>
        /// Test Job
        /// </summary>
        /// <param name="job">Job</param>
        /// <param name="phase">Phase</param>
        /// <param name="tran">Database Transaction</param>
        /// <param name="checks">Which Checks To Perform</param>
        public static string IsJobValid(string job, string phase, OleDbTransaction tran, JobChecks checks)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            return IsJobValid(job, phase, tran.Connection, tran, checks);
        }

        /// <summary>
        /// Test Job
        /// </summary>
        /// <param name="job">Job</param>
        /// <param name="phase">Phase</param>
        /// <param name="conn">Database Connection</param>
        /// <param name="checks">Which Checks To Perform</param>
        public static string IsJobValid(string job, string phase, OleDbConnection conn, JobChecks checks)
        {
            return IsJobValid(job, phase, conn, null, checks);
        }

        /// <summary>
        /// Returns an empty string when valid, otherwise a message. The existence check always
        /// runs. Completion is checked only when NotCompleted is requested.
        /// </summary>
        static string IsJobValid(string job, string phase, OleDbConnection conn, OleDbTransaction tran, JobChecks checks)
        {
            if (String.IsNullOrWhiteSpace(job))
            {
                return "Job Code is blank.";
            }

            const string cmdStr = @"SELECT jh_cmdate FROM jchead
WHERE jh_cstdoc+jh_phase=?";

            using (OleDbCommand cmd = new OleDbCommand(cmdStr, conn, tran))
            {
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 13).Value = GetJobPhase(job, phase);

                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            if ((checks & JobChecks.NotCompleted) != 0)
                            {
                                DateTime completed = dr.GetDateTime(dr.GetOrdinal("jh_cmdate"));
                                // A completion date other than the blank date means the job or
                                // phase is completed.
                                if (completed != _blankDate)
                                    return "Job/Phase " + GetJobRef(job, phase) + " is completed.";
                            }
                        }
                    }
                    else
                        return "Job/Phase " + GetJobRef(job, phase) + " not found.";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Job Title
        /// </summary>
        /// <param name="job">Job</param>
        /// <param name="phase">Phase</param>
        /// <param name="tran">Database Transaction</param>
        public static string JobDescription(string job, string phase, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            string desc = string.Empty;

            const string cmdStr = @"SELECT jh_desc FROM jchead
WHERE jh_cstdoc+jh_phase=?";

            using (OleDbCommand cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                cmd.Parameters.Add("@Key", OleDbType.VarChar, 13).Value = GetJobPhase(job, phase);

                // An unknown job and phase gives an empty description.
                var val = cmd.ExecuteScalar();
                if (null != val && val != DBNull.Value)
                {
                    desc = val.ToString();
                }
            }

            return desc;
        }

        /// <summary>
        /// Check Costing Journal Cost Code
        /// </summary>
        /// <param name="costCode">Cost Code</param>
        /// <param name="conn">Database Connection</param>
        /// <param name="checks">Which Checks To Perform</param>
        public static string IsCostingCostCodeValid(string costCode, OleDbConnection conn, CostingCostCodeChecks checks)
        {
            // The check does not use a transaction. It runs only on the given connection.
            if (string.IsNullOrWhiteSpace(costCode))
            {
                return "Cost Code is blank.";
            }

            const string cmdStr = @"SELECT ja_csttype,ja_stref FROM jccode
WHERE ja_ccode=?";
            using (var cmd = new OleDbCommand(cmdStr, conn))
            {
                cmd.Parameters.Add("@Ccode", OleDbType.VarChar, 16).Value = costCode;

                using (var dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // ja_csttype is read as a decimal and truncated to an int.
                            var costType = (int)dr.GetDecimal(dr.GetOrdinal("ja_csttype"));
                            if ((checks & CostingCostCodeChecks.IsCostType) != 0)
                            {
                                // Cost codes accept types 1 to 7 and 21.
                                if (!(costType >= 1 && costType <= 7 || costType == 21))
                                {
                                    return "Cost Code " + costCode + " is not valid for Costs.";
                                }
                            }

                            if ((checks & CostingCostCodeChecks.IsRevenueType) != 0)
                            {
                                // Revenue codes accept type 3 and types 11 to 13. Type 3 passes
                                // both the cost and the revenue check.
                                if (costType != 3 & (costType < 11 || costType > 13))
                                {
                                    return "Cost Code " + costCode + " is not valid for Revenue.";
                                }
                            }

                            // The flags combine, and the first failing check's message is
                            // returned.
                            if ((checks & CostingCostCodeChecks.StockReferenceBlank) != 0)
                            {
                                if (!string.IsNullOrWhiteSpace(dr.GetString(dr.GetOrdinal("ja_stref"))))
                                {
                                    return "Cost Code " + costCode + " does not have a blank Stock Reference.";
                                }
                            }
                        }
                    }
                    else
                    {
                        return "Cost Code " + costCode + " not found.";
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Check Nominal Project
        /// </summary>
        /// <param name="nominalProject">Nominal project code</param>
        /// <param name="conn">Database Connection</param>
        public static string IsNominalProjectValid(string nominalProject, OleDbConnection conn)
        {
            return IsNominalProjectValid(nominalProject, conn, null);
        }

        /// <summary>
        /// Check Nominal Project
        /// </summary>
        /// <param name="nominalProject">Nominal project code</param>
        /// <param name="tran">Database Transaction</param>
        public static string IsNominalProjectValid(string nominalProject, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            return IsNominalProjectValid(nominalProject, tran.Connection, tran);
        }

        static string IsNominalProjectValid(string nominalProject, OleDbConnection conn, OleDbTransaction tran)
        {
            // A blank project is an error here. GetLineProject, by contrast, returns a blank
            // project when projects are off.
            if (string.IsNullOrWhiteSpace(nominalProject))
            {
                return "Nominal Project is blank.";
            }

            const string cmdStr = @"SELECT COUNT(*) FROM nproj
WHERE nr_project=?";
            using (var cmd = new OleDbCommand(cmdStr, conn, tran))
            {
                cmd.Parameters.Add("@NlProject", OleDbType.VarChar, 8).Value = nominalProject;
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    return "Nominal Project " + nominalProject + " not found.";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Determine Project for Commitments
        /// </summary>
        /// <param name="nominal">Nominal code</param>
        /// <param name="project">Nominal project code</param>
        /// <param name="useProject">Use Nominal Projects In Commitments</param>
        /// <param name="conn">Database Connection</param>
        public static string GetLineProject(string nominal, string project, bool useProject, OleDbConnection conn)
        {
            return GetLineProject(nominal, project, useProject, conn, null);
        }

        /// <summary>
        /// Determine Project for Commitments
        /// </summary>
        /// <param name="nominal">Nominal code</param>
        /// <param name="project">Nominal project</param>
        /// <param name="useProject">Use Nominal Projects In Commitments</param>
        /// <param name="tran">Database Transaction</param>
        public static string GetLineProject(string nominal, string project, bool useProject, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            return GetLineProject(nominal, project, useProject, tran.Connection, tran);
        }

        static string GetLineProject(string nominal, string project, bool useProject, OleDbConnection conn,
                                            OleDbTransaction tran)
        {
            // Returns blank when projects are not used in commitments, or when no nominal is
            // given.
            if (!useProject || string.IsNullOrWhiteSpace(nominal))
            {
                return string.Empty;
            }

            const string cmdStr = @"SELECT na_allwprj,na_project FROM nacnt WHERE na_acnt+na_cntr=?";
            using (OleDbCommand cmd = new OleDbCommand(cmdStr, conn, tran))
            {
                // The nominal key is account plus cost centre, compared with na_acnt+na_cntr and
                // declared 12 characters wide.
                cmd.Parameters.Add("@Nominal", OleDbType.VarChar, 12).Value = nominal;

                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // Only accounts with na_allwprj above 1 take a project. A supplied
                            // project overrides the account's default na_project, and a blank one
                            // falls back to it.
                            if (dr.GetDecimal(dr.GetOrdinal("na_allwprj")) > Decimal.One)
                            {
                                return string.IsNullOrWhiteSpace(project)
                                        ? dr.GetString(dr.GetOrdinal("na_project"))
                                        : project;
                            }
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Check Nominal Department
        /// </summary>
        /// <param name="nominalJob">Nominal Department code</param>
        /// <param name="conn">Database Connection</param>
        public static string IsNominalJobValid(string nominalJob, OleDbConnection conn)
        {
            return IsNominalJobValid(nominalJob, conn, null);
        }

        /// <summary>
        /// Check Nominal Department
        /// </summary>
        /// <param name="nominalJob">Nominal Department code</param>
        /// <param name="tran">Database Transaction</param>
        public static string IsNominalJobValid(string nominalJob, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            return IsNominalJobValid(nominalJob, tran.Connection, tran);
        }

        static string IsNominalJobValid(string nominalJob, OleDbConnection conn, OleDbTransaction tran)
        {
            // A blank department is an error here. GetLineDepartment, by contrast, returns blank
            // when departments are off.
            if (string.IsNullOrWhiteSpace(nominalJob))
            {
                return "Nominal Department is blank.";
            }

            const string cmdStr = @"SELECT COUNT(*) FROM njob
WHERE no_job=?";
            using (var cmd = new OleDbCommand(cmdStr, conn, tran))
            {
                cmd.Parameters.Add("@NlJob", OleDbType.VarChar, 8).Value = nominalJob;
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    return "Nominal Department " + nominalJob + " not found.";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Determine Department for Commitments
        /// </summary>
        /// <param name="nominal">Nominal code</param>
        /// <param name="department">Nominal department code</param>
        /// <param name="useDepartment">Use Nominal Departments In Commitments</param>
        /// <param name="conn">Database Connection</param>
        public static string GetLineDepartment(string nominal, string department, bool useDepartment, OleDbConnection conn)
        {
            return GetLineDepartment(nominal, department, useDepartment, conn, null);
        }

        /// <summary>
        /// Determine Department for Commitments
        /// </summary>
        /// <param name="nominal">Nominal code</param>
        /// <param name="department">Nominal Department Code</param>
        /// <param name="useDepartment">Use Nominal Departments In Commitments</param>
        /// <param name="tran">Database Transaction</param>
        public static string GetLineDepartment(string nominal, string department, bool useDepartment, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }
            return GetLineDepartment(nominal, department, useDepartment, tran.Connection, tran);
        }

        static string GetLineDepartment(string nominal, string department, bool useDepartment, OleDbConnection conn,
                                            OleDbTransaction tran)
        {
            // This mirrors GetLineProject, using the department columns na_allwjob and na_job.
            if (!useDepartment || string.IsNullOrWhiteSpace(nominal))
            {
                return string.Empty;
            }
            const string cmdStr = "SELECT na_allwjob,na_job FROM nacnt WHERE na_acnt+na_cntr=?";
            using (OleDbCommand cmd = new OleDbCommand(cmdStr, conn, tran))
            {
                cmd.Parameters.Add("@Nominal", OleDbType.VarChar, 12).Value = nominal;
                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // Only accounts with na_allwjob above 1 take a department. A supplied
                            // department overrides the account default.
                            if (dr.GetDecimal(dr.GetOrdinal("na_allwjob")) > Decimal.One)
                            {
                                return string.IsNullOrWhiteSpace(department)
                                        ? dr.GetString(dr.GetOrdinal("na_job"))
                                        : department;
                            }
                        }
                    }
                    else
                        return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Check Supply Code
        /// </summary>
        /// <param name="supplyCode">Supply Code</param>
        /// <param name="conn">Database Connection</param>
        public static string IsSupplyCodeValid(string supplyCode, OleDbConnection conn)
        {
            return IsSupplyCodeValid(supplyCode, conn, null);
        }

        /// <summary>
        /// Check Supply Code
        /// </summary>
        /// <param name="supplyCode">Supply Code</param>
        /// <param name="tran">Database Transaction</param>
        public static string IsSupplyCodeValid(string supplyCode, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            return IsSupplyCodeValid(supplyCode, tran.Connection, tran);
        }

        static string IsSupplyCodeValid(string supplyCode, OleDbConnection conn, OleDbTransaction tran)
        {
            string pCode = string.Empty;

            if (string.IsNullOrWhiteSpace(supplyCode))
            {
                return "Supply Code is blank.";
            }

            const string cmdStr = @"SELECT COUNT(*) FROM ppurch
WHERE pp_acode=?";
            using (OleDbCommand cmd = new OleDbCommand(cmdStr, conn, tran))
            {
                cmd.Parameters.Add("@SupplyCode", OleDbType.VarChar, 8).Value = supplyCode;
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    return "Supply Code " + supplyCode + " not found.";
                }
            }

            // pCode is never assigned after its declaration, so a valid code returns an empty
            // string, consistent with the other validators.
            return pCode;
        }

        /// <summary>
        /// Next Record Number For Document
        /// </summary>
        /// <param name="documentNumber">Document Number</param>
        /// <param name="conn">Database Connection</param>
        public static int NextRecNo(string documentNumber, OleDbConnection conn)
        {
            // A document with no lines gives 1. Otherwise the result is the highest it_recno plus
            // 1. The query runs without a transaction.
            int recNo = 0;
            const string selectStr = @"SELECT MAX(it_recno) FROM itran WHERE it_doc=?";
            using (var cmd = new OleDbCommand(selectStr, conn))
            {
                cmd.Parameters.Add("@DocNo", OleDbType.VarChar, 10).Value = documentNumber;
                object val = cmd.ExecuteScalar();
                if (null != val && val != DBNull.Value)
                {
                    recNo = Convert.ToInt32(val, CultureInfo.InvariantCulture);
                }
            }

            return ++recNo;
        }

        /// <summary>
        /// Round to Specified Decimals
        /// </summary>
        /// <param name="value">Value to be rounded</param>
        /// <param name="decimals">Decimal Places To Round To</param>
        public static decimal RoundToDecimals(decimal value, int decimals)
        {
            // 123.456 with decimals 2 gives 123.46, and 0 decimals gives 123.
            return Math.Round(value, decimals);
        }

        /// <summary>
        /// Set Null Off Within Comanion
        /// </summary>
        /// <param name="conn">Database Connection</param>
        public static void SetNullOff(OleDbConnection conn)
        {
            // This changes a session setting of the connection, so it affects every later command
            // on the same connection.
            using (var cmdOleDB = new OleDbCommand("Set Null Off", conn))
            {
                cmdOleDB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Set Deleted On Within Comanion
        /// </summary>
        /// <param name="conn">Database Connection</param>
        public static void SetDeletedOn(OleDbConnection conn)
        {
            // With deleted rows hidden, queries on this connection skip deleted records without
            // needing a !DELETED() filter.
            using (var cmdOleDB = new OleDbCommand("Set Deleted On", conn))
            {
                cmdOleDB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Set Deleted Off Within Comanion
        /// </summary>
        /// <param name="conn">Database Connection</param>
        public static void SetDeletedOff(OleDbConnection conn)
        {
            // Deleted rows become visible again to later queries on this connection. Queries that
            // filter with !DELETED() are unaffected.
            using (var cmdOleDB = new OleDbCommand("Set Deleted Off", conn))
            {
                cmdOleDB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Update Company balances
        /// </summary>
        /// <param name="stockValue">Stock Balance</param>
        /// <param name="orderValue">Sales Order Balance</param>
        /// <param name="debtors">Debtor Balance</param>
        /// <param name="bank">Bank Balance</param>
        /// <param name="opera">Opera connection object</param>
        /// <param name="companyCode">Company Identification</param>
        /// <returns></returns>
        [Obsolete("Use new version of method with optional parameters")]
        public static bool UpdateCompanyBalances(decimal stockValue, decimal orderValue, decimal debtors, decimal bank, OperaConnection opera, string companyCode)
        {
            // The older argument order is mapped onto the new one, with creditors fixed at 0.
            return UpdateCompanyBalances(opera, companyCode, debtors, 0, stockValue, orderValue, bank);
        }

        /// <summary>
        /// Update Company balances
        /// </summary>
        /// <param name="stockValue">Stock Balance</param>
        /// <param name="orderValue">Sales Order Balance</param>
        /// <param name="debtors">Debtor Balance</param>
        /// <param name="bank">Bank Balance</param>
        /// <param name="conn">Opera connection object</param>
        /// <param name="companyCode">Company Identification</param>
        /// <returns></returns>
        [Obsolete("Use new version of method with optional parameters")]
        public static bool UpdateCompanyBalances(decimal stockValue, decimal orderValue, decimal debtors, decimal bank, OleDbConnection conn, string companyCode)
        {
            return UpdateCompanyBalances(conn, companyCode, debtors, 0, stockValue, orderValue, bank);
        }

        /// <summary>
        /// Update Company balances
        /// </summary>
        /// <param name="opera">Opera connection object</param>
        /// <param name="companyId">Company Identification</param>
        /// <param name="debtors">Debtor Balance</param>
        /// <param name="creditors">Creditors Balance</param>
        /// <param name="stockValue">Stock Balance</param>
        /// <param name="salesOrders">Sales Order Balance</param>
        /// <param name="bankBalance">Bank Balance</param>
        /// <returns></returns>
        public static bool UpdateCompanyBalances(OperaConnection opera, string companyId, decimal debtors = 0, decimal creditors = 0, decimal stockValue = 0, decimal salesOrders = 0, decimal bankBalance = 0)
        {
            if (opera == null)
                throw new ArgumentNullException("opera");

            // The system connection is opened here and disposed when the update returns.
            using (OleDbConnection systemDataset = opera.GetOperaSystemConnection())
            {
                systemDataset.Open();
                return UpdateCompanyBalances(systemDataset, companyId, debtors, creditors, stockValue, salesOrders, bankBalance);
            }
        }

        /// <summary>
        /// Update Company balances
        /// </summary>
        /// <param name="conn">Opera connection object</param>
        /// <param name="companyId">Company Identification</param>
        /// <param name="debtors">Debtor Balance</param>
        /// <param name="creditors">Creditors Balance</param>
        /// <param name="stockValue">Stock Balance</param>
        /// <param name="salesOrders">Sales Order Balance</param>
        /// <param name="bankBalance">Bank Balance</param>
        /// <returns></returns>
        public static bool UpdateCompanyBalances(OleDbConnection conn, string companyId, decimal debtors = 0, decimal creditors = 0, decimal stockValue = 0, decimal salesOrders = 0, decimal bankBalance = 0)
        {
            // The values are added to the stored balances, so callers pass movements, not totals.
            // A zero argument leaves that balance unchanged.
            const string updateStr =
                "UPDATE seqco SET co_debtors = co_debtors + ?, co_crdtors = co_crdtors + ?,\r\n" +
                "co_stockv = co_stockv + ?, co_ordrbal = co_ordrbal + ?, co_bankbal = co_bankbal + ? WHERE co_code = ?";
            using (var cmd = new OleDbCommand(updateStr, conn))
            {
                // OLE DB "?" placeholders bind by position, so these Add calls must stay in the
                // same order as the "?" marks in the SQL.
                cmd.Parameters.Add("@Debtors", OleDbType.Decimal).Value = debtors;
                cmd.Parameters.Add("@Creditors", OleDbType.Decimal).Value = creditors;
                cmd.Parameters.Add("@StockValue", OleDbType.Decimal).Value = stockValue;
                cmd.Parameters.Add("@SalesOrders", OleDbType.Decimal).Value = salesOrders;
                cmd.Parameters.Add("@BankBalance", OleDbType.Decimal).Value = bankBalance;
                cmd.Parameters.Add("@CompanyId", OleDbType.VarChar, 1).Value = companyId;
                // false means no seqco row matched the company code.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Expand statement type
        /// </summary>
        /// <param name="type">Account Statement Transaction Type Code</param>
        public static string ExpandType(string type)
        {
            // An unknown code gives "UNDEF". A null type makes ContainsKey throw
            // ArgumentNullException.
            string retVal = "UNDEF";
            var vals = new Dictionary<string, string>
            {
                {"I", "Invoice"},
                {"C", "Cr.Note"},
                {"A", "Adjust"},
                {"R", "Receipt"},
                {"D", "Discnt"},
                {"P", "Payment"},
                {"F", "Refund"},
                {"B", "B/Fwd"}
            };
            if (vals.ContainsKey(type))
            {
                retVal = vals[type];
            }
            return retVal;
        }

        /// <summary>
        /// Check accessibility of folder
        /// </summary>
        /// <param name="folder">Folder</param>
        /// <param name="description">Description of folder</param>
        public static string CheckFolder(string folder, string description)
        {
            // Returns an empty string when the folder exists, otherwise a message that starts with
            // the description.
            if (string.IsNullOrWhiteSpace(folder))
            {
                return description + " Folder is blank";
            }

            if (!Directory.Exists(folder))
            {
                return description + " Folder " + folder + " does not exist";
            }

            return string.Empty;
        }

        /// <summary>
        /// Check accessibility of Opera System folder
        /// </summary>
        /// <param name="folder">Folder</param>
        public static string CheckSystemFolder(string folder)
        {
            string retVal = string.Empty;
            // A blank folder returns an empty string, unlike CheckFolder, which reports it.
            if (!string.IsNullOrWhiteSpace(folder))
            {
                retVal = CheckFolder(folder, "Opera System");
                if (string.IsNullOrWhiteSpace(retVal))
                {
                    // The folder must exist and also contain System.DBC.
                    if (!File.Exists(Path.Combine(folder, "System.DBC")))
                    {
                        return "Opera System Folder " + folder + " does not contain System.DBC";
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Check accessibility of Opera Data folder
        /// </summary>
        /// <param name="folder">Folder</param>
        /// <param name="companyId">Opera Company Id</param>
        public static string CheckDataFolder(string folder, string companyId)
        {
            string retVal = string.Empty;
            if (!string.IsNullOrWhiteSpace(folder))
            {
                retVal = CheckFolder(folder, "Opera Data");
                if (string.IsNullOrWhiteSpace(retVal))
                {
                    // The company's container file is named Comp_ plus the company id plus ".DBC".
                    // Id "Z" gives Comp_Z.DBC.
                    if (!File.Exists(Path.Combine(folder, "Comp_" + companyId + ".DBC")))
                    {
                        return "Opera Data Folder " + folder + " does not contain Comp_" + companyId + ".DBC";
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Date that Payment is Due
        /// </summary>
        /// <param name="invoiceDate">Invoice Date</param>
        /// <param name="termType">Payment term type (1-9)</param>
        /// <param name="termDays">Number of days for payment</param>
        public static DateTime GetDueDate(DateTime invoiceDate, int termType, int termDays)
        {
            DateTime retVal = _blankDate;
            // termType outside 1 to 9 throws before anything else.
            if (termType < 1 || termType > 9)
                throw new ArgumentOutOfRangeException("termType");
            // Type 1 adds termDays to the invoice date. 1 March with 30 days gives 31 March.
            if (termType == 1)
                return invoiceDate.AddDays(termDays);
            else if (termDays != 0)
            {
                // Types 2 to 9 move the date forward termType-1 months, then set the day of the
                // month to termDays. An invoice dated 15 January with type 2 and 31 days gives the
                // last day of February, because the day is capped at the month's length.
                retVal = invoiceDate.AddMonths(termType - 1);
                if (retVal != _blankDate)
                {
                    int year = retVal.Year;
                    int month = retVal.Month;
                    int day = Math.Min(termDays, DateTime.DaysInMonth(year, month));
                    retVal = new DateTime(year, month, day);
                }
            }
            // For types 2 to 9 with termDays 0, the blank date is returned.
            return retVal;
        }

        /// <summary>
        /// Opera Document Status From Lines
        /// </summary>
        /// <param name="documentNumber">Document Number</param>
        /// <param name="tran">Database Transaction</param>
        public static string DocumentStatus(string documentNumber, OleDbTransaction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException("tran");
            }

            // needDelv: lines neither delivered nor invoiced
            int needDelv = 0;
            // delvInv: lines delivered but not invoiced
            int delvInv = 0;
            // batched order quant > delivered + invoiced
            int batchedOrder = 0;
            // basic order quant fully covered with something delivered
            int basicOrder = 0;

            // Only lines with it_status 'A' are counted.
            const string cmdStr = @"SELECT it_anal,it_quan,it_qtydelv,it_numdelv,it_qtyinv,it_numinv 
FROM itran WHERE it_doc=? .AND. it_status='A'";
            using (var cmd = new OleDbCommand(cmdStr, tran.Connection, tran))
            {
                cmd.Parameters.Add("@DocumentNumber", OleDbType.VarChar, 10).Value = documentNumber;

                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            string anal = dr.GetString(dr.GetOrdinal("it_anal"));
                            Decimal quan = dr.GetDecimal(dr.GetOrdinal("it_quan"));
                            Decimal delvQuan = dr.GetDecimal(dr.GetOrdinal("it_qtydelv"));
                            string delv = dr.GetString(dr.GetOrdinal("it_numDelv"));
                            Decimal invQuan = dr.GetDecimal(dr.GetOrdinal("it_qtyinv"));
                            string inv = dr.GetString(dr.GetOrdinal("it_numInv"));
                            // Only lines with a blank it_anal count towards needDelv and delvInv.
                            // A line with a delivery reference but no invoice reference counts as
                            // delivered but not invoiced.
                            if (string.IsNullOrWhiteSpace(anal))
                            {
                                if (string.IsNullOrWhiteSpace(delv))
                                {
                                    if (string.IsNullOrWhiteSpace(inv))
                                    {
                                        needDelv += 1;
                                    }
                                }
                                else if (string.IsNullOrWhiteSpace(inv))
                                {
                                    delvInv += 1;
                                }
                            }

                            // Every line's quantities are compared. A line whose ordered quantity
                            // exceeds delivered plus invoiced is still open. Otherwise it counts
                            // only if something was delivered.
                            if (quan > delvQuan + invQuan)
                            {
                                batchedOrder++;
                            }
                            else if (delvQuan > Decimal.Zero)
                            {
                                basicOrder++;
                            }
                        }
                    }
                }
            }

            // "O" means any line is still open or awaiting delivery. "D" means delivered lines
            // remain uninvoiced. "I" means neither, which includes a document with no status 'A'
            // lines.
            if (batchedOrder + needDelv > 0)
            {
                return "O";
            }
            if (basicOrder + delvInv > 0)
            {
                return "D";
            }
            return "I";
        }

        /// <summary>
        /// Identify data Path for Opera File Path
        /// </summary>
        /// <param name="companyId">Company Id</param>
        /// <param name="opera">OperaConnection Object</param>
        /// <returns></returns>
        public static string OperaDataPath(string companyId, OperaConnection opera)
        {
            var subDir = string.Empty;
            if (companyId == null)
                throw new ArgumentNullException("companyId");
            if (opera == null)
                throw new ArgumentNullException("opera");
            using (OleDbConnection systemDs = opera.GetOperaSystemConnection())
            {
                const string cmdStr = @"SELECT co_subdir FROM seqco WHERE co_code=?";
                using (var cmd = new OleDbCommand(cmdStr, systemDs))
                {
                    // The connection is opened only after the command is built, and it is disposed
                    // with the using block.
                    systemDs.Open();
                    cmd.Parameters.Add("@CompanyID", OleDbType.VarChar, 1).Value = companyId;
                    object val = cmd.ExecuteScalar();
                    // An unknown company id returns an empty string.
                    if (null != val && val != DBNull.Value)
                    {
                        subDir = val.ToString();
                    }
                }
            }

            return subDir;
        }

        /// <summary>
        /// The values are distinct bits, so checks can be combined with |.
        /// </summary>
        [Flags]
        public enum CostingCostCodeChecks
        {
            None = 0,
            IsCostType = 1,
            IsRevenueType = 2,
            StockReferenceBlank = 4,
        }

        [Flags]
        public enum EmailDocuments
        {
            None = 0,
            Quotes = 1,
            Proforma = 2,
            DeliveryNotes = 4,
            Invoices = 8,
            CreditNotes = 16
        }

        /// <summary>
        /// This equals the OLE Automation zero date, which blank date fields read as. It serves as
        /// the "no date" marker throughout.
        /// </summary>
        internal static readonly DateTime _blankDate = new DateTime(1899, 12, 30);

        [Flags]
        public enum JobChecks
        {
            None = 0,
            NotCompleted = 1
        }

        [Flags]
        public enum QuantityChecks
        {
            None = 0,
            NotNegative = 1,
            NotZero = 2
        }
    }
}
