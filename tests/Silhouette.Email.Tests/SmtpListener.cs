using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Silhouette.Email.Tests
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1 that takes one session, answering each command with 250
    /// (or <see cref="RefusalReply"/> for the command it is told to refuse), and keeps the message
    /// text it receives.
    /// </summary>
    internal sealed class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; read it through Port after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Task<string> session;

        public SmtpListener(string refusedCommand = null, string refusalReply = null)
        {
            this.RefusedCommand = refusedCommand;
            this.RefusalReply = refusalReply;
            // The listener starts before the session task, so Port is assigned and accepting can
            // begin before the constructor returns.
            this.listener.Start();
            this.session = Task.Run(this.Serve);
        }

        public string RefusedCommand { get; }

        public string RefusalReply { get; }

        public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

        /// <summary>
        /// Filled from the session task; read it only after awaiting Message.
        /// </summary>
        public List<string> Commands { get; } = new List<string>();

        /// <summary>
        /// The DATA the client sent (headers and body), once the session has ended.
        /// </summary>
        public Task<string> Message => this.session;

        public void Dispose()
        {
            // Stopping also ends an accept still waiting, so Message fails instead of waiting
            // forever when no client connects.
            this.listener.Stop();
        }

        private async Task<string> Serve()
        {
            using (var client = await this.listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                client.ReceiveTimeout = 10000;
                var data = new StringBuilder();
                // An SMTP client waits for the 220 greeting before it sends EHLO.
                await writer.WriteLineAsync("220 localhost ESMTP test");
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    this.Commands.Add(line);
                    // The upper-cased copy is used only for matching; Commands keeps the line as
                    // sent.
                    var command = line.ToUpperInvariant();
                    // Checked first, so any command can be refused, EHLO and DATA included.
                    // RefusedCommand must be upper case to match.
                    if (this.RefusedCommand != null && command.StartsWith(this.RefusedCommand))
                    {
                        await writer.WriteLineAsync(this.RefusalReply);
                    }
                    else if (command.StartsWith("EHLO"))
                    {
                        // A multi-line reply: "250-" continues it and the final "250 " line ends
                        // it.
                        await writer.WriteLineAsync("250-localhost");
                        await writer.WriteLineAsync("250 8BITMIME");
                    }
                    else if (command == "DATA")
                    {
                        await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        // The message ends at a line holding only a dot, which is not kept in the
                        // data.
                        while ((line = await reader.ReadLineAsync()) != null && line != ".")
                        {
                            data.AppendLine(line);
                        }

                        await writer.WriteLineAsync("250 OK queued");
                    }
                    else if (command == "QUIT")
                    {
                        await writer.WriteLineAsync("221 Bye");
                        break;
                    }
                    else
                    {
                        await writer.WriteLineAsync("250 OK");
                    }
                }

                // Also returned when the client disconnects without QUIT and the reader sees end
                // of stream.
                return data.ToString();
            }
        }
    }
}
