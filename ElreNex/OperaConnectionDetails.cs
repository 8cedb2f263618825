/*
 * Holds the result of trying to open an OLE DB connection: either a connection or a failure
 * reason. Success is true exactly when a connection was supplied. Disposing it disposes the held
 * connection, and only the first call has any effect.
 */
using System;
using System.Data.OleDb;

namespace ElreNex
{
	public class OperaConnectionDetails : IDisposable
	{
        private bool _disposedValue;

        public OperaConnectionDetails() : this(null, null) { }
		~OperaConnectionDetails()
        {
            Dispose(false);
        }
		public OperaConnectionDetails(OleDbConnection conn) : this(conn, null) { }
        public OperaConnectionDetails(string failureReason) : this(null, failureReason) { }
        public OperaConnectionDetails(OleDbConnection conn, string failureReason)
		{
            Conn = conn;
            FailureReason = failureReason;
            // Success depends only on conn, so a failure reason passed along with a connection
            // still yields true.
            Success = conn != null;
		}

        public OleDbConnection Conn { get; private set; }
        public string FailureReason { get; private set; }
        public bool Success { get; private set; }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue) return;

            // The finalizer leaves the connection alone, as the caller may still hold it.
            if (disposing) Conn?.Dispose();

            _disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
