/*
 * Provides extension helpers for reading typed values out of XML elements, filling and evaluating
 * template expressions, and handling small string, date, resource, error-log and SQL Server tasks.
 * The XML readers share a private element lookup that strips angle brackets from the name and
 * falls back to the parent's children. Each reader returns a default value (empty string,
 * BlankDate or zero) instead of failing when the element or value is missing. EvaluateString and
 * EvaluateDecimal find <tag> tokens with GetXmlTags, replace each with the matching element's
 * value, and in the decimal case hand the result to DataTable.Compute.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ElreNex
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returned by TryGetElementDateTime when the element is missing or its text matches none
        /// of the accepted formats.
        /// </summary>
        public static readonly DateTime BlankDate = new DateTime(1899, 12, 30);
        /// <summary>
        /// Tried in this order by TryGetElementDateTime and EvaluateString; "K" accepts a trailing
        /// Z, a numeric offset or nothing.
        /// </summary>
        internal static string[] _dateFormats = { "dd/MM/yyyy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ssK", "s", "o" };

        public static string AppendDateTime(this string fileName)
        {
            // Any directory part of fileName is dropped, and fourteen UTC digits (yyyyMMddHHmmss)
            // go between the name and its extension, as in "report.csv" becoming "report" + digits
            // + ".csv".
            return $"{Path.GetFileNameWithoutExtension(fileName)}{DateTime.UtcNow:yyyyMMddHHmmss}{Path.GetExtension(fileName)}";
        }

        private static XElement GetElement(this XElement parent, string elementName)
        {
            return parent.GetElement(elementName, parent.GetDefaultNamespace());
        }

        private static XElement GetElement(this XElement parent, string elementName, XNamespace ns)
        {
            if (ns == null)
                ns = parent.GetDefaultNamespace();
            // Stripping the brackets lets callers pass either "name" or the "<name>" token taken
            // straight from an expression.
            elementName = elementName.Replace("<", "").Replace(">", "");
            XElement element = parent.Element(ns + elementName);
            if (element == null)
                element = parent.Parent?.Element(ns + elementName);
            return element;
        }

        public static string TryGetAttributeString(this XElement parent, string attributeName)
        {
            string returnString = string.Empty;
            if (parent != null)
            {
                XAttribute attr = parent.Attribute(attributeName);
                if (attr != null)
                    returnString = attr.Value;
            }
            return returnString;
        }

        public static string TryGetElementString(this XElement parent, string elementName)
        {
            return parent.TryGetElementString(elementName, null);
        }

        public static string TryGetElementString(this XElement parent, string elementName, XNamespace ns)
        {
            string returnString = string.Empty;
            if (parent != null)
            {
                XElement element = GetElement(parent, elementName, ns);
                if (element != null)
                    returnString = element.Value;
            }
            return returnString;
        }

        public static DateTime TryGetElementDateTime(this XElement parent, string elementName)
        {
            return parent.TryGetElementDateTime(elementName, null);
        }

        public static DateTime TryGetElementDateTime(this XElement parent, string elementName, XNamespace ns)
        {
            DateTime returnDate = BlankDate;
            if (parent != null)
            {
                XElement element = GetElement(parent, elementName, ns);
                if (element != null)
                {
                    // RoundtripKind keeps the Z or offset meaning in the DateTime's Kind, so
                    // "2021-03-04T10:00:00Z" yields a UTC value.
                    if (DateTime.TryParseExact(element.Value, _dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime outVal))
                        returnDate = outVal;
                    else if (DateTimeOffset.TryParseExact(element.Value, _dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTimeOffset outOffsetVal))
                        returnDate = outOffsetVal.DateTime;
                }
            }
            return returnDate;
        }

        public static decimal TryGetElementDecimal(this XElement parent, string elementName)
        {
            return parent.TryGetElementDecimal(elementName, null);
        }

        public static decimal TryGetElementDecimal(this XElement parent, string elementName, XNamespace ns)
        {
            decimal returnVal = 0M;
            if (parent != null)
            {
                XElement element = parent.GetElement(elementName, ns);
                // decimal.TryParse uses the current culture here, so the decimal separator follows
                // the running thread's culture.
                if (element != null && decimal.TryParse(element.Value, out decimal outVal))
                    returnVal = outVal;
            }
            return returnVal;
        }

        public static string EvaluateString(this XElement xml, string expression)
        {
            // A null element or blank expression comes back unchanged.
            if (xml != null && !string.IsNullOrWhiteSpace(expression))
            {
                // Replace all XML tags in expression with values
                foreach (Match m in expression.GetXmlTags())
                {
                    string strippedVal = m.Value.Replace("<", "").Replace(">", "");
                    // A missing element gives an empty string, so its tag is simply removed from
                    // the text.
                    string value = xml.TryGetElementString(strippedVal, xml.GetDefaultNamespace());
                    // Date values are rewritten as dd/MM/yyyy; for example, an element holding
                    // "2021-03-04" turns "Due <date>" into "Due 04/03/2021".
                    if (DateTime.TryParseExact(value, _dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime outVal))
                        value = outVal.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    // Replace swaps every occurrence of the tag at once, so a repeated tag finds
                    // nothing left to replace on later matches.
                    expression = expression.Replace(m.Value, value);
                }
            }
            return expression;
        }

        public static MatchCollection GetXmlTags(this string expression)
        {
            // Each match is a '<', any run of characters other than '>', and then '>'; nested
            // brackets are not handled specially.
            return Regex.Matches(expression, @"\<([^>]*)\>");
        }

        public static bool XmlElementExists(this XElement parent, string elementName)
        {
            // Unlike the TryGet readers, a null parent throws rather than returning a default.
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            return parent.GetElement(elementName) != null;
        }

        public static decimal EvaluateDecimal(this XElement xml, string expression)
        {
            decimal returnVal = 0.00M;
            if (xml != null && !string.IsNullOrWhiteSpace(expression))
            {
                // Replace all XML tags in expression with values
                foreach (Match m in expression.GetXmlTags())
                {
                    string strippedVal = m.Value.Replace("<", "").Replace(">", "");
                    string value = xml.TryGetElementString(strippedVal, xml.GetDefaultNamespace());
                    // If quantity and there is no quantity element then quantity is presumed to be 1
                    if (strippedVal == "quantity" && value.ToDecimal() == 0.00M)
                        value = "1.00";
                    expression = expression.Replace(m.Value, value);
                }
                // Evaluate expression
                using (DataTable dt = new DataTable())
                {
                    // For example, "<price> * <quantity>" with price 2.50 and no quantity element
                    // becomes "2.50 * 1.00", which Compute evaluates to 2.5.
                    returnVal = Convert.ToDecimal(dt.Compute(expression, null), CultureInfo.InvariantCulture);
                }
            }
            return returnVal;
        }

        public static decimal ToDecimal(this string value)
        {
            // Text that fails to parse, including null, gives zero, so zero cannot be told apart
            // from bad input.
            return (decimal.TryParse(value, out decimal outVal)) ? outVal : 0M;
        }

        public static string ToYOrN(this bool value)
        {
            return value ? "Y" : "N";
        }

        public static string RemoveString(this string value, string removeValue)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // removeValue must be non-empty, because string.Replace throws on a null or empty
            // search string.
            return value.Replace(removeValue, string.Empty);
        }

        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // With a negative maxLength, Substring throws for any non-empty value.
            return value.Length > maxLength ? value.Substring(0, maxLength) : value;
        }

        public static void AddError(this StringBuilder sb, int lineNo, string error)
        {
            if (sb == null)
                throw new ArgumentNullException(nameof(sb));
            if (!string.IsNullOrWhiteSpace(error))
                sb.AppendLine($"Line {lineNo} {error}");
        }

        public static string GetStringInvariant(this System.Resources.ResourceManager rm, string name)
        {
            if (rm == null)
                throw new ArgumentNullException(nameof(rm));
            return rm.GetString(name, CultureInfo.InvariantCulture);
        }

        public static string GetStringInvariant(this System.Resources.ResourceManager rm, string name, params object[] args)
        {
            // A null rm throws inside this call, before any formatting takes place.
            string mask = rm.GetStringInvariant(name);
            return string.Format(CultureInfo.InvariantCulture, mask, args);
        }

        public static bool EqualsIgnoreCase(this string value, string compareString)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return value.Equals(compareString, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string value, string toCheck)
        {
            // A null value gives false, because the lifted comparison of a null int against zero
            // is false.
            return value?.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static int DaysInMonth(this DateTime value)
        {
            return DateTime.DaysInMonth(value.Year, value.Month);
        }

        public static DateTime FirstDayOfMonth(this DateTime value)
        {
            // The time of day is dropped, so the result is midnight on the 1st.
            return new DateTime(value.Year, value.Month, 1);
        }

        public static DateTime LastDayOfMonth(this DateTime value)
        {
            // Uses the month's own length, so 10 February 2024 gives 29 February 2024, also at
            // midnight.
            return new DateTime(value.Year, value.Month, value.DaysInMonth());
        }

        public static void CreateStoredProcedure(this SqlConnection value, string name, string code, string paramsList)
        {
            // Doubling ']' keeps the name inside the bracketed identifier. The name is then
            // quote-doubled as well where it appears inside the EXEC literal.
            string safeName = name?.Replace("]", "]]");
            StringBuilder createStoredProc = new StringBuilder();
            createStoredProc.AppendLine("DROP PROCEDURE IF EXISTS [dbo].[" + safeName + "];");
            // CREATE PROCEDURE has to be the first statement in its batch, so it runs through EXEC
            // after the DROP; the code and paramsList are placed inside that single-quoted literal
            // as given.
            createStoredProc.AppendLine("EXEC ('CREATE PROCEDURE [dbo].[" + safeName?.Replace("'", "''") + "]");
            if (!string.IsNullOrWhiteSpace(paramsList))
                createStoredProc.AppendLine("(" + paramsList + ")");
            createStoredProc.AppendLine("AS");
            createStoredProc.AppendLine("SET NOCOUNT ON");
            createStoredProc.AppendLine(code);
            // The closing quote and parenthesis end the EXEC literal that was opened on the CREATE
            // line.
            createStoredProc.AppendLine("RETURN @@ERROR')");
            using (SqlCommand createStoredProcCommand = new SqlCommand(createStoredProc.ToString(), value))
            {
                createStoredProcCommand.ExecuteNonQuery();
            }
        }

        public static bool IsValidSmallMoney(this decimal value)
        {
            // Both bounds are inclusive and match the range of the SQL Server smallmoney type.
            return (value >= -214748.3648M && value <= 214748.3647M);
        }
    }

    /// <summary>
    /// A licence-check failure type; the parameterless constructor supplies a fixed default
    /// message.
    /// </summary>
    [Serializable]
    public class InvalidLicenceException : Exception
    {
        public InvalidLicenceException() : base("Opera 3 Licence is invalid.") { }
        public InvalidLicenceException(string message) : base(message) { }
        public InvalidLicenceException(string message, Exception innerException) : base(message, innerException) { }
        protected InvalidLicenceException(SerializationInfo serializationInfo, StreamingContext streamingContext) { }
    }
}
