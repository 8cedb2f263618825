/*
 * Base for licence-checked contexts that keep open OLE DB connections to the system database and,
 * when a company id is given, to that company's data database. The parameterless constructor
 * checks the licence for the subclass's ProductCode and then opens the system connection. The
 * company constructor runs it first and then opens the data connection. Dispose closes both
 * connections.
 */
using System;
using System.Data.OleDb;

namespace ElreNex
{
	public abstract class OperaContext : IDisposable
	{
        private bool _disposed;
        private readonly OperaConnection _opera;
        private readonly OleDbConnection _operaData;
        private readonly OleDbConnection _operaSystem;

        protected static readonly DateTime BlankDate = new DateTime(1899, 12, 30);
        protected abstract string ProductCode { get; }

        public string CompanyId { get; set; }
        public OperaConnection Opera => _opera;
        public OleDbConnection OperaData => _operaData;
        public OleDbConnection OperaSystem => _operaSystem;
        public string FailureReason { get; set; }

		protected OperaContext()
		{
			// ProductCode is read from the base constructor before any subclass constructor body
			// runs, so it must not depend on state set there.
			if ((int)CallarexLicensing.CheckLicence(ProductCode, true) != 0)
                throw new InvalidLicenceException();

			_opera = new OperaConnection();
			_operaSystem = _opera.GetOperaSystemConnection();
			_operaSystem.Open();
            Callarex.SetNullOff(_operaSystem);
		}

		protected OperaContext(string companyId) : this()
		{
			CompanyId = companyId;
			try
			{
				_operaData = _opera.GetOperaDataConnection(CompanyId);
				_operaData.Open();
				Callarex.SetNullOff(_operaData);
			}
			catch
			{
				// The caller gets no object to dispose, so the system connection is closed here.
				_operaSystem.Dispose();
				throw;
			}
		}

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                _operaSystem?.Dispose();
                _operaData?.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
