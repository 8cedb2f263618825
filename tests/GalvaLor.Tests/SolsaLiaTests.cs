/*
 * Runs SolsaLia against a live SFTP server described by Server, over the same ground as the FTPS
 * tests. The assertions fix several behaviours: LastError prefixes the kind of failure, upload
 * accepts backslash-separated folders, listing returns bare names and leaves out subfolders, and
 * DownloadFile takes the folder and the file name apart. A missing remote file also throws besides
 * setting LastError. Each test owns a Server folder and checks results on disk through OnServer.
 */
using System;
using System.IO;
using Xunit;

namespace GalvaLor.Tests
{
    public class SolsaLiaTests
    {
        /// <summary>
        /// The caller owns the returned connection, and a refused login fails the test with
        /// LastError as its message.
        /// </summary>
        static SolsaLia Connect()
        {
            var sftp = new SolsaLia();
            Assert.True(sftp.ConnectToSFTP(Server.Host, Server.User, Server.Password), sftp.LastError);
            return sftp;
        }

        [Fact]
        public void ConnectLogsInAndAWrongPasswordIsRefused()
        {
            using (var sftp = new SolsaLia())
            {
                Assert.True(sftp.ConnectToSFTP(Server.Host, Server.User, Server.Password));
                Assert.Equal("", sftp.LastError);
            }
            using (var sftp = new SolsaLia())
            {
                // A wrong password is reported with an SSH Authentication Exception prefix.
                Assert.False(sftp.ConnectToSFTP(Server.Host, Server.User, "wrong"));
                Assert.StartsWith("SSH Authentication Exception: ", sftp.LastError);
            }
            using (var sftp = new SolsaLia())
            {
                // An unresolvable host is reported with a Socket Exception prefix.
                Assert.False(sftp.ConnectToSFTP("nosuchhost.invalid", Server.User, Server.Password));
                Assert.StartsWith("Socket Exception: ", sftp.LastError);
            }
            using (var sftp = new SolsaLia())
            {
                // known_hosts holds the server's key under localhost only.
                Assert.False(sftp.ConnectToSFTP("127.0.0.1", Server.User, Server.Password));
                // The host-key failure is reported as a connection failure rather than an
                // authentication one.
                Assert.StartsWith("SSH Connection Exception: ", sftp.LastError);
            }
        }

        [Fact]
        public void UploadCreatesEachMissingFolderAndOverwrites()
        {
            using (var server = new Server())
            using (var sftp = Connect())
            {
                // Backslashes in the folder land as in/2026 on the server, with each missing level
                // created.
                Assert.True(sftp.UploadFile(server.LocalFile("a.csv", "first"), server.Folder + "\\in\\2026"));
                Assert.Equal("first", File.ReadAllText(server.OnServer("in/2026/a.csv")));
                Assert.True(sftp.UploadFile(server.LocalFile("a.csv", "second"), server.Folder + "/in/2026"));
                Assert.Equal("second", File.ReadAllText(server.OnServer("in/2026/a.csv")));
                // Only one file exists after both uploads, so the second upload replaced the
                // first.
                Assert.Equal(new[] { server.OnServer("in/2026/a.csv") }, Directory.GetFiles(server.OnServer("in/2026")));

                var missing = Path.Combine(server.Local, "missing.csv");
                Assert.False(sftp.UploadFile(missing, server.Folder));
                Assert.Equal("File " + missing + " not found.", sftp.LastError);
                // The null folder throws even though the file is also missing, so the folder is
                // checked before the file.
                Assert.Throws<ArgumentNullException>(() => sftp.UploadFile(missing, null));
            }
        }

        [Fact]
        public void GetFilesListsTheFilesOfAFolder()
        {
            using (var server = new Server())
            using (var sftp = Connect())
            {
                sftp.UploadFile(server.LocalFile("a.csv", "a"), server.Folder);
                sftp.UploadFile(server.LocalFile("b.csv", "b"), server.Folder + "/sub");

                // Only a.csv comes back, as a bare name, and the sub folder and its file are left
                // out.
                Assert.Equal(new[] { "a.csv" }, sftp.GetFiles(server.Folder));
                Assert.Empty(sftp.GetFiles(server.Folder + "/missing"));
                // A missing folder gives an empty array and names the folder in LastError.
                Assert.Equal($"Directory {server.Folder}/missing does not exist on SFTP server", sftp.LastError);
            }
        }

        [Fact]
        public void DownloadDeletesOrArchivesTheRemoteFile()
        {
            using (var server = new Server())
            using (var sftp = Connect())
            {
                sftp.UploadFile(server.LocalFile("a.csv", "a"), server.Folder);
                sftp.UploadFile(server.LocalFile("b.csv", "b"), server.Folder);
                var got = Directory.CreateDirectory(Path.Combine(server.Local, "got")).FullName;

                // The folder and the file name are passed apart, and an empty archive deletes the
                // remote file.
                Assert.True(sftp.DownloadFile(server.Folder, "a.csv", got, ""));
                Assert.Equal("a", File.ReadAllText(Path.Combine(got, "a.csv")));
                Assert.False(File.Exists(server.OnServer("a.csv")));

                // An archive folder receives the remote file instead, and is created as needed.
                Assert.True(sftp.DownloadFile(server.Folder, "b.csv", got, server.Folder + "/archive"));
                Assert.Equal("b", File.ReadAllText(Path.Combine(got, "b.csv")));
                Assert.False(File.Exists(server.OnServer("b.csv")));
                Assert.Equal("b", File.ReadAllText(server.OnServer("archive/b.csv")));

                // A missing remote file throws rather than returning false, and LastError still
                // ends with the method name and the joined remote path.
                Assert.ThrowsAny<Exception>(() => sftp.DownloadFile(server.Folder, "c.csv", got, ""));
                Assert.EndsWith($"(DownloadFile) Remote File = {server.Folder}/c.csv", sftp.LastError);
            }
        }
    }
}
