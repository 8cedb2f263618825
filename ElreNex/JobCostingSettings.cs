/*
 * Reads the current year and period and the phase and period-number flags from jparm into
 * properties; the parameterless constructor leaves them at their defaults.
 */
using System.Data.OleDb;

namespace ElreNex
{
    public class JobCostingSettings
    {
        public int CurrentYear { get; set; }
        public int CurrentPeriod { get; set; }
        public bool UsePhases { get; set; }
        public bool UsePeriodNumbers { get; set; }

        public JobCostingSettings()
        {

        }

        public JobCostingSettings(OleDbConnection conn)
        {
            using (OleDbCommand command = new OleDbCommand(
                @"SELECT jp_year,jp_tperiod,jp_phase,jp_useper FROM jparm", conn))
            {
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // With several rows the last one wins; with none, every property stays 0
                        // or false.
                        while (reader.Read())
                        {
                            CurrentYear = (int)reader.GetDecimal(reader.GetOrdinal("jp_year"));
                            CurrentPeriod = (int)reader.GetDecimal(reader.GetOrdinal("jp_tperiod"));
                            UsePhases = reader.GetBoolean(reader.GetOrdinal("jp_phase"));
                            UsePeriodNumbers = reader.GetBoolean(reader.GetOrdinal("jp_useper"));
                        }
                    }
                }
            }
        }
    }
}
