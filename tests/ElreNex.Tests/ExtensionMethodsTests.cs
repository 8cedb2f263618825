/*
 * Unit tests for ExtensionMethods: XML readers that take values from an element or its parent,
 * expressions that substitute <name> tokens from XML, and string, date and resource helpers. The
 * XML tests share one parsed order element whose parent holds a header and whose child line has
 * its own price and quantity, so each lookup can show where a value is found. Unparseable XML
 * values fall back to a blank date or zero rather than throwing.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace ElreNex.Tests
{
    public class ExtensionMethodsTests
    {
        /// <summary>
        /// The bad element holds text that is neither a date nor a number.
        /// </summary>
        static readonly XElement Order = XElement.Parse(
            "<doc><header>H1</header><order><ref>A1</ref><date>2026-01-05</date><price>2.50</price><bad>x</bad>" +
            "<line qty=\"3\"><quantity>2</quantity><price>4</price></line></order></doc>").Element("order");

        [Fact]
        public void XmlValuesAreReadFromTheElementOrItsParent()
        {
            Assert.Equal("A1", Order.TryGetElementString("ref"));
            // A name in angle brackets is found on the parent, doc, rather than on order itself.
            Assert.Equal("H1", Order.TryGetElementString("<header>"));
            Assert.Equal("", Order.TryGetElementString("missing"));
            Assert.Equal(new DateTime(2026, 1, 5), Order.TryGetElementDateTime("date"));
            Assert.Equal(ExtensionMethods.BlankDate, Order.TryGetElementDateTime("bad"));
            Assert.Equal(2.50m, Order.TryGetElementDecimal("price"));
            Assert.Equal(0m, Order.TryGetElementDecimal("bad"));
            Assert.Equal("3", Order.Element("line").TryGetAttributeString("qty"));
            // Attributes are read from the element itself only; qty is on line, so order yields an
            // empty string.
            Assert.Equal("", Order.TryGetAttributeString("qty"));
            Assert.True(Order.XmlElementExists("ref"));
            Assert.False(Order.XmlElementExists("missing"));
            Assert.Throws<ArgumentNullException>(() => ((XElement)null).XmlElementExists("ref"));
            // The root has no parent to fall back on.
            Assert.Equal("H1", Order.Parent.TryGetElementString("header"));
            Assert.Equal("", Order.Parent.TryGetElementString("missing"));
            Assert.False(Order.Parent.XmlElementExists("missing"));
        }

        [Fact]
        public void ExpressionsTakeTheirValuesFromTheXml()
        {
            // Each token is replaced by its element's text. The date prints day/month/year, and a
            // missing token becomes empty.
            Assert.Equal("A1 of 05/01/2026 ()", Order.EvaluateString("<ref> of <date> (<missing>)"));
            // order has no quantity child, and the result is just its price, 2.5.
            Assert.Equal(2.5m, Order.EvaluateDecimal("<price> * <quantity>"));
            // On line both tokens resolve, giving 4 x 2 = 8.
            Assert.Equal(8m, Order.Element("line").EvaluateDecimal("<price> * <quantity>"));
            Assert.Equal(0m, Order.EvaluateDecimal(" "));
        }

        [Fact]
        public void StringExtensions()
        {
            // The folder is dropped and fourteen digits go before the extension.
            Assert.Matches(@"^report\d{14}\.csv$", "/out/report.csv".AppendDateTime());
            Assert.Equal(1.5m, "1.5".ToDecimal());
            Assert.Equal(0m, "x".ToDecimal());
            Assert.Equal("Y", true.ToYOrN());
            Assert.Equal("N", false.ToYOrN());
            Assert.Equal("ac", "abc".RemoveString("b"));
            Assert.Null(((string)null).RemoveString("b"));
            Assert.Equal("ab", "abc".Truncate(2));
            Assert.Equal("abc", "abc".Truncate(5));
            Assert.True("Opera".EqualsIgnoreCase("OPERA"));
            Assert.Throws<ArgumentNullException>(() => ((string)null).EqualsIgnoreCase("x"));
            Assert.True("Opera 3".ContainsIgnoreCase("RA 3"));
            Assert.False(((string)null).ContainsIgnoreCase("x"));
            // These are the two sides of the SQL Server smallmoney maximum, 214,748.3647.
            Assert.True(214748.3647m.IsValidSmallMoney());
            Assert.False(214748.3648m.IsValidSmallMoney());

            var errors = new StringBuilder();
            errors.AddError(3, "Bad code");
            // A whitespace-only message adds nothing. A real one is written as "Line n message"
            // plus a newline.
            errors.AddError(4, " ");
            Assert.Equal("Line 3 Bad code" + Environment.NewLine, errors.ToString());
        }

        [Fact]
        public void DateExtensions()
        {
            // February 2024 is a leap month. The time part is dropped from both the first and last
            // day.
            var date = new DateTime(2024, 2, 10, 15, 30, 0);
            Assert.Equal(29, date.DaysInMonth());
            Assert.Equal(new DateTime(2024, 2, 1), date.FirstDayOfMonth());
            Assert.Equal(new DateTime(2024, 2, 29), date.LastDayOfMonth());
        }

        [Fact]
        public void ResourceTextsAreReadInvariantAndFormatted()
        {
            var rm = new ResourceManager("ElreNex.Properties.Resources", typeof(Callarex).Assembly);
            // The arguments are formatted into the resource text.
            Assert.Equal("Opera System Path cannot be blank.", rm.GetStringInvariant("CannotBeBlank", "Opera System Path"));
            Assert.Equal("Opera System folder not found.", rm.GetStringInvariant("FolderNotFound", "Opera System"));
            Assert.False(string.IsNullOrEmpty(rm.GetStringInvariant("NotADirectory")));
            Assert.False(string.IsNullOrEmpty(rm.GetStringInvariant("OperaClientNotInstalled")));
            Assert.Throws<ArgumentNullException>(() => ((ResourceManager)null).GetStringInvariant("CannotBeBlank"));
        }
    }
}
