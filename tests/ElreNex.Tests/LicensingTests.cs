/*
 * Checks the licensing helpers against a temporary system folder written with a licence number, a
 * dealer id and a platform flag. The tests read those values back and check the CheckLicence
 * outcome in three cases: with the licence service running, with no service, and with a cached
 * token that does not verify. Tests that run LicenceService also pin the exact request line it
 * received.
 */
using System;
using System.Text;
using Xunit;
using static ElreNex.CallarexLicensing;

namespace ElreNex.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void OperaSysReadersDecodeTheLicenceDealerAndPlatform()
        {
            using (var folder = new TempFolder())
            {
                folder.WriteOperaSys("12345", "D01", "1");
                Assert.Equal("12345", CallarexLicensing.ReadOperaLicence(folder.Path));
                Assert.Equal("D01", CallarexLicensing.ReadDealerId(folder.Path));
                Assert.True(CallarexLicensing.IsOpera3(folder.Path));

                // Rewriting the folder with flag "0" turns IsOpera3 false, so the answer is read
                // again and not remembered from the first call.
                folder.WriteOperaSys("12345", "D01", "0");
                Assert.False(CallarexLicensing.IsOpera3(folder.Path));
            }
        }

        [Fact]
        public void CheckLicenceAsksTheLicenceServiceWhichRefuses()
        {
            using (var folder = new TempFolder())
            using (var service = new LicenceService())
            {
                folder.WriteOperaSys("12345", "D01", "1");
                Assert.Equal(LicenceStatus.LicenceInvalid, CheckLicence("PRODX", new OperaConnection(folder.Path)));
                // One request is made, carrying the product code and the licence number read from
                // the folder.
                Assert.Equal(new[] { "IsProductSupported PRODX 12345" }, service.Requests);
            }
        }

        [Fact]
        public void ACachedTokenThatDoesNotVerifyIsNotAccepted()
        {
            var settings = Properties.Settings.Default;
            (bool upgradeRequired, string authTokens) = (settings.UpgradeRequired, settings.AuthTokens);
            using (var folder = new TempFolder())
            using (var service = new LicenceService())
            {
                folder.WriteOperaSys("12345", "D01", "0");
                // A token made from plain text. CheckLicence must not accept it; the Requests
                // assert shows it still asks the service, which refuses.
                string token = Convert.ToBase64String(Encoding.UTF8.GetBytes("forged:12345:" + DateTime.UtcNow.Ticks));
                settings.UpgradeRequired = false;
                settings.AuthTokens = "[{\"ProductCode\":\"PRODX\",\"AuthToken\":\"" + token + "\"}]";
                try
                {
                    Assert.Equal(LicenceStatus.LicenceInvalid, CheckLicence("PRODX", new OperaConnection(folder.Path)));
                    Assert.Equal(new[] { "IsProductSupported PRODX 12345" }, service.Requests);
                }
                finally
                {
                    (settings.UpgradeRequired, settings.AuthTokens) = (upgradeRequired, authTokens);
                }
            }
        }

        [Fact]
        public void CheckLicenceWithoutALicenceOrWithoutTheService()
        {
            using (var folder = new TempFolder())
            {
                folder.WriteOperaSys("", "D01", "1");
                // A blank licence number gives ClientNotInstalled; with a licence but no
                // LicenceService running, the result is WebServiceError.
                Assert.Equal(LicenceStatus.ClientNotInstalled, CheckLicence("PRODX", new OperaConnection(folder.Path)));
                folder.WriteOperaSys("12345", "D01", "1");
                Assert.Equal(LicenceStatus.WebServiceError, CheckLicence("PRODX", new OperaConnection(folder.Path)));
            }
        }

        [Fact]
        public void OperaSysReadersNeedASystemPath()
        {
            var ex = Assert.Throws<ArgumentException>(() => CallarexLicensing.ReadOperaLicence(" "));
            Assert.Equal("Opera System Path cannot be blank.", ex.Message);
        }
    }
}
