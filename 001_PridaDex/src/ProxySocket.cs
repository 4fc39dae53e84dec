/*
 * Abstract base for a TCP connection that subclasses set up in Connect; Open then wraps the
 * connected socket in a stream that Send and Receive use. CreateSslSession can replace that stream
 * with a TLS stream, so later Send and Receive calls are encrypted, and certificate checks go
 * through ServerCertificateValidate handlers. Each step appends to a text log, which
 * ExecuteCommand includes in the ProxyException it throws. Open must be called before
 * CreateSslSession, Send or Receive.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
namespace PridaDex {
	public abstract class ProxySocket : IDisposable {
		private string log = "";
		public string Log {
			get { return this.log; }
			protected set { this.log = value; }
		}

		/// <summary>
		/// Returns 0 until a socket has been connected.
		/// </summary>
		public int Available {
			get { return this.baseSocket == null ? 0 : this.baseSocket.Available; }
		}

		protected Socket BaseSocket {
			get { return this.baseSocket; }
			set { this.baseSocket = value; }
		}

		private Socket baseSocket;

		private Stream dataStream;

		private string remoteHost;

		public void Dispose() {
			if (this.dataStream != null)
				this.dataStream.Close();
			if (this.baseSocket != null)
				this.baseSocket.Close();
		}

		public void Open(IPAddress address, int port) {
			if (address == null)
				throw new ArgumentNullException("address");
			if (port == 0)
				throw new ArgumentException("Invalid port", "port");
			this.remoteHost = address.ToString();
			this.Log += string.Format("Connecting to remote host: {0}:{1}\r\n", address, port);
			this.Connect(address, port);
			this.log += "Connected to remote host";
			// The NetworkStream is created with ownsSocket false, so closing the stream does not
			// close the socket; Dispose closes both. For non-stream sockets dataStream stays null.
			if (this.baseSocket.SocketType == SocketType.Stream)
				this.dataStream = new NetworkStream(this.baseSocket, false);
		}

		protected abstract void Connect(IPAddress address, int port);

		public void CreateSslSession() {
			if (this.dataStream == null)
				throw new InvalidOperationException("Connection to remote host is not open");
			this.log += "SSL chanel is opening \r\n";
			// The SslStream wraps the previous stream and, with leaveInnerStreamOpen false, closes
			// it when closed. The IP text saved by Open is used as the target host name during
			// authentication.
			this.dataStream = new SslStream(this.dataStream, false, ValidateCertificate);
			((SslStream)this.dataStream).AuthenticateAsClient(this.remoteHost);
			this.log += "SSL chanel is open \r\n";
		}

		public int Send(byte[] buffer, int count) {
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			// A count from 1 up to buffer.Length is accepted; for a 10-byte buffer, 1 through 10
			// pass and 0 or 11 throw.
			if (count < 1 || count > buffer.Length)
				throw new ArgumentException("Cont should be in range 1 - buffer size", "count");
			if (this.baseSocket == null)
				throw new InvalidOperationException("Socket is not open yet");
			this.log += string.Format("Send {0} bytes \r\n", count);
			this.dataStream.Write(buffer, 0, count);
			return count;
		}

		public int Receive(byte[] buffer, int count) {
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (count < 1 || count > buffer.Length)
				throw new ArgumentException("Cont should be in range 1 - buffer size", "count");
			if (this.baseSocket == null)
				throw new InvalidOperationException("Socket is not open yet");
			this.log += string.Format("Receive {0} bytes \r\n", count);
			// Read can return fewer bytes than count, and returns 0 at end of stream, so callers
			// must use the returned value.
			return this.dataStream.Read(buffer, 0, count);
		}

		protected Socket CreateSocket(IPAddress address, int port) {
			// Always creates an IPv4 TCP socket, whatever the address family of the given address.
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(new IPEndPoint(address, port));
			if (!socket.Connected)
				throw new ProxyException(string.Format("Can not connect to remote host {0}:{1}", address, port));
			return socket;
		}

		protected int ExecuteCommand(Socket socket, byte[] request, ref byte[] response) {
			try {
				this.log += string.Format("Send proxy command: {0} \r\n", BitConverter.ToString(request));
				socket.Send(request);
				// A single Receive is made, so the returned count may be less than
				// response.Length, while the log line below prints the whole buffer.
				int count = socket.Receive(response);
				this.log += string.Format("Response: {0} \r\n", BitConverter.ToString(response));
				return count;
			} catch (Exception e) {
				throw new ProxyException("Proxy error: socket exception \r\nLog:\r\n" + this.log, e);
			}
		}

		public EventHandler<ServerCertificateValidateEventArgs> ServerCertificateValidate;

		/// <summary>
		/// With no handlers, only certificates without policy errors are accepted. Otherwise each
		/// handler gets fresh args whose IsValid starts false, and the first handler that leaves it
		/// false rejects the certificate. For example, if the first handler sets it true and the
		/// second does nothing, the certificate is rejected.
		/// </summary>
		private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			if (this.ServerCertificateValidate == null)
				return sslPolicyErrors == SslPolicyErrors.None;
			Delegate[] delegates = this.ServerCertificateValidate.GetInvocationList();
			foreach (Delegate delegate1 in delegates) {
				EventHandler<ServerCertificateValidateEventArgs> eventHandler = (EventHandler<ServerCertificateValidateEventArgs>)delegate1;
				ServerCertificateValidateEventArgs args = new ServerCertificateValidateEventArgs(certificate, chain, sslPolicyErrors);
				eventHandler(this, args);
				if (!args.IsValid)
					return false;
			}
			return true;
		}
	}
}
