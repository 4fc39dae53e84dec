/*
 * Wraps a proxy-capable socket (ProxySocket) as a text client for line-based protocols. Open
 * resolves the host and connects, SendText pushes ASCII text in chunks, and ReceiveText,
 * GetFullText and ReceiveFullText poll the socket's Available count to collect replies. Reported
 * failures go through ProcessError, which raises ErrorHappened and then throws
 * EurekaSocketException unless QuietErrors is set. Log builds up the connection line and received
 * text and is attached to error messages. Open must come first, because SendBuf and ReceiveBuf
 * return 0 while not connected; Close disposes the proxy socket and clears the log.
 */
using System;
using System.Text;

namespace PridaDex
{
    public class EurekaClientSocket : IDisposable
    {
        readonly string host;
        readonly int port;
        /// <summary>
        /// Milliseconds that GetFullText keeps polling for a first reply, measured as a difference
        /// of Environment.TickCount values.
        /// </summary>
        readonly int timeout;
        /// <summary>
        /// Set by Open from the DNS lookup; used for the connect call and the opening log line.
        /// </summary>
        System.Net.IPAddress address;
        /// <summary>
        /// Gates SendBuf and ReceiveBuf and makes Open a no-op once true; set only after a
        /// successful Open and cleared by Close.
        /// </summary>
        bool connected;
        /// <summary>
        /// Raised by SendText once before the first chunk and again after each chunk, with the
        /// bytes sent so far and the text length.
        /// </summary>
        public System.EventHandler<ProgressBarEventArgs> DataSent;

        /// <summary>
        /// Handlers receive the same message, with the log attached, that ProcessError throws when
        /// QuietErrors is off.
        /// </summary>
        public System.EventHandler<SocketErrorEventArgs> ErrorHappened;

        string log = ""; // Sent and received text

        System.Net.Sockets.ProtocolType protocolType;

        bool quietErrors;

        /// <summary>
        /// Owned by this instance: Close disposes it and then sets the field to null.
        /// </summary>
        ProxySocket socket; // Proxy class

        public EurekaClientSocket(string host, int port, bool isTcp, int timeout, ProxySocket socket)
        {
            if (socket == null) throw new ArgumentNullException("proxy");
            if (host == null)
                throw new ArgumentNullException("host");
            // Only NoProxySocket can carry UDP; any other socket type with isTcp false is
            // rejected.
            if (!(socket is NoProxySocket))
            {
                if (!isTcp)
                    throw new ArgumentException(
                                                 "UDP proxy is not supported now");
            }
            // Zero and negative ports are refused; no upper limit is checked here.
            if (port <= 0)
                throw new ArgumentException("Invalid port value", "port");

            this.host = host;
            this.port = port;
            protocolType = isTcp
                           ? System.Net.Sockets.ProtocolType.Tcp
                           : System.Net.Sockets.ProtocolType.Udp;
            this.timeout = timeout;
            this.socket = socket;
        }

        /// <summary>
        /// When true, socket errors raise the ErrorHappened event without throwing an exception
        /// </summary>
        public bool QuietErrors
        {
            get { return quietErrors; }
            set { quietErrors = value; }
        }

