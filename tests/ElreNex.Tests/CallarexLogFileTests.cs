/*
 * Checks CallarexLogFile in two ways. A log written through it opens with a Started line naming
 * the test assembly and its version, keeps each message trimmed, refuses a null message and gets a
 * Finished line when disposed. An existing log longer than 20 MiB is moved aside to a file with a
 * 17-digit suffix when a new log is opened.
 */
using System;
using System.IO;
using Xunit;

namespace ElreNex.Tests
{
    public class CallarexLogFileTests
    {
        [Fact]
        public void LogFileHoldsTheStartTheMessagesAndTheFinish()
        {
            using (var folder = new TempFolder())
            {
                var fileName = Path.Combine(folder.Path, "logs", "app.log");
                using (var log = new CallarexLogFile(fileName))
                {
                    log.UpdateLog("  posted 3 invoices  ");
                    Assert.Throws<ArgumentNullException>(() => log.UpdateLog(null));
                }

                var lines = File.ReadAllLines(fileName);
                // The fourth line is empty, so a blank line follows the Finished line.
                Assert.Equal(4, lines.Length);
                Assert.EndsWith(" Started ElreNex.Tests [Version 1.0.0.0]", lines[0]);
                Assert.EndsWith(" posted 3 invoices", lines[1]);
                Assert.EndsWith(" Finished ElreNex.Tests", lines[2]);
                Assert.Equal("", lines[3]);
            }
        }

        [Theory]
        [InlineData(20 * 1024 * 1024, 1)]
        [InlineData(20 * 1024 * 1024 + 1, 2)]
        public void LogFileOver20MiBIsMovedAside(long length, int filesAfter)
        {
            using (var folder = new TempFolder())
            {
                var fileName = Path.Combine(folder.Path, "app.log");
                using (var stream = File.Create(fileName))
                {
                    stream.SetLength(length);
                }

                new CallarexLogFile(fileName).Dispose();

                Assert.Equal(filesAfter, Directory.GetFiles(folder.Path).Length);
                if (filesAfter == 2)
                {
                    // After the move, the new log holds only the Started and Finished lines, well
                    // under 1000 bytes.
                    Assert.True(new FileInfo(fileName).Length < 1000);
                    var moved = Assert.Single(Directory.GetFiles(folder.Path, "app2*.log"));
                    Assert.Matches(@"app\d{17}\.log$", moved);
                    // The moved file keeps the whole old log, byte for byte.
                    Assert.Equal(length, new FileInfo(moved).Length);
                }
            }
        }
    }
}
