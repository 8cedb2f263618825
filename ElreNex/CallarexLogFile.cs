/*
 * Appends timestamped messages to a log file and echoes each one to the console, bracketing a
 * session with a start line (calling assembly's product name and version) and a finish line on
 * Dispose. A file already over the size limit when opened is renamed with a timestamp suffix and a
 * fresh file started. The parameterless constructor opens no file, so messages then reach only the
 * console.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace ElreNex
{
    public class CallarexLogFile : IDisposable
    {

        private readonly string _productName;
        private readonly string _productVersion;
        private readonly StreamWriter _logFile;
        /// <summary>
        /// 20 * 1024 * 1024 = 20,971,520 bytes; checked only when the constructor opens the file,
        /// not as later writes grow it.
        /// </summary>
        private const int _maxLogFileSize = 20 * 1024 * 1024;
        private bool _disposed;

        public CallarexLogFile()
        {

        }

        public CallarexLogFile(string fileName)
        {
            // Version info comes from the assembly whose code called this constructor.
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location);
            _productName = versionInfo.ProductName;
            _productVersion = versionInfo.FileVersion;

            var pathName = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(pathName) && !Directory.Exists(pathName))
            {
                Directory.CreateDirectory(pathName);
            }

            _logFile = new StreamWriter(fileName, true);
            // The writer appends, so Length is the size the file already had.
            if (_logFile.BaseStream.Length > _maxLogFileSize)
            {
                // The writer holds the file open, so it must close before the move.
                _logFile.Close();
                // For example, logs\app.log becomes logs\app plus a 17-digit local timestamp plus
                // .log.
                string destinationFile = Path.Combine(pathName ?? string.Empty, Path.GetFileNameWithoutExtension(fileName) + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + Path.GetExtension(fileName));
                File.Move(fileName, destinationFile);
                _logFile = new StreamWriter(fileName, true);
            }

            UpdateLog("Started " + _productName + " [Version " + _productVersion + "]");
        }

        [Localizable(false)]
        public void UpdateLog(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            message = message.Trim();
            // The file line gets the current culture's date format; the console line has no
            // timestamp.
            _logFile?.WriteLine($"{DateTime.Now} {message}");
            Console.WriteLine(message);
        }

        ~CallarexLogFile()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false and writes nothing; a second Dispose does nothing.
            if (disposing && _logFile != null && !_disposed)
            {
                UpdateLog("Finished " + _productName);
                _logFile.WriteLine("");
                _logFile.Close();
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
