// Stand-in for System.Net.FtpClient's FtpClient (not served): only the members the scheduler service
// calls (SchedulerService.TestSaveReportinFTP), each handed on to FluentFTP's FtpClient, which connects
// on the first command as System.Net.FtpClient did.
using System;
using System.IO;

namespace System.Net.FtpClient
{
    public class FtpClient : IDisposable
    {
        private readonly FluentFTP.FtpClient client = new FluentFTP.FtpClient();

        public string Host
        {
            get { return client.Host; }
            set { client.Host = value; }
        }

        public int Port
        {
            get { return client.Port; }
            set { client.Port = value; }
        }

        public NetworkCredential Credentials
        {
            get { return client.Credentials; }
            set { client.Credentials = value; }
        }

        public bool DirectoryExists(string path)
        {
            return client.DirectoryExists(path);
        }

        public void CreateDirectory(string path)
        {
            client.CreateDirectory(path);
        }

        /// <summary>Opens a file on the server for writing; closing the stream ends the transfer.</summary>
        public Stream OpenWrite(string path)
        {
            return client.OpenWrite(path);
        }

        public void DeleteFile(string path)
        {
            client.DeleteFile(path);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
