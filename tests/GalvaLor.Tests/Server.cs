using System;
using System.IO;

namespace GalvaLor.Tests
{
    /// <summary>
    /// The local FTPS and SFTP servers that stubs/setup.sh starts, their user, and a folder of the
    /// test's own in the user's home on each side: remote (as the servers see it) and local.
    /// </summary>
    public sealed class Server : IDisposable
    {
        public const string Host = "localhost";
        public const string User = "galvalor";
        public const string Password = "galvalor";

        public Server()
        {
            Folder = "test-" + Guid.NewGuid().ToString("N");
            Local = Path.Combine(Path.GetTempPath(), Folder);
            Directory.CreateDirectory(Local);
        }

        /// <summary>The test's folder, relative to the user's home on the server.</summary>
        public string Folder { get; }

        /// <summary>A local folder of the test's own.</summary>
        public string Local { get; }

        /// <summary>Where a remote path of the test's folder lies on this machine's disk.</summary>
        public string OnServer(string path = "")
        {
            return Path.Combine("/home", User, Folder, path);
        }

        /// <summary>Writes a local file and returns its path.</summary>
        public string LocalFile(string name, string text)
        {
            var path = Path.Combine(Local, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Local, true);
            if (Directory.Exists(OnServer()))
            {
                Directory.Delete(OnServer(), true);
            }
        }
    }
}
