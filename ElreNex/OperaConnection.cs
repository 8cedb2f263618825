using System;
using System.Data.OleDb;
using System.IO;
using System.Resources;
using Microsoft.Win32;

namespace ElreNex
{
	/// <summary>
	/// Opera connection class.
	/// </summary>
	public class OperaConnection
	{
		private string _operaIniPath;

		/// <summary>
		/// Get the Opera System path.
		/// </summary>
		public string SystemPath { get; private set; }

		/// <summary>
		/// Is Opera 3 Client Installed
		/// </summary>
		public bool Opera3 { get; private set; }

		/// <summary>
		/// Gets the Images path.
		/// </summary>
		public string PdfImagesFolder { get; private set; }

		/// <summary>
		/// Main OperaConnection Construction method.
		/// It checks the registry to find the native Opera
		/// Client installation, and then checks the Opera.ini
		/// file to read other settings.
		/// </summary>
		public OperaConnection() :
			this(null)
		{
		}

		/// <summary>
		/// Main OperaConnection Construction method.
		/// It checks the registry to find the native Opera
		/// Client installation, and then checks the Opera.ini
		/// file to read other settings.
		/// Note: that if 'operaSystemPath' is passed in then
		/// the OperaConnection class returned will not contain
		/// all the settings that would normally be returned from
		/// the Opera.ini file.
		/// </summary>
		/// <param name="operaSystemPath"></param>
		public OperaConnection(string operaSystemPath)
		{
			// Used only to build localised exception messages below.
			ResourceManager rm = new ResourceManager(typeof(Properties.Resources));

			// A supplied path skips the registry and ini lookups entirely, so PdfImagesFolder
			// stays null in that case.
			if (string.IsNullOrWhiteSpace(operaSystemPath))
			{
				if (ReadRegistry())
				{
					// Read the path to the Opera system files from the Opera.ini config file
					SystemPath = Callarex.ReadIniValue(
						_operaIniPath,
						"Settings", // Section
						"System Dir");

					// Read the Pdf Images path from the Opera.ini config file
					PdfImagesFolder = Callarex.ReadIniValue(
						_operaIniPath,
						"Settings",
						"PDF Images Dir");
				}
			}
			else
			{
				SystemPath = operaSystemPath;
			}

			// Both an unfound client and a blank System Dir in the ini end up here.
			if (string.IsNullOrWhiteSpace(SystemPath))
			{
				throw new ArgumentException(rm.GetStringInvariant("OperaClientNotInstalled"));
			}

			if (!Directory.Exists(SystemPath))
			{
				throw new ArgumentException(rm.GetStringInvariant("FolderNotFound", "Opera System"));
			}
		}

		#region READ REGISTRY

		/// <summary>
		/// Read the registry to get settings.
		/// </summary>
		/// <returns></returns>
		private bool ReadRegistry()
		{
			bool result = false;

			// For a 32-bit application running on a 64-bit operating system, the 32-bit registry view is
			// used by default. 
			string operaKey = @"Software\Pegasus\O3 Client VFP\System";

			// The 32-bit registry view is forced so the same keys are found whether this process
			// runs as 32-bit or 64-bit.
			using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				RegistryKey operaSubKey = hklm.OpenSubKey(operaKey);
				// The O3 client key is tried first and the older client key only when it is
				// absent; Opera3 records which one was found.
				if (operaSubKey == null)
				{
					operaKey = @"Software\Pegasus\Client VFP\System";
					operaSubKey = hklm.OpenSubKey(operaKey);
					Opera3 = false;
				}
				else
				{
					Opera3 = true;
				}

				if (operaSubKey != null)
				{
					// If PathToClientStatic is missing, GetValue returns null and ToString throws
					// NullReferenceException.
					string appPath = operaSubKey.GetValue("PathToClientStatic").ToString();
					// The folder containing opera.ini, not the system data path.
					string appIniFolder = Callarex.ReadIniValue(
						Path.Combine(appPath, "AppPath.ini"),
						"Paths",
						"AppINI Dir");

					// Only the ini path is stored here; the constructor reads SystemPath and
					// PdfImagesFolder from it afterwards.
					_operaIniPath = Path.Combine(appIniFolder, "opera.ini");
					result = true;
				}

				operaSubKey?.Dispose();
			}
			return result;
		}

		#endregion

		private static string GetSystemConnectionString(string systemPath)
		{
			OleDbConnectionStringBuilder connectionString = new OleDbConnectionStringBuilder();
			connectionString.Provider = "vfpoledb.1";
			connectionString.DataSource = Path.Combine(systemPath, "System.dbc");
			// "Null=No" sets the provider's null handling, matching what the reader code expects
			// when it calls GetString and GetDecimal without null checks.
			connectionString.Add("Null", "No");

			return connectionString.ConnectionString;
		}

		/// <summary>
		/// Gets the connection string to the specified Opera Data.
		/// </summary>
		/// <param name="companyCode">Opera Company Code</param>
		/// <returns></returns>
		public string GetConnectionString(string companyCode)
		{
			return GetConnectionString(
				GetOperaDataPath(companyCode),
				companyCode);
		}

		private static string GetConnectionString(string dataPath, string companyCode)
		{
			OleDbConnectionStringBuilder connectionString = new OleDbConnectionStringBuilder();
			connectionString.Provider = "vfpoledb.1";
			// Company data lives in a container named from the code, e.g. code "Z" gives
			// Comp_Z.dbc inside the data path.
			connectionString.DataSource = Path.Combine(dataPath, "Comp_" + companyCode + ".dbc");
			connectionString.Add("Null", "No");

			return connectionString.ConnectionString;
		}

