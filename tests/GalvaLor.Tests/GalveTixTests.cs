/*
 * Runs GalveTix against a live FTPS server described by Server. It covers login, uploads into
 * nested folders with overwrite, folder listing, and downloads that then delete the remote file or
 * move it to an archive folder. Each test creates a Server for a folder of its own and logs in
 * through Connect. Results are checked by reading the server's side of that folder straight from
 * the local disk through OnServer. A failure shows as false or an empty array, with the reason in
 * LastError.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GalvaLor.Tests
{
    public class GalveTixTests
    {
        /// <summary>
        /// The caller owns the returned connection, and a refused login fails the test at once with
        /// LastError as its message.
        /// </summary>
        static GalveTix Connect()
        {
            var ftps = new GalveTix();
            // vsftpd takes no login without TLS, so a login that succeeds is an encrypted session.
            Assert.True(ftps.ConnectToFtps(Server.Host, Server.User, Server.Password), ftps.LastError);
            return ftps;
        }

        [Fact]
        public void ConnectLogsInOverTlsAndAWrongPasswordIsRefused()
        {
            using (var ftps = new GalveTix())
            {
                Assert.True(ftps.ConnectToFtps(Server.Host, Server.User, Server.Password));
                // A good login leaves LastError empty, while a wrong password returns false and
                // sets it.
                Assert.Equal("", ftps.LastError);
            }
            using (var ftps = new GalveTix())
            {
                Assert.False(ftps.ConnectToFtps(Server.Host, Server.User, "wrong"));
                Assert.NotEqual("", ftps.LastError);
            }
        }

        [Fact]
        public void UploadCreatesTheFolderAndOverwrites()
        {
            // Server is created first, so the connection is disposed before Server deletes both
            // folders.
            using (var server = new Server())
            using (var ftps = Connect())
            {
                // in/2026 does not exist yet, so the upload creates it, and the second upload of
                // the same name replaces its content.
                Assert.True(ftps.UploadFile(server.LocalFile("a.csv", "first"), server.Folder + "/in/2026"));
                Assert.Equal("first", File.ReadAllText(server.OnServer("in/2026/a.csv")));
                Assert.True(ftps.UploadFile(server.LocalFile("a.csv", "second"), server.Folder + "/in/2026"));
                Assert.Equal("second", File.ReadAllText(server.OnServer("in/2026/a.csv")));

                // A missing local file returns false, while a null remote folder throws.
                Assert.False(ftps.UploadFile(Path.Combine(server.Local, "missing.csv"), server.Folder));
                Assert.Throws<ArgumentNullException>(() => ftps.UploadFile(server.LocalFile("b.csv", ""), null));
            }
        }

        [Fact]
        public void GetFilesListsAFolder()
        {
            using (var server = new Server())
            using (var ftps = Connect())
            {
                ftps.UploadFile(server.LocalFile("a.csv", "a"), server.Folder);
                ftps.UploadFile(server.LocalFile("b.csv", "b"), server.Folder);

                // File names are taken from the returned paths and sorted, so the listing order
                // does not matter.
                Assert.Equal(new[] { "a.csv", "b.csv" }, Array.ConvertAll(ftps.GetFiles(server.Folder), Path.GetFileName).OrderBy(n => n));
                // A missing folder gives an empty array and names the folder in LastError.
                Assert.Empty(ftps.GetFiles(server.Folder + "/missing"));
                Assert.Equal($"Directory {server.Folder}/missing does not exist on FTPS Server", ftps.LastError);
            }
        }

        [Fact]
        public void DownloadDeletesOrArchivesTheRemoteFile()
        {
            using (var server = new Server())
            using (var ftps = Connect())
            {
                // The local target folder is made before downloading into it.
                Directory.CreateDirectory(Path.Combine(server.Local, "got"));
                ftps.UploadFile(server.LocalFile("a.csv", "a"), server.Folder);
                ftps.UploadFile(server.LocalFile("b.csv", "b"), server.Folder);

                // An empty archive folder makes the download delete the remote file.
                Assert.True(ftps.DownloadFile(server.Folder + "/a.csv", Path.Combine(server.Local, "got"), ""));
                Assert.Equal("a", File.ReadAllText(Path.Combine(server.Local, "got", "a.csv")));
                Assert.False(File.Exists(server.OnServer("a.csv")));

                // With an archive folder given, the remote file is moved there instead, though the
                // folder did not exist beforehand.
                Assert.True(ftps.DownloadFile(server.Folder + "/b.csv", Path.Combine(server.Local, "got"), server.Folder + "/archive"));
                Assert.Equal("b", File.ReadAllText(Path.Combine(server.Local, "got", "b.csv")));
                Assert.False(File.Exists(server.OnServer("b.csv")));
                Assert.Equal("b", File.ReadAllText(server.OnServer("archive/b.csv")));

                // A missing remote file returns false and names the file in LastError.
                Assert.False(ftps.DownloadFile(server.Folder + "/c.csv", server.Local, ""));
                Assert.Equal($"File {server.Folder}/c.csv does not exist on FTPS Server", ftps.LastError);
            }
        }
    }
}
