/*
 * Runs CallarexService.dll under dotnet as a child process for one test and keeps each
 * IsProductSupported line it prints. The constructor blocks until the process prints a line
 * starting "Listening", so requests are only sent once it is up. Requests returns a snapshot of
 * the lines seen, and Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ElreNex.Tests
{
    /// <summary>
    /// The licence service stand-in (stubs/CallarexService) run as a process for one test, with the
    /// requests it has seen.
    /// </summary>
    public sealed class LicenceService : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Locked on itself, because output events arrive on a reader thread while a test reads
        /// Requests.
        /// </summary>
        private readonly List<string> _requests = new List<string>();

        public LicenceService()
        {
            var listening = new ManualResetEventSlim();
            _process = new Process { StartInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "CallarexService.dll")) { RedirectStandardOutput = true } };
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (_requests)
                {
                    if (e.Data?.StartsWith("IsProductSupported ") == true) _requests.Add(e.Data);
                }
                if (e.Data?.StartsWith("Listening") == true) listening.Set();
            };
            _process.Start();
            _process.BeginOutputReadLine();
            // Output reading has to start before this wait, or the Listening line would never
            // raise the event; 30 seconds without it throws.
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
            {
                throw new InvalidOperationException("The licence service stand-in did not start.");
            }
        }

        public string[] Requests
        {
            get
            {
                // Gives the reader thread up to two seconds to deliver a first request, since the
                // output can lag the call that caused it; on timeout an empty array comes back.
                SpinWait.SpinUntil(() => { lock (_requests) return _requests.Count > 0; }, TimeSpan.FromSeconds(2));
                lock (_requests) return _requests.ToArray();
            }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
