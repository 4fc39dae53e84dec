/*
 * Connects directly to the target over TCP through CreateSocket, with no proxy handshake.
 */
using System.Net;
namespace PridaDex {
	internal class NoProxySocket : ProxySocket {
		protected override void Connect(IPAddress remoteHost, int remotePort) {
			this.BaseSocket = this.CreateSocket(remoteHost, remotePort);
		}
	}
}
