/*
 * Unit tests for the static helpers in Callarex: code incrementing, currency conversion and
 * rounding, decimal-place choice, due dates, quantity limits, job keys, small lookups, INI reading
 * and folder checks. Most tests call the helpers directly through the static import with fixed
 * inputs. The INI and folder tests write files into a TempFolder and read them back inside its
 * using block. The validation helpers shown here return an empty string on success and a message
 * otherwise, so the assertions compare strings.
 */
using System;
using System.IO;
using Xunit;
using static ElreNex.Callarex;

namespace ElreNex.Tests
{
    public class CallarexTests
    {
        /// <summary>
        /// The rows show the rules. Only the trailing digits step, and they keep their width (0099
        /// becomes 0100). Surrounding spaces are trimmed. All nines wrap to 0001, not 0000. A value
        /// with no trailing digits, even an empty one, gets a 1 appended.
        /// </summary>
        [Theory]
        [InlineData("INV0099", "INV0100")]
        [InlineData(" 0042 ", "0043")]
        [InlineData("A9999", "A0001")]
        [InlineData("ABC", "ABC1")]
        [InlineData("", "1")]
        public void CallarexSyIncrStepsTheTrailingDigitsAndKeepsTheirWidth(string value, string expected)
        {
            Assert.Equal(expected, CallarexSyIncr(value));
        }

        [Fact]
        public void CallarexSyIncrRejectsNull()
        {
            // Null is an argument error and is not treated like the empty string in the theory
            // above.
            Assert.Throws<ArgumentNullException>(() => CallarexSyIncr(null));
        }

        [Fact]
        public void CurrencyConversionsRoundAndInvertEachOther()
        {
            // The boolean picks the direction. True multiplies by the rate, so 100 x 1.25 = 125,
            // and HomeToForeign divides back to 100. False divides instead: 100 / 1.25 = 80.
            Assert.Equal(125.00m, ForeignToHome(100m, 1.25m, true, 2));
            Assert.Equal(100.00m, HomeToForeign(125m, 1.25m, true, 2));
            Assert.Equal(80.00m, ForeignToHome(100m, 1.25m, false, 2));
            // 0.125 to two places gives 0.12, so a midpoint goes to the even digit rather than up.
            Assert.Equal(0.12m, HomeToForeign(0.125m, 1m, true, 2));
            Assert.Equal(123.46m, RoundToDecimals(123.456m, 2));
            Assert.Equal(123m, RoundToDecimals(123.456m, 0));
            // A zero rate in the dividing direction surfaces as DivideByZeroException.
            Assert.Throws<DivideByZeroException>(() => ForeignToHome(100m, 0m, false, 2));
        }

        /// <summary>
        /// Every row fits one pattern. With the flag set and a currency given, the result is
        /// sellDps - 2 + fcDecimals, floored at 0: 4-2+3 = 5, and 1-2+0 gives 0. A blank currency
        /// keeps sellDps. A clear flag returns fcDecimals.
        /// </summary>
        [Theory]
        [InlineData(4, true, "", 3, 4)]
        [InlineData(4, true, "EUR", 0, 2)]
        [InlineData(4, true, "JPY", 3, 5)]
        [InlineData(1, true, "JPY", 0, 0)]
        [InlineData(4, false, "EUR", 3, 3)]
        public void FUnDecFollowsTheCurrencyAndPriceListRules(int sellDps, bool useFUnDec, string currency, int fcDecimals, int expected)
        {
            Assert.Equal(expected, FUnDec(sellDps, useFUnDec, currency, fcDecimals));
        }

        /// <summary>
        /// Type 1 adds days (1 March + 30 = 31 March). Type 2 moves one month on and type 3 two
        /// months on, landing on the given day. That day is clamped to the month's end: 28
        /// February, or 29 in 2024. A day of 0 yields 1899-12-30.
        /// </summary>
        [Theory]
        [InlineData("2026-03-01", 1, 30, "2026-03-31")]
        [InlineData("2026-01-15", 2, 31, "2026-02-28")]
        [InlineData("2024-01-15", 2, 31, "2024-02-29")]
        [InlineData("2026-01-15", 3, 10, "2026-03-10")]
        [InlineData("2026-01-15", 2, 0, "1899-12-30")]
        public void GetDueDateAddsDaysOrMovesToADayOfALaterMonth(string invoiceDate, int termType, int termDays, string expected)
        {
            // The dates arrive as strings because attribute arguments cannot be DateTime values.
            Assert.Equal(DateTime.Parse(expected), GetDueDate(DateTime.Parse(invoiceDate), termType, termDays));
        }

