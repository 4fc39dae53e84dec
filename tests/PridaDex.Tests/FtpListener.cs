using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PridaDex.Tests
{
    /// <summary>
    /// An FTP server on 127.0.0.1 that takes uploads in active (PORT) or passive (PASV) mode and
    /// keeps the stored files in memory.
    /// </summary>
    public sealed class FtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads the chosen one back once Start has
        /// bound it.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> Commands = new List<string>();

        public FtpListener()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    // Each control connection gets its own thread, so a session waiting on a data
                    // connection does not hold up accepting the next client.
                    new Thread(() => Session(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                IPEndPoint active = null;
                TcpListener passive = null;
                string cwd = "/";
                writer.WriteLine("220 ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Sessions add from their own threads while the test reads the list, hence the
                    // lock.
                    lock (Commands) Commands.Add(line);
                    int space = line.IndexOf(' ');
                    // Only the verb is upper-cased; the argument keeps its case for folder and
                    // file names.
                    string verb = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                    string arg = space < 0 ? "" : line.Substring(space + 1);
                    switch (verb)
                    {
                        case "USER": writer.WriteLine("331 password please"); break;
                        case "PASS": writer.WriteLine("230 logged in"); break;
                        case "PWD": writer.WriteLine("257 \"" + cwd + "\""); break;
                        case "CWD": cwd = arg; writer.WriteLine("250 ok"); break;
                        case "TYPE": writer.WriteLine("200 ok"); break;
                        case "PORT":
                            string[] p = arg.Split(',');
                            active = new IPEndPoint(IPAddress.Parse(string.Join(".", p, 0, 4)), int.Parse(p[4]) * 256 + int.Parse(p[5]));
                            writer.WriteLine("200 ok");
                            break;
                        case "PASV":
                        case "EPSV":
                            passive = new TcpListener(IPAddress.Loopback, 0);
                            passive.Start();
                            int port = ((IPEndPoint)passive.LocalEndpoint).Port;
                            // EPSV gives the bare port between pipes; PASV splits it into high and
                            // low byte, e.g. 50000 becomes 195,80.
                            writer.WriteLine(verb == "EPSV" ? "229 passive (|||" + port + "|)" : "227 passive (127,0,0,1," + port / 256 + "," + port % 256 + ")");
                            break;
                        case "STOR":
                            // The 150 reply goes out before the data connection is made; the
                            // upload ends only when the client closes that connection.
                            writer.WriteLine("150 sending");
                            TcpClient data = passive != null ? passive.AcceptTcpClient() : new TcpClient(active.Address.ToString(), active.Port);
                            using (data)
                            using (var content = new MemoryStream())
                            {
                                data.GetStream().CopyTo(content);
                                // cwd "/incoming/" with "ErrorReport.zip" gives the key
                                // "incoming/ErrorReport.zip", and cwd "/" gives "ErrorReport.zip";
                                // a second STOR of the same name replaces the first.
                                lock (Files) Files[(cwd.TrimEnd('/') + "/" + arg).TrimStart('/')] = content.ToArray();
                            }
                            // A passive listener serves one transfer only, so each STOR in passive
                            // mode needs its own PASV or EPSV first.
                            if (passive != null) passive.Stop();
                            passive = null;
                            writer.WriteLine("226 stored");
                            break;
                        case "QUIT": writer.WriteLine("221 bye"); return;
                        // Any other command is acknowledged so the client goes on.
                        default: writer.WriteLine("200 ok"); break;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Stopping makes AcceptTcpClient throw, which ends Serve; sessions already open run
            // until their client disconnects.
            listener.Stop();
        }
    }
}
