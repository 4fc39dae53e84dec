/*
 * Opens a connection through a SOCKS4 proxy. Connect creates the socket to the proxy, sends one
 * CONNECT request for the target IPv4 address and port, and checks the 8-byte reply. A rejected
 * reply closes the socket and throws ProxyException with the reply bytes, a message and the
 * accumulated Log.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PridaDex
{
	public class Socks4ProxySocket : ProxySocket
	{
		private readonly IPAddress proxyHost;
		private readonly int proxyPort;
		private readonly string proxyUserName;

		private static readonly string[] errors = 
		{
			"Request rejected or failed",
			"Request rejected becasue SOCKS server cannot connect to identd on the client",
			"Request rejected because the client program and identd report different user-ids"
		};

		public Socks4ProxySocket(IPAddress proxyHost, int proxyPort, string proxyUserName)
		{
			if (proxyHost == null)
				throw new ArgumentNullException("proxyHost");

			// Port 0 defaults to 1080, and a null user name becomes empty.
			if(proxyPort == 0)
				proxyPort = 1080;

			if (proxyUserName == null)
				proxyUserName = "";

			this.proxyHost = proxyHost;
			this.proxyPort = proxyPort;
			this.proxyUserName = proxyUserName;
		}

		protected override void Connect(IPAddress remoteHost, int remotePort)
		{
			Log += string.Format("Connecting to proxy: {0}:{1}\r\n", proxyHost, proxyPort);

			BaseSocket = CreateSocket(proxyHost, proxyPort);
			Connect(BaseSocket, remoteHost, remotePort, proxyUserName);

			Log += "Proxy is passed\r\n";
		}

		private void Connect(Socket proxy, IPAddress remoteHost, int remotePort, string proxyUserName)
		{
			// The request is laid out as version 4, command 1, the big-endian port, the four
			// address bytes, the ASCII user name and a zero terminator. For example, user bob
			// gives 8 + 3 + 1 = 12 bytes, and port 8080 is written as 0x1F, 0x90.
			byte[] bRequest = new byte[8 + Encoding.ASCII.GetByteCount(proxyUserName) + 1];

			bRequest[0] = 0x04;
			bRequest[1] = 0x01;
			bRequest[2] = (byte)(remotePort >> 8);
			bRequest[3] = (byte)remotePort;
			remoteHost.GetAddressBytes().CopyTo(bRequest, 4);
			Encoding.ASCII.GetBytes(proxyUserName).CopyTo(bRequest, 8);
			bRequest[bRequest.Length - 1] = 0x00;

			byte[] bResponse = new byte[8];
			ExecuteCommand(proxy, bRequest, ref bResponse);

			// 0x5A is the only success code. Codes 0x5B to 0x5D index errors from 0, so 0x5C
			// selects the identd connection message; any other code is reported as unknown.
			if (bResponse[1] != 0x5A)
			{
				proxy.Close();
				if (bResponse[1] > 0x5a && bResponse[1] < 0x5e)
				{
					throw new ProxyException(string.Format("Proxy error {0}: {1}\r\nLog:\r\n{2}",
					    BitConverter.ToString(bResponse), errors[bResponse[1] - 0x5b], Log));
				}
                throw new ProxyException(string.Format("Proxy error {0}: unknown\r\nLog:\r\n{1}",
				    BitConverter.ToString(bResponse), Log));
			}
		}
	}
}
