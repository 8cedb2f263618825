using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace GalvaLor
{
	[ComVisible(true), Guid("3E53755D-D7FC-40F3-B6EA-44F7D511D7AB")]
public class SolsaLia : IDisposable
{
	private SftpClient _sftpClient;

	public string LastError { get; private set; }

	#region Dispose

	/// <summary>
	/// Destructor for releasing object
	/// </summary>
	~SolsaLia() => Dispose(false);

	protected virtual void Dispose(bool disposing)
	{
		// The client is released only from Dispose, never from the finalizer.
		if (disposing && _sftpClient != null)
		{
			_sftpClient.Dispose();
		}
	}

	/// <summary>
	/// Release assigned instances
	/// </summary>
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	#endregion Dispose

	public bool ConnectToSFTP(string host, string userName, string password)
	{
		var isConnected = false;
		LastError = string.Empty;

		try
		{
			_sftpClient?.Dispose();
			_sftpClient = new SftpClient(host, userName, password);
			// Only a host key that the user's known_hosts holds for this host is trusted.
			_sftpClient.HostKeyReceived += (sender, e) => e.CanTrust = IsKnownHost(host, e.HostKey);
			_sftpClient.Connect();
			isConnected = _sftpClient.IsConnected;
		}
		catch (SocketException socketException)
		{
			LastError = "Socket Exception: " + socketException.Message;
		}
		catch (SshConnectionException connectionException)
		{
			LastError = "SSH Connection Exception: " + connectionException.Message;
		}
		catch (SshOperationTimeoutException operationTimeoutException)
		{
			LastError = "SSH Operation Timeout Exception: " + operationTimeoutException.Message;
		}
		catch (SshAuthenticationException authenticationException)
		{
			LastError = "SSH Authentication Exception: " + authenticationException.Message;
		}
		catch (SshException sshException)
		{
			// The more specific SSH exceptions derive from SshException, so they must be caught
			// before it.
			LastError = "SSH Exception: " + sshException.Message;
		}
		catch (Exception e)
		{
			LastError = "Exception: " + e.Message;
			// Unexpected exceptions are rethrown after LastError is set; the listed SSH and socket
			// errors only return false.
			throw;
		}

		return isConnected;
	}

	/// <summary>
	/// Whether the user's OpenSSH known_hosts file (~/.ssh/known_hosts) holds the key for the
	/// host, under its name or its hashed name ("|1|salt|hash").
	/// </summary>
	private static bool IsKnownHost(string host, byte[] hostKey)
	{
		var knownHosts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh", "known_hosts");
		if (!File.Exists(knownHosts))
		{
			return false;
		}

		var key = Convert.ToBase64String(hostKey);
		foreach (var line in File.ReadLines(knownHosts))
		{
			// host[,host...] key-type base64-key [comment]; the key's base64 holds its type too.
			var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (fields.Length >= 3 && fields[2] == key && fields[0].Split(',').Any(name => name == host || IsHashedName(name, host)))
			{
				return true;
			}
		}
		return false;
	}

	private static bool IsHashedName(string name, string host)
	{
		var parts = name.Split('|');
		if (parts.Length != 4 || parts[1] != "1")
		{
			return false;
		}
		using (var hmac = new HMACSHA1(Convert.FromBase64String(parts[2])))
		{
			return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(host))) == parts[3];
		}
	}

	public bool UploadFile(string fileName, string directory)
	{
		if (directory == null)
		{
			throw new ArgumentNullException(nameof(directory));
		} 

		var isSuccess = false;

		if (File.Exists(fileName))
		{
			using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				// Desc: For a fast internet connection.
				_sftpClient.BufferSize = 1024;

				// Change backslashes to forwardslashes
				directory = directory.Replace("\\", "/");

				// Create the directory (if required) on the SFTP Server.
				if (!_sftpClient.Exists(directory))
				{
					_sftpClient.CreateDirectoryRecursively(directory);
				}
				// Path.Combine uses backslashes on Windows; "out" and "a.csv" give "out/a.csv".
				var remoteFileName = Path.Combine(directory, Path.GetFileName(fileName)).Replace("\\", "/");
				// Upload goes to a temporary name, then a rename, so the final name appears only
				// once the data is complete; "out/a.csv" uploads as "out/a.filepart".
				var remoteTempName = Path.ChangeExtension(remoteFileName, "filepart");
				_sftpClient.UploadFile(fileStream, remoteTempName);
				// dump the file if it exists on the SFTP Server, once the new one is complete.
				if (_sftpClient.Exists(remoteFileName))
				{
					// SFTP rename usually fails when the target exists, so the old copy is removed
					// first.
					_sftpClient.DeleteFile(remoteFileName);
				}
				_sftpClient.RenameFile(remoteTempName, remoteFileName);
				isSuccess = _sftpClient.Exists(remoteFileName);
			}
		}
		else
		{
			LastError = "File " + fileName + " not found.";
		}

		return isSuccess;
	}

	public string[] GetFiles(string remotePath)
	{
		var files = new List<string>();

		LastError = string.Empty;

		if (_sftpClient.Exists(remotePath))
		{
			foreach (var file in _sftpClient.ListDirectory(remotePath))
			{
				// Only plain names are returned; subdirectory entries are skipped.
				if (!file.IsDirectory)
					files.Add(file.Name);
			}
		}
		else
		{
			LastError = "Directory " + remotePath + " does not exist on SFTP server";
		}

		return files.ToArray();
	}

	public bool DownloadFile(string remotePath, string fileName, string localPath, string remoteArchive)
	{
		var isSuccess = false;
		LastError = string.Empty;
		var remoteFileName = Path.Combine(remotePath, fileName).Replace("\\", "/");
		var localFileName = Path.Combine(localPath, fileName);

		// FileMode.Create overwrites an existing local file.
		using (var fileStream = new FileStream(localFileName, FileMode.Create))
		{
			try
			{
				_sftpClient.DownloadFile(remoteFileName, fileStream);
			}
			catch (Exception e)
			{
				LastError = e.Message + " (DownloadFile) Remote File = " + remoteFileName;
				throw;
			}
		}

		// Download done, is this successfull?
		if (string.IsNullOrWhiteSpace(LastError))
		{
			// Yup done...
			isSuccess = true;

			// make sure the file exists...
			if (File.Exists(localFileName))
			{
				// We only need to worry if re are going to archive or not.
				if (string.IsNullOrWhiteSpace(remoteArchive))
				{
					try
					{
						_sftpClient.DeleteFile(remoteFileName);
					}
					catch (Exception e)
					{
						LastError = e.Message + " (DeleteFile) Remote File = " + remoteFileName;
						throw;
					}
				}
				else
				{
					if (!_sftpClient.Exists(remoteArchive))
					{
						// Unlike UploadFile, this is not recursive, so the archive's parent must
						// already exist.
						_sftpClient.CreateDirectory(remoteArchive);
					}

					// MoveTo needs the SftpFile entry, so the directory is listed again to find
					// it.
					var remoteFile = _sftpClient.ListDirectory(remotePath).FirstOrDefault(sftpFile => sftpFile.Name == fileName);

					if (remoteFile != null)
					{
						try
						{
							var archiveFileName = Path.Combine(remoteArchive, fileName).Replace("\\", "/");
							// If the file already exists, this first needs removing off the SFTP Server.
							if (_sftpClient.Exists(archiveFileName))
							{
								// Removed first for the same reason as in UploadFile: the move is
								// a rename onto an existing name.
								_sftpClient.DeleteFile(archiveFileName);
							}
							// Finally, just move the file.
							remoteFile.MoveTo(archiveFileName);
						}
						catch (SftpPermissionDeniedException e)
						{
							LastError = "Archive folder " + remoteArchive + " : " + e.Message;
							// The local copy remains even though this returns false.
							isSuccess = false;
						}
					}
				}
			}
		}

		return isSuccess;
	}
}
}
