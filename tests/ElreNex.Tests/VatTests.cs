/*
 * Tests the VAT and currency helpers of Callarex. WithVatData seeds vcntry countries, ztax codes
 * and vcomm commodity codes, and most tests read them through a transaction. EcVatCountry maps a
 * country to a letter, and EcVatType combines that letter with a code and a registration number.
 * The rate, supplementary-declaration, code-validity and detail lookups are keyed by country
 * letter, transaction type and code. A final test covers currency rows in zxchg, one of them
 * flagged deleted.
 */
using System;
using Xunit;
using static ElreNex.Callarex;

namespace ElreNex.Tests
{
    public class VatTests
    {
        /// <summary>
        /// Returns a new OperaData that the caller owns and disposes in a using block.
        /// </summary>
        static OperaData WithVatData()
        {
            var data = new OperaData();
            // The four countries cover each mix of vt_home, vt_member and vt_vatregd the mapping
            // needs.
            data.Execute("INSERT INTO vcntry (vt_country,vt_home,vt_member,vt_vatregd) VALUES (?,?,?,?)", "GB", true, false, false);
            data.Execute("INSERT INTO vcntry (vt_country,vt_home,vt_member,vt_vatregd) VALUES (?,?,?,?)", "US", false, false, false);
            data.Execute("INSERT INTO vcntry (vt_country,vt_home,vt_member,vt_vatregd) VALUES (?,?,?,?)", "FR", false, true, true);
            data.Execute("INSERT INTO vcntry (vt_country,vt_home,vt_member,vt_vatregd) VALUES (?,?,?,?)", "DE", false, true, false);
            // Home sales code 1 has two rates, 20 from its first start date and 22 from a later
            // one, with boxes 1 and 6 set and tx_ssdsupp off.
            data.Execute("INSERT INTO ztax (tx_ctrytyp,tx_trantyp,tx_code,tx_nominal,tx_rate1dy,tx_rate1,tx_rate2dy,tx_rate2,tx_box1,tx_box6,tx_ssdsupp) VALUES (?,?,?,?,?,?,?,?,?,?,?)",
                         "H", "S", "1", "2200", new DateTime(2011, 1, 4), 20m, new DateTime(2030, 1, 1), 22m, true, true, false);
            // The R row for code 1 sets no rates but turns tx_ssdsupp on.
            data.Execute("INSERT INTO ztax (tx_ctrytyp,tx_trantyp,tx_code,tx_ssdsupp) VALUES (?,?,?,?)", "R", "S", "1", true);
            data.Execute("INSERT INTO ztax (tx_ctrytyp,tx_trantyp,tx_code) VALUES (?,?,?)", "U", "N", "2");
            // One commodity has a vc_2ndqty value and the other has none.
            data.Execute("INSERT INTO vcomm (vc_commod,vc_2ndqty) VALUES (?,?)", "84713000", "p/st");
            data.Execute("INSERT INTO vcomm (vc_commod) VALUES (?)", "48025690");
            return data;
        }

        [Fact]
        public void EcVatCountryAndTypeFollowTheCountryAndRegistration()
        {
            using (var data = WithVatData())
            using (var tran = data.Connection.BeginTransaction())
            {
                // A vt_home country maps to H, a member with vt_vatregd to R, a member without it
                // to U, and any other country to N.
                Assert.Equal("H", EcVatCountry("GB", tran));
                Assert.Equal("N", EcVatCountry("US", tran));
                Assert.Equal("R", EcVatCountry("FR", tran));
                Assert.Equal("U", EcVatCountry("DE", tran));
                // An unknown country falls back to H.
                Assert.Equal("H", EcVatCountry("XX", tran));

                Assert.Equal("S", EcVatType("H", "1", "", tran));
                // For R the type is S when a registration number is given and N when it is blank,
                // while H gives S and N gives N.
                Assert.Equal("S", EcVatType("R", "1", "FR123", tran));
                Assert.Equal("N", EcVatType("R", "1", "", tran));
                // The five-argument overload with U gives N.
                Assert.Equal("N", EcVatType("U", "S", "2", "", tran));
                Assert.Equal("N", EcVatType("N", "1", "", tran));
                // A null transaction throws ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => EcVatCountry("GB", null));
            }
        }

        [Fact]
        public void SupplementaryDeclarationAndSecondQuantity()
        {
            using (var data = WithVatData())
            using (var tran = data.Connection.BeginTransaction())
            {
                // Only the R row has tx_ssdsupp set, and a missing code 9 gives false rather than
                // an error.
                Assert.True(EcVatSsdSupp("R", "S", "1", tran));
                Assert.False(EcVatSsdSupp("H", "S", "1", tran));
                Assert.False(EcVatSsdSupp("H", "S", "9", tran));
                // A commodity with a vc_2ndqty value needs a second quantity, while one without it
                // or an unknown commodity does not.
                Assert.True(EcVatIsSecondQuantityRequired("84713000", tran));
                Assert.False(EcVatIsSecondQuantityRequired("48025690", tran));
                Assert.False(EcVatIsSecondQuantityRequired("00000000", tran));
            }
        }

