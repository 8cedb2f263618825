using System;
using System.Data;
using System.Data.OleDb;

namespace ElreNex
{
	/// <summary>
	/// Class to hold Job Line detail information.
	/// </summary>
	public class JobDetail
	{
		/// <summary>
		/// Description
		/// </summary>
		public string Description { get; private set; }
		/// <summary>
		/// Cost Type
		/// </summary>
		public int CostType { get; private set; }
		/// <summary>
		/// Sales Analysis Code
		/// </summary>
		public string SalesCode { get; private set; }
		/// <summary>
		/// Purchase Analysis Code
		/// </summary>
		public string PurchaseCode { get; private set; }
		/// <summary>
		/// Job Line Category
		/// </summary>
		public string Line { get; private set; }
		/// <summary>
		/// Labour Rate Band
		/// </summary>
		public int Rate { get; private set; }
		/// <summary>
		/// Job Profile
		/// </summary>
		public string Profile { get; private set; }
		/// <summary>
		/// Job Line Detail unique Id
		/// </summary>
		public int Id { get; private set; }

		/// <summary>
		/// Cost Rate
		/// </summary>
		public decimal CstUnit { get; private set; }

		/// <summary>
		/// Overhead Amount
		/// </summary>
		public decimal OverheadAmount { get; private set; }

		/// <summary>
		/// Overhead Multiply or Percentage
		/// true=multiply
		/// false=percentage
		/// </summary>
		public bool OverheadMultiply { get; private set; }

		/// <summary>
		/// Percentage Overheads
		/// </summary>
		public decimal OverheadPercentage { get; private set; }

		/// <summary>
		/// Costing Factor
		/// </summary>
		public int Factor { get; private set; }

		/// <summary>
		/// Costing decimal places
		/// </summary>
		public int FactDps { get; private set; }

		/// <summary>
		/// Class the hold Job Line detail.
		/// </summary>
		public JobDetail()
		{
		}