        /// <summary>
        /// The cases above accept term types 1 to 3; 0 and 10 must throw.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(10)]
        public void GetDueDateRejectsAnUnknownTermType(int termType)
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => GetDueDate(DateTime.Today, termType, 30));
        }

        /// <summary>
        /// Negative is checked before zero, so -1 with both flags reports negative. With no flags,
        /// only the fixed limit applies. That limit lets 999,999,999 through but rejects
        /// 1,000,000,000 and -100,000,000.
        /// </summary>
        [Theory]
        [InlineData(5, QuantityChecks.NotNegative | QuantityChecks.NotZero, "")]
        [InlineData(-1, QuantityChecks.NotNegative | QuantityChecks.NotZero, "Qty may not be negative.")]
        [InlineData(-1, QuantityChecks.None, "")]
        [InlineData(0, QuantityChecks.NotZero, "Qty may not be zero.")]
        [InlineData(0, QuantityChecks.NotNegative, "")]
        [InlineData(1000000000, QuantityChecks.None, "Qty exceeds system limit.")]
        [InlineData(999999999, QuantityChecks.None, "")]
        [InlineData(-100000000, QuantityChecks.None, "Qty exceeds system limit.")]
        public void IsQuantityValidAppliesTheRequestedChecksAndTheSystemLimit(int quantity, QuantityChecks checks, string expected)
        {
            // The field name passed here begins each message.
            Assert.Equal(expected, IsQuantityValid(quantity, "Qty", checks));
        }

        [Fact]
        public void JobKeysArePaddedForLookupAndJoinedForDisplay()
        {
            // Lookup keys are fixed width: the job is padded to 10 characters and the phase to 3.
            // GetJobRef trims both parts and joins them with a slash, and drops the slash when the
            // phase is blank.
            Assert.Equal("J1        01 ", GetJobPhase("J1", "01"));
            Assert.Equal("J1/01", GetJobRef("J1 ", " 01"));
            Assert.Equal("J1", GetJobRef("J1", " "));
            Assert.Throws<ArgumentNullException>(() => GetJobRef(null, "01"));
        }

        [Fact]
        public void SmallHelpers()
        {
            // The path is trimmed and gets a trailing backslash only if it lacks one. A
            // one-character value is returned unchanged, and null gives an empty string.
            Assert.Equal(@"C:\Data\", AddBS(@" C:\Data "));
            Assert.Equal(@"C:\", AddBS(@"C:\"));
            Assert.Equal("C", AddBS("C"));
            Assert.Equal("", AddBS(null));

            // Null and whitespace-only entries are skipped, and an empty string comes back when
            // nothing qualifies.
            Assert.Equal("b", FirstNonEmptyString(null, " ", "b", "c"));
            Assert.Equal("", FirstNonEmptyString(" "));

            Assert.True(SameSign(2m, 3m));
            // Zero counts as sharing the sign of a negative number.
            Assert.True(SameSign(0m, -5m));
            Assert.False(SameSign(-2m, 3m));

            // The format is an underscore followed by nine upper-case letters or digits, and two
            // calls must differ.
            var id = UniqueId();
            Assert.Matches("^_[A-Z0-9]{9}$", id);
            Assert.NotEqual(id, UniqueId());

            Assert.Equal("Cr.Note", ExpandType("C"));
            Assert.Equal("UNDEF", ExpandType("Z"));
            // ExpandLookup matches case-sensitively, so "t" is undefined. ExpandStockType falls
            // back to "Unknown" rather than "UNDEF".
            Assert.Equal("Territory", OperaSalesFunctions.ExpandLookup("T"));
            Assert.Equal("UNDEF", OperaSalesFunctions.ExpandLookup("t"));
            Assert.Equal("Release", OperaStockFunctions.ExpandStockType("XR"));
            Assert.Equal("Unknown", OperaStockFunctions.ExpandStockType(""));

            var credentials = GetCredentials("user", "secret");
            Assert.Equal("user", credentials.UserName.UserName);
            Assert.Equal("secret", credentials.UserName.Password);
        }

        [Fact]
        public void ReadIniValueFindsTheSectionAndKeyWhateverTheirCase()
        {
            using (var folder = new TempFolder())
            {
                var ini = Path.Combine(folder.Path, "opera.ini");
                // The file holds the same key in an earlier section, a header with spaces and a
                // different case, a comment line, a key with padding around it, and an empty
                // value.
                File.WriteAllText(ini, "[Paths]\r\nSystem Dir=/wrong\r\n [settings] \r\n; comment\r\n  SYSTEM DIR =  /opera/system  \r\nPDF Images Dir=\r\n");
                // The section and key match whatever their case, the earlier Paths entry is
                // ignored, and spaces around the value are trimmed.
                Assert.Equal("/opera/system", ReadIniValue(ini, "Settings", "System Dir"));
                Assert.Equal("", ReadIniValue(ini, "Settings", "PDF Images Dir"));
                Assert.Equal("", ReadIniValue(ini, "Settings", "Missing"));
                // A missing file gives an empty string, just like a missing key.
                Assert.Equal("", ReadIniValue(Path.Combine(folder.Path, "none.ini"), "Settings", "System Dir"));
                File.WriteAllText(ini, "[Settings]\nSystem Dir=" + new string('x', 300));
                // A 300-character value comes back cut to 254 characters.
                Assert.Equal(new string('x', 254), ReadIniValue(ini, "Settings", "System Dir"));
            }
        }

        [Fact]
        public void FolderChecksNameWhatIsMissing()
        {
            using (var folder = new TempFolder())
            {
                var missing = Path.Combine(folder.Path, "missing");
                // Messages begin with the caller's label. A blank path is reported before
                // existence is checked.
                Assert.Equal("", CheckFolder(folder.Path, "Export"));
                Assert.Equal("Export Folder is blank", CheckFolder(" ", "Export"));
                Assert.Equal("Export Folder " + missing + " does not exist", CheckFolder(missing, "Export"));

                // A blank system folder passes, unlike CheckFolder's blank case.
                Assert.Equal("", CheckSystemFolder(""));
                Assert.Equal("Opera System Folder " + folder.Path + " does not contain System.DBC", CheckSystemFolder(folder.Path));
                Assert.Equal("Opera Data Folder " + folder.Path + " does not contain Comp_Z.DBC", CheckDataFolder(folder.Path, "Z"));
                Assert.Equal("Opera Data Folder " + missing + " does not exist", CheckDataFolder(missing, "Z"));

                // Empty marker files are enough, so only the files' existence is checked.
                File.WriteAllText(Path.Combine(folder.Path, "System.DBC"), "");
                File.WriteAllText(Path.Combine(folder.Path, "Comp_Z.DBC"), "");
                Assert.Equal("", CheckSystemFolder(folder.Path));
                Assert.Equal("", CheckDataFolder(folder.Path, "Z"));
            }
        }
    }
}