        [Fact]
        public void GetVatRateTakesTheLatestRateInForce()
        {
            using (var data = WithVatData())
            using (var tran = data.Connection.BeginTransaction())
            {
                // The rate in force is the one with the latest start on or before the date given.
                // A date between the two starts gives 20, the second start day itself gives 22,
                // and a date before the first start gives -1.
                Assert.Equal(20m, GetVatRate("H", "S", "1", new DateTime(2026, 1, 5), tran));
                Assert.Equal(22m, GetVatRate("H", "S", "1", new DateTime(2030, 1, 1), tran));
                Assert.Equal(-1m, GetVatRate("H", "S", "1", new DateTime(2010, 1, 1), tran));
                // The R row exists but sets no rates, so it gives 0, whereas code 9 has no row and
                // gives -1.
                Assert.Equal(0m, GetVatRate("R", "S", "1", new DateTime(2026, 1, 5), tran));
                Assert.Equal(-1m, GetVatRate("H", "S", "9", new DateTime(2026, 1, 5), tran));
            }
        }

        [Fact]
        public void VatCodesAreCheckedReadAndDetailed()
        {
            using (var data = WithVatData())
            {
                // Supply code SC1 carries VAT code 2 for ReadVatCode to fall back on.
                data.Execute("INSERT INTO ssale (ss_acode,ss_vatcode) VALUES (?,?)", "SC1", "2");
                Assert.Equal("", IsVatCodeValid("H", "S", "1", data.Connection));
                // U S 2 is accepted even though the only code 2 row has transaction type N, so a
                // match here does not require that transaction type.
                Assert.Equal("", IsVatCodeValid("U", "S", "2", data.Connection));
                Assert.Equal("VAT Code 3 not found", IsVatCodeValid("H", "S", "3", data.Connection));
                // A code of a single space counts as blank.
                Assert.Equal("VAT Code is blank", IsVatCodeValid("H", "S", " ", data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.Equal("", IsVatCodeValid("H", "S", "1", tran));
                    // ReadVatCode returns the first non-blank of its first and second arguments.
                    // When both are blank it uses the supply code's ss_vatcode, and an unknown
                    // supply code gives an empty string.
                    Assert.Equal("1", ReadVatCode("1", "3", "SC1", tran));
                    Assert.Equal("3", ReadVatCode("", "3", "SC1", tran));
                    Assert.Equal("2", ReadVatCode("", " ", "SC1", tran));
                    Assert.Equal("", ReadVatCode("", " ", "SC2", tran));

                    var vat = new VatDetails("H", "S", "1", tran);
                    Assert.Equal("2200", vat.NominalAccount.Trim());
                    Assert.True(vat.Box1);
                    Assert.True(vat.Box6);
                    Assert.False(vat.Box8);
                    // A missing code leaves NominalAccount null.
                    Assert.Null(new VatDetails("H", "S", "9", tran).NominalAccount);
                }
            }
        }

        [Fact]
        public void CurrenciesAndHomeDecimals()
        {
            using (var data = new OperaData())
            {
                // With no zxchg rows, home decimals default to 2.
                Assert.Equal(2, GetHomeDecimals(data.Connection));
                data.Execute("INSERT INTO zxchg (xc_curr,xc_dec,xc_home) VALUES (?,?,?)", "GBP", 3, true);
                data.Execute("INSERT INTO zxchg (xc_curr,xc_dec,xc_home) VALUES (?,?,?)", "EUR", 2, false);
                data.Execute("INSERT INTO zxchg (xc_curr,xc_dec,xc_home,_deleted) VALUES (?,?,?,?)", "FRF", 2, false, true);
                // After this call on the connection, FRF, which is flagged _deleted, is no longer
                // accepted.
                Callarex.SetDeletedOff(data.Connection);

                // xc_dec is read from the row with xc_home set.
                Assert.Equal(3, GetHomeDecimals(data.Connection));
                Assert.True(IsCurrencyValid("EUR", data.Connection));
                // A blank currency counts as valid, while an unknown one like USD does not.
                Assert.True(IsCurrencyValid("", data.Connection));
                Assert.False(IsCurrencyValid("FRF", data.Connection));
                Assert.False(IsCurrencyValid("USD", data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.True(IsCurrencyValid("EUR", tran));
                }
            }
        }
    }
}
