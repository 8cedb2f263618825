using System;
using System.Data.OleDb;
using System.IO;
using Opera;

namespace ElreNex.Tests
{
    /// <summary>
    /// An Opera system folder with company Z in a data folder of its own, set up from stubs/opera,
    /// and the company's data connection opened as a caller opens it.
    /// </summary>
    public sealed class OperaData : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();

        public OperaData()
        {
            SystemPath = Path.Combine(_folder.Path, "System");
            DataPath = Path.Combine(_folder.Path, "Z");
            OperaSetup.CreateSystem(SystemPath);
            OperaSetup.CreateCompany(SystemPath, "Z", DataPath);
            Opera = new OperaConnection(SystemPath);
            Connection = Opera.GetOperaDataConnection("Z");
            Connection.Open();
            Callarex.SetNullOff(Connection);
        }

        public string SystemPath { get; }
        public string DataPath { get; }
        public OperaConnection Opera { get; }
        public OleDbConnection Connection { get; }

        /// <summary>
        /// Runs SQL on the data connection, its ? markers taking the values in turn.
        /// </summary>
        public int Execute(string sql, params object[] values)
        {
            using (var command = new OleDbCommand(sql, Connection))
            {
                foreach (object value in values)
                {
                    command.Parameters.Add(new OleDbParameter("?", value));
                }
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first field of the first row the SQL reads, its ? markers taking the values in turn.
        /// </summary>
        public object Scalar(string sql, params object[] values)
        {
            return Scalar(Connection, sql, values);
        }

        public static object Scalar(OleDbConnection conn, string sql, params object[] values)
        {
            using (var command = new OleDbCommand(sql, conn))
            {
                foreach (object value in values)
                {
                    command.Parameters.Add(new OleDbParameter("?", value));
                }
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            Connection.Dispose();
            _folder.Dispose();
        }
    }
}
