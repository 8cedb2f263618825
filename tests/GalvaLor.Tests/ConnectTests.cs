using Xunit;

namespace GalvaLor.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void FtpsToAnUnknownHostReturnsFalse()
        {
            using (var ftps = new GalveTix())
            {
                Assert.False(ftps.ConnectToFtps("nosuchhost.invalid", "user", "password"));
            }
        }

        [Fact]
        public void SftpToAnUnknownHostReturnsFalseWithTheSocketError()
        {
            using (var sftp = new SolsaLia())
            {
                Assert.False(sftp.ConnectToSFTP("nosuchhost.invalid", "user", "password"));
                Assert.StartsWith("Socket Exception: ", sftp.LastError);
            }
        }
    }
}