		/// <summary>
		/// Get the Opera System Data Path.
		/// </summary>
		/// <param name="companyId">Opera Company Code</param>
		private string GetOperaDataPath(string companyId)
		{
			string result = string.Empty;

			if (companyId == null)
			{
				throw new ArgumentNullException(nameof(companyId));
			}

			using (OleDbConnection systemConn = GetOperaSystemConnection())
			using (OleDbCommand operaCommand = new OleDbCommand("SELECT co_subdir FROM seqco WHERE co_code=?", systemConn))
			{
				// The system connection is opened and disposed here, so each lookup costs one
				// open.
				systemConn.Open();

				// The parameter is sized to one character, so company codes are expected to be a
				// single character.
				operaCommand.Parameters.Add("@CompanyID",
										 OleDbType.VarChar, 1).Value = companyId;

				object operaValue = operaCommand.ExecuteScalar();
				if ((operaValue != null) && (operaValue != DBNull.Value))
				{
					// The stored folder is trimmed of the field's padding; an unknown company
					// returns an empty string.
					result = operaValue.ToString().Trim();
				}
			}

			return result;
		}

		/// <summary>
		/// The caller owns the returned connection and must open and dispose it.
		/// </summary>
		public OleDbConnection GetOperaSystemConnection()
		{
			return new OleDbConnection(
				GetSystemConnectionString(SystemPath));
		}

		public OleDbConnection GetOperaDataConnection(
			string operaCompanyId)
		{
			return GetOperaDataConnection(
				operaCompanyId,
				null);
		}

		public OleDbConnection GetOperaDataConnection(
			string operaCompanyId, string operaDataPath)
		{
			if (operaCompanyId == null)
			{
				throw new ArgumentNullException(nameof(operaCompanyId));
			}

			// A blank data path is looked up from the system data; an explicit path bypasses the
			// company lookup but must still exist on disk.
			if (string.IsNullOrWhiteSpace(operaDataPath))
			{
				operaDataPath = GetOperaDataPath(operaCompanyId);

				if (string.IsNullOrWhiteSpace(operaDataPath))
				{
					throw new ArgumentException("Opera Company Id " + operaCompanyId + " not found.");
				}
			}

			if (!Directory.Exists(operaDataPath))
			{
				throw new ArgumentException("Opera Data Path " + operaDataPath + " does not exist.");
			}

			// The connection is returned unopened.
			return new OleDbConnection(
				GetConnectionString(operaDataPath, operaCompanyId));
		}

		#region DEPRECIATED

		/// <summary>
		/// Create the Connection string to Opera
		/// </summary>
		[Obsolete("Use 'GetOperaSystemConnection' instead")]
		public OperaConnectionDetails ConnectToOperaSystem()
		{
			OperaConnectionDetails result;
			string connectionString = GetSystemConnectionString(SystemPath);
			// Failures are returned as a message inside OperaConnectionDetails instead of being
			// thrown.
			try
			{
				result = new OperaConnectionDetails(
					new OleDbConnection(connectionString));
			}
			catch (OleDbException ex)
			{
				result = new OperaConnectionDetails(ex.Message);
			}

			return result;
		}

		/// <summary>
		/// Create the Connection string to Opera
		/// </summary>
		/// <param name="operaCompanyId">Opera Company Code</param>
		[Obsolete("Use 'GetOperaDataConnection(operaCompanyId)' instead")]
		public OperaConnectionDetails ConnectToOperaData(
			string operaCompanyId)
		{
			return ConnectToOperaData(
				operaCompanyId,
				null);
		}

		/// <summary>
		/// Create the Connection string to Opera
		/// </summary>
		/// <param name="operaCompanyId">Opera Company Code</param>
		/// <param name="operaDataPath">Path to company data</param>
		[Obsolete("Use 'GetOperaDataConnection(operaCompanyId, operaDataPath)' instead")]
		public OperaConnectionDetails ConnectToOperaData(
			string operaCompanyId,
			string operaDataPath)
		{
			OperaConnectionDetails result;

			if (string.IsNullOrWhiteSpace(operaCompanyId))
			{
				result = new OperaConnectionDetails(
					"Opera Company Id is blank.");
			}
			else
			{
				if (string.IsNullOrWhiteSpace(operaDataPath))
				{
					// Unlike GetOperaDataConnection, a failed lookup is reported through the
					// result instead of an exception, though errors from the lookup query itself
					// still propagate.
					operaDataPath = GetOperaDataPath(operaCompanyId);
				}

				if (string.IsNullOrWhiteSpace(operaDataPath))
				{
					result = new OperaConnectionDetails("Opera Company Id " + operaCompanyId + " not found.");
				}
				else if (!Directory.Exists(operaDataPath))
				{
					result = new OperaConnectionDetails("Opera Data Path " + operaDataPath + " does not exist.");
				}
				else
				{
					string connectionString = GetConnectionString(operaDataPath, operaCompanyId);
					try
					{
						result = new OperaConnectionDetails(
							new OleDbConnection(connectionString)
							);
					}
					catch (OleDbException ex)
					{
						result = new OperaConnectionDetails(ex.Message);
					}
				}
			}

			return result;
		}

		#endregion
	}
}