        /// <summary>
        /// Sent and received text
        /// </summary>
        public string Log
        {
            get { return log; }
            protected set { log = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Disposal only closes an open connection; an instance that was never opened leaves
            // its socket untouched.
            if (connected) Close();
        }

        #endregion

        public virtual void Open()
        {
            if (connected) return;

            try
            {
                // The connection uses the first address that DNS returns.
                address = LookupName(host);
                socket.Open(address, port);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // With QuietErrors the method returns here, so connected stays false and later
                // sends and receives return 0.
                ProcessError("Connection error: \"{0}\"", ex.Message);
                return;
            }
            catch (ProxyException ex)
            {
                ProcessError("{0}", ex.Message);
                return;
            }

            // After a reported error this line is not reached: ProcessError throws, or the catch
            // returns when QuietErrors is set.
            connected = true;

            // Replaces any earlier log contents rather than appending to them.
            log = string.Format("Connected to {0} port {1}\r\n",
                                address, port);
        }

        public virtual void Close()
        {
            try
            {
                socket.Dispose(); // disconnect and release resources
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // When QuietErrors is off the exception escapes here, before socket, connected and
                // log are reset.
                ProcessError("Cannot close the socket: \"{0}\"", ex.Message);
            }
            socket = null;
            connected = false;
            log = "";
        }


        public int SendText(string text)
        {
            // Null is treated as empty text: one progress event is raised and 0 is returned.
            if (text == null) text = "";

            int done = 0, sent = 0;

            RaiseDataSentEvent(sent, text.Length);
            int size;
            do
            {
                // Sends at most 1024 characters per chunk; 2500 characters go as 1024, 1024 and
                // 452, with progress events 0, 1024, 2048 and 2500.
                size = Math.Min(text.Length - done, 1024);
                if (size > 0)
                {
                    // ASCII gives one byte per character (non-ASCII characters become '?'), so the
                    // byte count matches size.
                    byte[] buffer =
                        Encoding.ASCII.GetBytes(text.Substring(done, size));
                    int sentSize = SendBuf(buffer, size);
                    sent += sentSize;
                    done += sentSize;
                    RaiseDataSentEvent(sent, text.Length);
                    // A zero-byte send (not connected, or a quiet error) ends the loop, so the
                    // result can be less than text.Length, which callers compare against.
                    if (sentSize == 0)
                        break;
                }
            } while (size > 0);

            return sent;
        }

        /// <summary>
        /// Receive all text from a server
        /// </summary>
        /// <returns></returns>
        public string GetFullText()
        {
            string text = "";

            long t = Environment.TickCount;

            // Retries ReceiveText with 1 ms sleeps until it returns text or timeout milliseconds
            // pass; returns "" on timeout.
            do
            {
                text = ReceiveText();
                if (text == "")
                    System.Threading.Thread.Sleep(1);
                else
                    break;
            } while (text == "" && Environment.TickCount - t < timeout);

            return text;
        }

        public string ReceiveText()
        {
            int rcv;
            string text = "";
            do
            {
                // Get length of input buffer
                rcv = ReceiveBuf(null, -1);

                if (rcv > 0)
                {
                    // Get data from input buffer
                    var buffer = new byte[rcv];
                    ReceiveBuf(buffer, rcv);
                    string part =
                        Encoding.ASCII.GetString(buffer);
                    // Trailing NUL characters are dropped before the text goes into both the
                    // result and the log.
                    string s = part.TrimEnd(new[] { '\0' });

                    text += s;
                    log += s;

                    // After each read, waits up to about 1000 ms for more bytes; the outer loop
                    // ends once Available stays 0 for that second.
                    int t = Environment.TickCount;

                    do
                    {
                        rcv = ReceiveBuf(null, -1);

                        System.Threading.Thread.Sleep(1);
                    } while (rcv == 0 && Environment.TickCount - t < 1000);
                }
            } while (rcv != 0);

            return text;
        }

        /// <summary>
        /// Receive all text from server or generate an exception
        /// </summary>
        /// <returns></returns>
        public string ReceiveFullText()
        {
            string text = GetFullText();

            // An empty reply after the full timeout counts as an error; with QuietErrors the empty
            // string is returned.
            if (text == "")
                ProcessError("Socket timeout", null);

            return text;
        }

        System.Net.IPAddress LookupName(string name)
        {
            // Returns the first resolved address, or null when the list is empty.
            System.Net.IPAddress[] list = System.Net.Dns.GetHostAddresses(name);
            if ((list != null) && (list.Length > 0))
                return list[0];
            return null;
        }

        protected int SendBuf(byte[] buffer, int count)
        {
            if (!connected)
                return 0;
            try
            {
                // Send may transmit fewer than count bytes; SendText advances by whatever is
                // returned.
                return socket.Send(buffer, count);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Close runs before ProcessError, so the connection is torn down even when
                // ProcessError throws.
                Close();
                ProcessError("Error into \"send\": \"{0}\"", ex.Message);
            }
            return 0;
        }

        protected void ProcessError(string format, string data)
        {
            // data fills the {0} placeholder; a null argument formats as an empty string.
            string s = string.Format(format, data);
            // The log is appended only when the message is not already part of it, so a message
            // built from Log itself is not duplicated.
            if (log.IndexOf(s) == -1)
                s = s + "\r\nSocket log:\r\n" + log;

            if (ErrorHappened != null)
                ErrorHappened(this, new SocketErrorEventArgs(s));

            // Handlers always run before the exception is thrown.
            if (!quietErrors)
                throw new EurekaSocketException(s);
        }

        protected int ReceiveBuf(byte[] buffer, int count)
        {
            if (!connected)
                return 0;

            // Determine if the input buffer has some data in it
            if (count == -1)
                return socket.Available;

            try
            {
                return socket.Receive(buffer, count);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                Close();
                ProcessError("Error into \"recv\": \"{0}\"", ex.Message);
            }
            return 0;
        }

        protected void StartTls()
        {
            // Hands TLS setup to the proxy socket; EurekaSmtpClient calls this after the server
            // accepts STARTTLS.
            socket.CreateSslSession();
        }

        void RaiseDataSentEvent(int current, int total)
        {
            if (DataSent != null)
                DataSent(this, new ProgressBarEventArgs(current, total));
        }
    }
}
