// Example: a caller of GalvaLor sending a file by SFTP and by FTPS, listing the folder and fetching
// the file back, which moves it on the server into an archive folder. It uses the local servers
// that stubs/setup.sh starts unless given a host, a user and a password.
using System;
using System.IO;
using GalvaLor;

string host = args.Length > 2 ? args[0] : "localhost";
string user = args.Length > 2 ? args[1] : "galvalor";
string password = args.Length > 2 ? args[2] : "galvalor";
string local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "galvalor-example-" + Guid.NewGuid().ToString("N"))).FullName;
string file = Path.Combine(local, "orders.csv");
File.WriteAllText(file, "order,quantity\n1001,3\n");

using (var sftp = new SolsaLia())
{
    if (Report("SFTP connect", sftp.ConnectToSFTP(host, user, password), sftp.LastError))
    {
        Report("SFTP upload to example/sftp", sftp.UploadFile(file, "example/sftp"), sftp.LastError);
        Console.WriteLine("SFTP files in example/sftp: " + string.Join(", ", sftp.GetFiles("example/sftp")));
        string inbox = Directory.CreateDirectory(Path.Combine(local, "sftp")).FullName;
        Report("SFTP download, archived to example/sftp-archive", sftp.DownloadFile("example/sftp", "orders.csv", inbox, "example/sftp-archive"), sftp.LastError);
    }
}

using (var ftps = new GalveTix())
{
    if (Report("FTPS connect", ftps.ConnectToFtps(host, user, password), ftps.LastError))
    {
        Report("FTPS upload to example/ftps", ftps.UploadFile(file, "example/ftps"), ftps.LastError);
        Console.WriteLine("FTPS files in example/ftps: " + string.Join(", ", ftps.GetFiles("example/ftps")));
        string inbox = Directory.CreateDirectory(Path.Combine(local, "ftps")).FullName;
        Report("FTPS download, archived to example/ftps-archive", ftps.DownloadFile("example/ftps/orders.csv", inbox, "example/ftps-archive"), ftps.LastError);
    }
}
Directory.Delete(local, true);

static bool Report(string step, bool done, string lastError)
{
    Console.WriteLine(step + ": " + (done ? "done" : "failed, " + lastError));
    return done;
}
