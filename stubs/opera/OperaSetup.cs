// Stands in for Opera's own set-up: writes an Opera system folder (System.DBC, with a seqco row for
// each company) and a company folder (Comp_<id>.DBC) from system.sql and company.sql, as the
// database containers of the VFP OLE DB stand-in in stubs/System.Data.OleDb.
using System.Data.OleDb;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Opera
{
    public static class OperaSetup
    {
        public static void CreateSystem(string systemPath)
        {
            Create(Path.Combine(systemPath, "System.DBC"), "system.sql");
        }

        public static void CreateCompany(string systemPath, string companyId, string dataPath)
        {
            Create(Path.Combine(dataPath, "Comp_" + companyId + ".DBC"), "company.sql");
            using (var conn = new OleDbConnection("Data Source=" + Path.Combine(systemPath, "System.DBC")))
            using (var command = new OleDbCommand("INSERT INTO seqco (co_code,co_subdir) VALUES (?,?)", conn))
            {
                conn.Open();
                command.Parameters.Add(new OleDbParameter("@CompanyId", companyId));
                command.Parameters.Add(new OleDbParameter("@SubDir", dataPath));
                command.ExecuteNonQuery();
            }
        }

        private static void Create(string file, string script)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString()))
            using (var reader = new StreamReader(typeof(OperaSetup).Assembly.GetManifestResourceStream(script)))
            using (SqliteCommand command = conn.CreateCommand())
            {
                conn.Open();
                command.CommandText = "BEGIN;" + reader.ReadToEnd() + "COMMIT;";
                command.ExecuteNonQuery();
            }
        }
    }
}
