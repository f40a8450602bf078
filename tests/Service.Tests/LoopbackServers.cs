/*
 * Provides two loopback servers for the service tests. SmtpListener binds port 0 so the system
 * picks a free port, starts accepting on a background task as soon as it is built, and completes
 * Mail with the collected message text once the client sends QUIT or closes the connection.
 * FtpServer finds a free port the same way, starts pyftpdlib on it and returns only once that port
 * accepts a connection; Dispose kills the process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Service.Tests
{
    /// <summary>
    /// An SMTP listener on loopback that takes one mail (no authentication offered) and hands back
    /// its text.
    /// </summary>
    internal sealed class SmtpListener
    {
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);

        public SmtpListener()
        {
            _Listener.Start();
            // Receive runs on a pool thread, so the constructor returns and Port can be read
            // before any client connects.
            Mail = Task.Run(() => Receive());
        }

        public int Port { get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; } }

        public Task<string> Mail { get; private set; }

        private string Receive()
        {
            using (TcpClient client = _Listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                var data = new StringBuilder();
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first four characters, upper-cased, choose the reply, so EHLO,
                    // HELO, MAIL and RCPT all get 250; a line shorter than four characters is
                    // compared whole.
                    string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        // Body lines are gathered up to the line holding only a dot, and no other
                        // line is changed.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
                // The listener stops after one session, so each SmtpListener receives at most one
                // mail, and the tests create a new one for each mail.
                _Listener.Stop();
                return data.ToString();
            }
        }
    }

    /// <summary>
    /// Debian's pyftpdlib (python3-pyftpdlib) serving a folder on loopback to one user with write
    /// rights.
    /// </summary>
    internal sealed class FtpServer : IDisposable
    {
        private readonly Process _Process;

        public FtpServer(string folder, string user, string password)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // The probe only finds a free number and releases it before Python binds it.
            probe.Stop();
            _Process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1} -u {2} -P {3}", Port, folder, user, password))
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Both output streams are redirected and read asynchronously so the child does not
            // stall on a full pipe.
            _Process.BeginErrorReadLine();
            _Process.BeginOutputReadLine();
            // Polls up to 300 times, 100 ms apart (about 30 seconds), until a connection succeeds.
            for (int i = 0; i < 300; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { System.Threading.Thread.Sleep(100); }
            }
            throw new InvalidOperationException("The FTP server did not start.");
        }

        public int Port { get; private set; }

        public void Dispose()
        {
            _Process.Kill();
            _Process.WaitForExit();
        }
    }
}
