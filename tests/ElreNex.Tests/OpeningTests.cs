/*
 * Exercises opening system and company connections from a folder set up by OperaData. It covers
 * the data path lookup by company id and the generated connection string. It checks the argument
 * errors for blank, unknown or missing companies and folders, and the obsolete Connect methods
 * that report failure in a details object. It also covers the session settings that hide or show
 * deleted rows.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace ElreNex.Tests
{
    public class OpeningTests
    {
        [Fact]
        public void OpensTheSystemDataAndFindsTheCompanyFolder()
        {
            using (var data = new OperaData())
            using (OleDbConnection system = data.Opera.GetOperaSystemConnection())
            {
                system.Open();
                // OperaDataPath gives the company's data path padded to 254 characters, and an
                // empty string for an unknown id.
                Assert.Equal(data.DataPath.PadRight(254), Callarex.OperaDataPath("Z", data.Opera));
                Assert.Equal("", Callarex.OperaDataPath("Q", data.Opera));
                // The connection string names the company's Comp_Z.dbc container inside its data
                // folder, using the vfpoledb provider.
                Assert.Equal("Provider=vfpoledb.1;Data Source=" + Path.Combine(data.DataPath, "Comp_Z.dbc") + ";Null=No", data.Opera.GetConnectionString("Z"));
            }
        }

        [Fact]
        public void AnUnknownCompanyOrAMissingFolderIsRefused()
        {
            using (var data = new OperaData())
            {
                var missing = Path.Combine(data.SystemPath, "missing");
                Assert.Equal("Opera Company Id Q not found.", Assert.Throws<ArgumentException>(() => data.Opera.GetOperaDataConnection("Q")).Message);
                // When a data path is passed in, that path is the one checked, and the message
                // names it.
                Assert.Equal("Opera Data Path " + missing + " does not exist.", Assert.Throws<ArgumentException>(() => data.Opera.GetOperaDataConnection("Z", missing)).Message);
                Assert.Throws<ArgumentNullException>(() => data.Opera.GetOperaDataConnection(null));
                Assert.Equal("Opera System folder not found.", Assert.Throws<ArgumentException>(() => new OperaConnection(missing)).Message);

                // Registers company Y at the folder and then deletes the folder, so the path
                // stored for Y is found missing when connecting.
                Opera.OperaSetup.CreateCompany(data.SystemPath, "Y", missing);
                Directory.Delete(missing, true);
                Assert.Equal("Opera Data Path " + missing + " does not exist.", Assert.Throws<ArgumentException>(() => data.Opera.GetOperaDataConnection("Y")).Message);
            }
        }

        [Fact]
        public void ObsoleteConnectMethodsReportTheirFailureReasons()
        {
            using (var data = new OperaData())
            {
                var missing = Path.Combine(data.SystemPath, "missing");
                using (OperaConnectionDetails system = data.Opera.ConnectToOperaSystem())
                using (OperaConnectionDetails company = data.Opera.ConnectToOperaData("Z"))
                {
                    Assert.True(system.Success);
                    system.Conn.Open();
                    Assert.True(company.Success);
                    company.Conn.Open();
                    Assert.Null(company.FailureReason);
                }
                // These methods return a failure reason instead of throwing, unlike
                // GetOperaDataConnection above.
                Assert.Equal("Opera Company Id is blank.", data.Opera.ConnectToOperaData(" ").FailureReason);
                Assert.Equal("Opera Company Id Q not found.", data.Opera.ConnectToOperaData("Q").FailureReason);
                var details = data.Opera.ConnectToOperaData("Z", missing);
                Assert.False(details.Success);
                Assert.Equal("Opera Data Path " + missing + " does not exist.", details.FailureReason);

                // A connection kept by the caller stays open when its details are collected.
                OleDbConnection kept = OpenSystemConnection(data.Opera);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.Equal(1m, OperaData.Scalar(kept, "SELECT COUNT(*) FROM seqco"));
                kept.Dispose();
            }
        }

        /// <summary>
        /// NoInlining keeps the details object inside this frame, so no reference to it survives on
        /// the caller's stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static OleDbConnection OpenSystemConnection(OperaConnection opera)
        {
            OleDbConnection conn = opera.ConnectToOperaSystem().Conn;
            conn.Open();
            return conn;
        }

        [Fact]
        public void SessionSettingsShowOrHideDeletedRecords()
        {
            using (var data = new OperaData())
            {
                // The row is inserted with _deleted set: after SetDeletedOn, CustomerExists does
                // not find it, and after SetDeletedOff it does.
                data.Execute("INSERT INTO sname (sn_account,_deleted) VALUES (?,?)", "GONE", true);
                Callarex.SetNullOff(data.Connection);
                Callarex.SetDeletedOn(data.Connection);
                Assert.False(OperaSalesFunctions.CustomerExists("GONE", data.Connection));
                Callarex.SetDeletedOff(data.Connection);
                Assert.True(OperaSalesFunctions.CustomerExists("GONE", data.Connection));
            }
        }
    }
}
