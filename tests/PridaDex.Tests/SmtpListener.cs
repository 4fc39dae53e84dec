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
    /// A small SMTP server on 127.0.0.1 that accepts every command and keeps what it was sent.
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads the one chosen, so it is only
        /// meaningful after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread thread;
        public readonly List<string> Commands = new List<string>();
        public readonly List<string> Messages = new List<string>();
        public bool RefuseRecipients;

        public SmtpListener()
        {
            listener.Start();
            // A background thread, so an accept still blocked when the tests finish does not keep
            // the process alive.
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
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
                    // Clients are served one at a time: the next connection is accepted only after
                    // this one sends QUIT or closes.
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                        writer.WriteLine("220 localhost ESMTP");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Tests read Commands from their own thread, hence the lock.
                            lock (Commands) Commands.Add(line);
                            string verb = line.Split(' ')[0].ToUpperInvariant();
                            // Commands holds the lines of every connection, not just this one. The
                            // AUTH checks run before the verb checks, so the two lines after AUTH
                            // are answered as credentials (a second 334, then 235) whatever they
                            // contain.
                            if (verb == "AUTH")
                                writer.WriteLine("334 VXNlcm5hbWU6");
                            else if (Commands.Count >= 2 && Commands[Commands.Count - 2].StartsWith("AUTH"))
                                writer.WriteLine("334 UGFzc3dvcmQ6");
                            else if (Commands.Count >= 3 && Commands[Commands.Count - 3].StartsWith("AUTH"))
                                writer.WriteLine("235 Authenticated");
                            else if (verb == "RCPT" && RefuseRecipients)
                                writer.WriteLine("550 No such user");
                            else if (verb == "DATA")
                            {
                                writer.WriteLine("354 Go ahead");
                                var message = new StringBuilder();
                                // The body ends at a line holding only "."; other lines are kept
                                // as received, with CRLF put back after each.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    message.Append(line).Append("\r\n");
                                lock (Messages) Messages.Add(message.ToString());
                                writer.WriteLine("250 Queued");
                            }
                            else if (verb == "QUIT")
                            {
                                writer.WriteLine("221 Bye");
                                // Only this connection ends; the outer loop goes back to
                                // accepting.
                                break;
                            }
                            else
                                writer.WriteLine("250 OK");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes the blocked accept throw, which the catch in Serve turns
            // into the end of the thread.
            listener.Stop();
        }
    }
}
