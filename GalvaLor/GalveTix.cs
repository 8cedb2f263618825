/*
 * Wraps a FluentFTP client in a COM-visible class so callers can connect to an FTP server, upload
 * a local file, list a remote directory, and download a file before deleting or archiving the
 * remote copy. ConnectToFtps must run first, because it creates the one shared client that every
 * other method uses. Methods report success as a Boolean or an empty array, and put a text reason
 * in LastError for the failures they detect. Dispose releases the client.
 */
using FluentFTP;
using FluentFTP.Client.BaseClient;
using FluentFTP.Exceptions;
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Authentication;

namespace GalvaLor
{
    //Guidgen 93886E1D-9A4A-46DF-A0C1-690773E3B473
    [ComVisible(true), Guid("93886E1D-9A4A-46DF-A0C1-690773E3B473")]
    public class GalveTix : IDisposable
    {
        /// <summary>
        /// Set by ConnectToFtps and used by every transfer and listing method, so it is null until
        /// the first connect.
        /// </summary>
        private FtpClient _client;
        private bool _disposedValue;

        /// <summary>
        /// Only ConnectToFtps clears this, so after a later call returns false it may still hold
        /// text from an earlier failure.
        /// </summary>
        public String LastError { get; private set; }

        //Not exactly following the recommended implementation, but close
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless: the client is disposed once and
            // later calls do nothing.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _client?.Dispose();
                }
                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public Boolean ConnectToFtps(String host, String userName, String password)
        {
            var isSuccessful = false;
            LastError = String.Empty;
            try
            {
                // A reconnect disposes the previous client before creating the new one, so at most
                // one connection stays open.
                _client?.Dispose();
                _client = new FtpClient(host, userName, password);
                _client.AutoConnect();
                // Success is read from the client's state rather than assumed because AutoConnect
                // returned without an exception.
                isSuccessful = _client.IsConnected;

            }
            catch (SocketException sockEx)
            {
                LastError = $"Socket Exception: {sockEx.Message}";
            }
            catch (FtpAuthenticationException ftpAuthEx)
            {
                LastError = $"FTP Authentication Exception: {ftpAuthEx.Message}";
            }
            catch (FtpCommandException ftpCmdEx)
            {
                LastError = $"FTP Command Exception: {ftpCmdEx.Message}";
            }
            catch (FtpSecurityNotAvailableException ftpSecurityEx)
            {
                LastError = $"FTP Security Not Available Exception: {ftpSecurityEx.Message}";
            }
            catch (TimeoutException timeoutEx)
            {
                LastError = $"Timeout Exception: {timeoutEx.Message}";
            }
            catch (IOException ioEx)
            {
                LastError = $"IO Exception: {ioEx.Message}";
            }
            catch (AuthenticationException authEx)
            {
                LastError = $"Authentication Exception: {authEx.Message}";
            }
            catch (Exception ex)
            {
                // Any exception type not caught above is recorded and then rethrown, instead of
                // being turned into a false result.
                LastError = $"Exception: {ex.Message}";
                throw;
            }

            return isSuccessful;
        }

        //for COM friendly
        //FTP path uses the directory separator forward // https://stackoverflow.com/questions/5228317/propper-ftp-directory-separator
        public Boolean UploadFile(String localPath, String ftpDirectory)
        {
            if (ftpDirectory == null)
            {
                throw new ArgumentNullException(nameof(ftpDirectory));
            }

            var ftpSuccessful = false;
            // A missing local file returns false without contacting the server and without setting
            // LastError.
            if (File.Exists(localPath))
            {
                var fileName = Path.GetFileName(localPath);
                // For example, localPath C:\out\a.txt and ftpDirectory /in give /in/a.txt.
                // createRemoteDir makes /in if it is absent, and an existing remote file is
                // overwritten.
                var ftpPath = ftpDirectory + "/" + fileName;
                var uploadStatus = _client.UploadFile(localPath, ftpPath, FtpRemoteExists.Overwrite, createRemoteDir: true);
                ftpSuccessful = uploadStatus == FtpStatus.Success;
            }

            return ftpSuccessful;
        }

        public String[] GetFiles(String path)
        {
            // Starting with an empty array means a missing directory yields an empty result, never
            // null.
            var directoryListing = Array.Empty<String>();
            if (_client.DirectoryExists(path))
            {
                directoryListing = _client.GetNameListing(path);
            }
            else
            {
                LastError = $"Directory {path} does not exist on FTPS Server";
            }

            return directoryListing;
        }

        public Boolean DownloadFile(String remotePath, String localFolder, String remoteArchive)
        {
            var ftpSuccessful = false;
            if (_client.FileExists(remotePath))
            {
                var fileName = Path.GetFileName(remotePath);
                var localPath = Path.Combine(localFolder, fileName);
                // Resume continues a partly downloaded local file instead of starting again.
                var downloadStatus = _client.DownloadFile(localPath, remotePath, FtpLocalExists.Resume);
                if (downloadStatus == FtpStatus.Success)
                {
                    ftpSuccessful = true;
                    //delete the remote file if the archive location is null or empty string
                    if (String.IsNullOrWhiteSpace(remoteArchive))
                    {
                        _client.DeleteFile(remotePath);
                    }
                    else
                    {
                        //Does archive directory exist - if not create it
                        if (!_client.DirectoryExists(remoteArchive))
                        {
                            // The move below only runs if the archive directory already existed or
                            // was just created.
                            ftpSuccessful = _client.CreateDirectory(remoteArchive);
                        }

                        //Move the file on the remote server - overwrites an existing file
                        if (ftpSuccessful)
                        {
                            var remoteMovePath = Path.Combine(remoteArchive, fileName).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                            ftpSuccessful = _client.MoveFile(remotePath, remoteMovePath, FtpRemoteExists.Overwrite);
                            if (!ftpSuccessful)
                            {
                                LastError = $"Unable to move {fileName} to remote archive directory";
                            }
                        }
                        else
                        {
                            LastError = $"Unable to create remote archive directory {remoteArchive}";
                        }

                    }

                }
            }
            else
            {
                LastError = $"File {remotePath} does not exist on FTPS Server";
            }

            return ftpSuccessful;
        }

    }
}
