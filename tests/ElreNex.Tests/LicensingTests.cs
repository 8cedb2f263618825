using System;
using Xunit;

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

                folder.WriteOperaSys("12345", "D01", "0");
                Assert.False(CallarexLicensing.IsOpera3(folder.Path));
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
