/*
 * Database-backed tests for the job costing helpers in Callarex: job/phase validation, cost code
 * details and checks, settings, and nominal projects and departments. WithJobData seeds one shared
 * job set that most tests build on. The JobDetail tests join its header, cost code, cost and line
 * rows. The nominal tests seed their own accounts and check which project or department a line
 * gets.
 */
using System;
using Xunit;
using static ElreNex.Callarex;

namespace ElreNex.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Seeds job J1/01 and job J2, which has a blank phase and a completion date. It adds cost
        /// codes LAB (type 1), MAT (type 3, with a stock reference) and REV (type 12). Only LAB
        /// gets costs and a job line. The caller owns and disposes the returned data.
        /// </summary>
        static OperaData WithJobData()
        {
            var data = new OperaData();
            data.Execute("INSERT INTO jchead (jh_cstdoc,jh_phase,jh_desc) VALUES (?,?,?)", "J1", "01", "Fit out");
            data.Execute("INSERT INTO jchead (jh_cstdoc,jh_phase,jh_cmdate) VALUES (?,?,?)", "J2", "", new DateTime(2025, 6, 30));
            data.Execute("INSERT INTO jccode (ja_ccode,ja_desc,ja_csttype,ja_stref,ja_scode,ja_pcode,ja_factor,ja_factdps) VALUES (?,?,?,?,?,?,?,?)", "LAB", "Labour", 1, "", "SC1", "PC1", 100, 2);
            data.Execute("INSERT INTO jccode (ja_ccode,ja_csttype,ja_stref) VALUES (?,?,?)", "MAT", 3, "WIDGET");
            data.Execute("INSERT INTO jccode (ja_ccode,ja_csttype) VALUES (?,?)", "REV", 12);
            data.Execute("INSERT INTO jccost (jo_ccode,jo_rate,jo_cstunit,jo_ohval,jo_ohmult,jo_ohperc) VALUES (?,?,?,?,?,?)", "LAB", 1, 25m, 1.5m, true, 10m);
            data.Execute("INSERT INTO jcline (jd_cstdoc,jd_phase,jd_ccode,jd_line,jd_rate,jd_profile) VALUES (?,?,?,?,?,?)", "J1", "01", "LAB", "L", 1, "STD");
            return data;
        }

        [Fact]
        public void IsJobValidChecksTheJobPhaseAndItsCompletion()
        {
            using (var data = WithJobData())
            {
                Assert.Equal("", IsJobValid("J1", "01", data.Connection, JobChecks.NotCompleted));
                // J2 counts as completed because jh_cmdate is set.
                Assert.Equal("Job/Phase J2 is completed.", IsJobValid("J2", "", data.Connection, JobChecks.NotCompleted));
                Assert.Equal("", IsJobValid("J2", "", data.Connection, JobChecks.None));
                Assert.Equal("Job/Phase J1/02 not found.", IsJobValid("J1", "02", data.Connection, JobChecks.None));
                Assert.Equal("Job Code is blank.", IsJobValid(" ", "01", data.Connection, JobChecks.None));
                using (var tran = data.Connection.BeginTransaction())
                {
                    // A null phase behaves like the blank one J2 was stored with.
                    Assert.Equal("Job/Phase J2 is completed.", IsJobValid("J2", null, tran, JobChecks.NotCompleted));
                    Assert.Equal("Fit out", JobDescription("J1", "01", tran).Trim());
                    // A missing job/phase gives an empty description.
                    Assert.Equal("", JobDescription("J1", "02", tran));
                }
            }
        }

        [Fact]
        public void JobDetailByJobPhaseAndCostCodeOrById()
        {
            using (var data = WithJobData())
            using (var tran = data.Connection.BeginTransaction())
            {
                // The values come from the job line, the LAB cost code and its cost row; the Id of
                // 1 is the single seeded line.
                var line = new JobDetail("J1", "01", "LAB", tran);
                Assert.Equal("Labour", line.Description.Trim());
                Assert.Equal(1, line.CostType);
                Assert.Equal("SC1", line.SalesCode.Trim());
                Assert.Equal(25m, line.CstUnit);
                Assert.True(line.OverheadMultiply);
                Assert.Equal(10m, line.OverheadPercentage);
                Assert.Equal(100, line.Factor);
                Assert.Equal(1, line.Id);

                var byId = new JobDetail(line.Id, tran);
                Assert.Equal(line.Description, byId.Description);
                Assert.Equal("STD", byId.Profile.Trim());
                // MAT has no job line for J1/01, so the properties stay unset.
                Assert.Null(new JobDetail("J1", "01", "MAT", tran).Description);
                Assert.Null(new JobDetail(99m, tran).Description);
            }
        }

        /// <summary>
        /// Type 1 passes only as a cost and type 12 only as revenue, while type 3 passes both. MAT
        /// fails StockReferenceBlank because of WIDGET.
        /// </summary>
        [Theory]
        [InlineData("LAB", CostingCostCodeChecks.IsCostType | CostingCostCodeChecks.StockReferenceBlank, "")]
        [InlineData("LAB", CostingCostCodeChecks.IsRevenueType, "Cost Code LAB is not valid for Revenue.")]
        [InlineData("MAT", CostingCostCodeChecks.IsCostType | CostingCostCodeChecks.IsRevenueType, "")]
        [InlineData("MAT", CostingCostCodeChecks.StockReferenceBlank, "Cost Code MAT does not have a blank Stock Reference.")]
        [InlineData("REV", CostingCostCodeChecks.IsCostType, "Cost Code REV is not valid for Costs.")]
        [InlineData("REV", CostingCostCodeChecks.IsRevenueType, "")]
        [InlineData("XXX", CostingCostCodeChecks.None, "Cost Code XXX not found.")]
        [InlineData("", CostingCostCodeChecks.None, "Cost Code is blank.")]
        public void IsCostingCostCodeValidChecksTheCostType(string costCode, CostingCostCodeChecks checks, string expected)
        {
            using (var data = WithJobData())
            {
                Assert.Equal(expected, IsCostingCostCodeValid(costCode, data.Connection, checks));
            }
        }

        [Fact]
        public void JobCostingSettingsAreRead()
        {
            using (var data = new OperaData())
            {
                data.Execute("INSERT INTO jparm (jp_year,jp_tperiod,jp_phase,jp_useper) VALUES (?,?,?,?)", 2026, 4, true, false);
                var settings = new JobCostingSettings(data.Connection);
                Assert.Equal(2026, settings.CurrentYear);
                Assert.Equal(4, settings.CurrentPeriod);
                Assert.True(settings.UsePhases);
                Assert.False(settings.UsePeriodNumbers);
            }
        }

        [Fact]
        public void NominalProjectsAndDepartments()
        {
            using (var data = new OperaData())
            {
                data.Execute("INSERT INTO nproj (nr_project) VALUES (?)", "P1");
                data.Execute("INSERT INTO njob (no_job) VALUES (?)", "D1");
                // Account 4000 stores 2 in both allow columns and names P1 and D1. Account 5000
                // stores 1 in both.
                data.Execute("INSERT INTO nacnt (na_acnt,na_cntr,na_allwprj,na_project,na_allwjob,na_job) VALUES (?,?,?,?,?,?)", "4000", "CC1", 2, "P1", 2, "D1");
                data.Execute("INSERT INTO nacnt (na_acnt,na_cntr,na_allwprj,na_allwjob) VALUES (?,?,?,?)", "5000", "CC1", 1, 1);

                Assert.Equal("", IsNominalProjectValid("P1", data.Connection));
                Assert.Equal("Nominal Project P2 not found.", IsNominalProjectValid("P2", data.Connection));
                Assert.Equal("Nominal Project is blank.", IsNominalProjectValid("", data.Connection));
                Assert.Equal("", IsNominalJobValid("D1", data.Connection));
                Assert.Equal("Nominal Department D2 not found.", IsNominalJobValid("D2", data.Connection));
                Assert.Equal("Nominal Department is blank.", IsNominalJobValid(" ", data.Connection));

                // The key is the account padded to 8 plus the centre padded to 4. For 4000, a
                // blank project takes the stored default padded to 8, and a given one is kept.
                Assert.Equal("P1      ", GetLineProject("4000    CC1 ", "", true, data.Connection));
                Assert.Equal("P9", GetLineProject("4000    CC1 ", "P9", true, data.Connection));
                // Account 5000, a false flag or an unknown account all give an empty project, even
                // when P9 is passed.
                Assert.Equal("", GetLineProject("5000    CC1 ", "P9", true, data.Connection));
                Assert.Equal("", GetLineProject("4000    CC1 ", "P9", false, data.Connection));
                Assert.Equal("", GetLineProject("9999    CC1 ", "P9", true, data.Connection));
                Assert.Equal("D1      ", GetLineDepartment("4000    CC1 ", "", true, data.Connection));
                Assert.Equal("", GetLineDepartment("5000    CC1 ", "D9", true, data.Connection));
                using (var tran = data.Connection.BeginTransaction())
                {
                    Assert.Equal("", IsNominalProjectValid("P1", tran));
                    Assert.Equal("", IsNominalJobValid("D1", tran));
                    Assert.Equal("P9", GetLineProject("4000    CC1 ", "P9", true, tran));
                    Assert.Equal("D9", GetLineDepartment("4000    CC1 ", "D9", true, tran));
                }
            }
        }
    }
}