		/// <summary>
		/// Class the hold Job Line detail.
		/// </summary>
		/// <param name="job">Job code</param>
		/// <param name="phase">Phase code</param>
		/// <param name="costCode">Cost Graph Code</param>
		/// <param name="tran">OLE DB transaction</param>
		public JobDetail(string job, string phase, string costCode, OleDbTransaction tran)
		{
			// The command runs on the transaction's own connection, which must already be open.
			if (tran == null)
			{
				throw new ArgumentNullException(nameof(tran));
			}

			// The two joins need a jccode row for the cost code and a jccost row for the same cost
			// code and rate band, so a line with either missing returns no rows and the properties
			// keep their defaults.
			const string sql = "SELECT jd_line,jd_rate,jd_profile,jcline.id,\r\n" +
							   "ja_desc,ja_csttype,ja_scode,ja_pcode,ja_factor,ja_factdps,jo_cstunit,jo_ohval,jo_ohmult,jo_ohperc \r\n" +
							   "FROM jcline \r\n" +
							   "INNER JOIN jccode ON jcline.jd_ccode=jccode.ja_ccode \r\n" +
							   "INNER JOIN jccost ON jcline.jd_ccode=jccost.jo_ccode .AND. jcline.jd_rate=jccost.jo_rate \r\n" +
							   "WHERE jd_cstdoc+jd_phase=? .AND. jd_ccode=?";

			using (OleDbCommand command = new OleDbCommand(sql, tran.Connection, tran))
			{
				// The cost document field is padded to 10 characters and the phase to 3, so the
				// 13-character value matches the concatenated jd_cstdoc+jd_phase key; e.g. job
				// "J1" and phase "A" give "J1" plus 8 spaces, then "A" plus 2 spaces. Longer
				// inputs are not cut and will not match.
				string jobPhase = string.Format("{0,-10}{1,-3}", job, phase);

				command.Parameters.Add("@JobPhase",
							  OleDbType.VarChar,
							  13).Value = jobPhase;

				command.Parameters.Add("@CostCode",
							  OleDbType.VarChar,
							  16).Value = costCode;

				using (OleDbDataReader reader = command.ExecuteReader())
				{
					if (reader.HasRows)
					{
						// Each row overwrites every property, so if several rows match, the values
						// come from the last row read.
						while (reader.Read())
						{
							// Numeric fields arrive as decimals and are converted to int, which
							// rounds any fraction and throws OverflowException outside the int
							// range.
							CostType = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("ja_csttype")));
							Description = reader.GetString(reader.GetOrdinal("ja_desc"));
							SalesCode = reader.GetString(reader.GetOrdinal("ja_scode"));
							PurchaseCode = reader.GetString(reader.GetOrdinal("ja_pcode"));
							Line = reader.GetString(reader.GetOrdinal("jd_line"));
							Rate = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("jd_rate")));
							Profile = reader.GetString(reader.GetOrdinal("jd_profile"));
							Id = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("id")));
							CstUnit = reader.GetDecimal(reader.GetOrdinal("jo_cstunit"));
							OverheadAmount = reader.GetDecimal(reader.GetOrdinal("jo_ohval"));
							OverheadMultiply = reader.GetBoolean(reader.GetOrdinal("jo_ohmult"));
							OverheadPercentage = reader.GetDecimal(reader.GetOrdinal("jo_ohperc"));
							Factor = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("ja_factor")));
							FactDps = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("ja_factdps")));
						}
					}
				}
			}
		}

		/// <summary>
		/// Class the hold Job Line detail.
		/// </summary>
		/// <param name="jobLineId">Job Line Id</param>
		/// <param name="tran">OLE DB transaction</param>
		public JobDetail(decimal jobLineId, OleDbTransaction tran)
		{
			if (tran == null)
			{
				throw new ArgumentNullException(nameof(tran));
			}

			// Same joins as the job and phase lookup, filtered on the line's unique id.
			const string sql = "SELECT jd_line,jd_rate,jd_profile,jcline.id,\r\n" +
							   "ja_desc,ja_csttype,ja_scode,ja_pcode,ja_factor,ja_factdps,jo_cstunit,jo_ohval,jo_ohmult,jo_ohperc \r\n" +
							   "FROM jcline \r\n" +
							   "INNER JOIN jccode ON jcline.jd_ccode=jccode.ja_ccode \r\n" +
							   "INNER JOIN jccost ON jcline.jd_ccode=jccost.jo_ccode .AND. jcline.jd_rate=jccost.jo_rate \r\n" +
							   "WHERE id=?";

			using (OleDbCommand command = new OleDbCommand(sql, tran.Connection, tran))
			{
				command.Parameters.Add("@JobLineId",
							  OleDbType.Decimal).Value = jobLineId;

				using (OleDbDataReader reader = command.ExecuteReader())
				{
					// When no row matches, the object is left with nulls, zeros and false rather
					// than raising an error.
					if (reader.HasRows)
					{
						while (reader.Read())
						{
							CostType = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("ja_csttype")));
							Description = reader.GetString(reader.GetOrdinal("ja_desc"));
							SalesCode = reader.GetString(reader.GetOrdinal("ja_scode"));
							PurchaseCode = reader.GetString(reader.GetOrdinal("ja_pcode"));
							Line = reader.GetString(reader.GetOrdinal("jd_line"));
							Rate = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("jd_rate")));
							Profile = reader.GetString(reader.GetOrdinal("jd_profile"));
							Id = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("id")));
							CstUnit = reader.GetDecimal(reader.GetOrdinal("jo_cstunit"));
							OverheadAmount = reader.GetDecimal(reader.GetOrdinal("jo_ohval"));
							OverheadMultiply = reader.GetBoolean(reader.GetOrdinal("jo_ohmult"));
							OverheadPercentage = reader.GetDecimal(reader.GetOrdinal("jo_ohperc"));
							Factor = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("ja_factor")));
							FactDps = Convert.ToInt32(reader.GetDecimal(reader.GetOrdinal("ja_factdps")));
						}
					}
				}
			}
		}
	}
}
