/*
 * Opens a connection through a SOCKS5 proxy in up to three exchanges on the proxy socket: a method
 * greeting, an optional username/password login, and a CONNECT request for an IPv4 target. Each
 * failure throws ProxyException. All failures but a greeting reply with version 0 close the socket
 * first, and most messages end with the Log built so far.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PridaDex
{
	public class Socks5ProxySocket : ProxySocket
	{
		private readonly IPAddress proxyHost;
		private readonly int proxyPort;
		private readonly string userName;
		private readonly string password;

		private static readonly string[] errors =
		{
			"General SOCKS server failure",
			"Connection not allowed by ruleset",
			"Network unreachable",
			"Host unreachable",
			"Connection refused",
			"TTL expired",
			"Command not supported",
			"Address type not supported"
		};

		public Socks5ProxySocket(IPAddress proxyHost, int proxyPort, string userName, string password)
		{
			this.proxyHost = proxyHost;
			this.proxyPort = proxyPort;
			this.userName = userName;
			this.password = password;
		}

		protected override void Connect(IPAddress remoteHost, int remotePort)
		{
			Log += string.Format("Connecting to proxy: {0}:{1}\r\n", proxyHost, proxyPort);

			BaseSocket = CreateSocket(proxyHost, proxyPort);
			Authenticate(BaseSocket, userName, password);
			Connect(BaseSocket, remoteHost, remotePort);

			Log += "Proxy is passed\r\n";
		}

		private void Authenticate(Socket proxy, string userName, string password)
		{
			// The greeting offers two methods, no authentication and username/password, and the
			// proxy's choice decides whether AuthenticateWithUsernameAndPassword runs.
			byte[] bRequest = new byte[4];
			bRequest[0] = 0x05;
			bRequest[1] = 0x02;
			bRequest[2] = 0x00; //no authentication
			bRequest[3] = 0x02; //username/password authentication

			byte[] bResponse = new byte[2];
			ExecuteCommand(proxy, bRequest, ref bResponse);

			byte ver = bResponse[0];
			switch (ver)
			{
				case 0x00:
					throw new ProxyException("SOCKS5 is not supported");

				case 0x05:
					switch (bResponse[1])
					{
						case 0x00:
							break;
						
						case 0x02:
							AuthenticateWithUsernameAndPassword(proxy, userName, password);
                            return;

						case 0xff:
							proxy.Close();
                            throw new ProxyException("Proxy error: No acceptable authentication method is found\r\nLog:\r\n" + Log);

						default:
							proxy.Close();
                            throw new ProxyException("Invalid proxy response\r\nLog:\r\n" + Log);
					}
					break;

				default:
					proxy.Close();
					throw new ProxyException("Invalid proxy response\r\nLog:\r\n" + Log);
			}
		}

		private void AuthenticateWithUsernameAndPassword(Socket proxy, string userName, string password)
		{
			// Sends sub-negotiation version 1, then the length-prefixed user name and password,
			// each of which must fit a one-byte length, so at most 255 ASCII bytes. For example,
			// ann and pw give 3 + 3 + 2 = 8 bytes. Only the status byte of the reply is checked.
			byte uLen = (byte)Encoding.ASCII.GetByteCount(userName);
			byte pLen = (byte)Encoding.ASCII.GetByteCount(password);
			byte[] bRequest = new byte[3 + uLen + pLen];
			
			bRequest[0] = 0x01;
			bRequest[1] = uLen;
			Encoding.ASCII.GetBytes(userName).CopyTo(bRequest, 2);
			bRequest[2 + uLen] = pLen;
			Encoding.ASCII.GetBytes(password).CopyTo(bRequest, 3 + uLen);

			byte[] bResponse = new byte[2];
			ExecuteCommand(proxy, bRequest, ref bResponse);

			if (bResponse[1] != 0x00)
			{
				proxy.Close();
                throw new ProxyException("Proxy authentication error: invalid username or password\r\nLog:\r\n" + Log);
			}
		}

		private void Connect(Socket proxy, IPAddress remoteHost, int remotePort)
		{
			// The request is version 5, CONNECT, reserved 0 and address type IPv4, then four
			// address bytes and the big-endian port, ten bytes in all. remoteHost must be IPv4,
			// since a 16-byte IPv6 address cannot be copied into this buffer.
			byte[] bRequest = new byte[10];
			bRequest[0] = 0x05;
			bRequest[1] = 0x01;
			bRequest[2] = 0x00;
			bRequest[3] = 0x01;

			remoteHost.GetAddressBytes().CopyTo(bRequest, 4);
			bRequest[8] = (byte)(remotePort >> 8);
			bRequest[9] = (byte)remotePort;

			byte[] bResponse = new byte[10];
			ExecuteCommand(proxy, bRequest, ref bResponse);

			byte ver = bResponse[0];
			switch (ver)
			{
				case 0x05:
					if (bResponse[1] != 0x00)
					{
						proxy.Close();

					    // Reply codes 1 to 8 index errors from 1, so 5 gives Connection refused;
					    // higher codes are reported as unknown.
					    if (bResponse[1] < 0x09)
						{
                            throw new ProxyException("Proxy error: " + errors[bResponse[1] - 1] + "\r\nLog:\r\n" + Log);
						}
						throw new ProxyException("Unknown proxy error\r\nLog:\r\n" + Log);
					}

					// The 10-byte reply buffer fits only an IPv4 bound address, so any other
					// address type is rejected.
					if (bResponse[3] != 0x01) // IPv4
					{
						proxy.Close();
                        throw new ProxyException("Unexpected address type\r\nLog:\r\n" + Log);
					}
					break;

				default:
					proxy.Close();
					throw new ProxyException("Invalid proxy response\r\nLog:\r\n" + Log);
			}
		}
	}
}
