using System;
using System.IO;
using System.Linq;

namespace ElreNex.Tests
{
    /// <summary>
    /// A folder of the test's own under the system temp folder, removed on Dispose.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "elrenex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        /// <summary>
        /// Writes opera.sys as Opera stores it: each character as 256 minus its code, the licence at
        /// offset 0, the dealer id at 5 and the Opera 3 flag at 394.
        /// </summary>
        public void WriteOperaSys(string licence, string dealerId, string opera3Flag)
        {
            var text = (licence.PadRight(5) + dealerId.PadRight(3)).PadRight(394) + opera3Flag + "  ";
            File.WriteAllBytes(System.IO.Path.Combine(Path, "opera.sys"), text.Select(c => (byte)(256 - c)).ToArray());
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
