using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
namespace PridaDex {
	/// <summary>
	/// Resolves MX host names by sending raw UDP DNS queries to every DNS server configured on the
	/// local network interfaces.
	/// </summary>
	internal class MailServerNameResolver {
		private struct MailServer {
			public readonly int Preference;
			public readonly string Server;
			public MailServer(int preference, string server) {
				this.Preference = preference;
				this.Server = server;
			}
		}
		private static readonly Random rng = new Random();

		public string[] GetMXServersFromEmail(string email, int timeout) {
			// The timeout is split across three attempts per server. For example, 3000 ms becomes
			// (3000 + 150) / 3 = 1050 ms for the first receive, and each later attempt adds 100
			// ms.
			timeout = (timeout + 150) / 3;
			string domainName = email.Substring(email.IndexOf('@') + 1);
			List<IPAddress> dnsList = this.GetDnsList();
			string[] mxRecords = new string[0];
			// Stops at the first server that yields at least one MX host. The result is empty if
			// none does, including when no DNS server is configured.
			for (int i = 0; i < dnsList.Count && mxRecords.Length == 0; i++) {
				int attempt = 0;
				do {
					using (Socket sock = new Socket(dnsList[i].AddressFamily, SocketType.Dgram, ProtocolType.Udp)) {
						sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout + attempt * 100);
						IPEndPoint dnsEndPoint = new IPEndPoint(dnsList[i], 53);
						byte[] mxQuery = this.CreateMXQuery(domainName);
						sock.SendTo(mxQuery, mxQuery.Length, SocketFlags.None, dnsEndPoint);
						// 512 bytes is the classic UDP DNS message limit, so longer replies are
						// cut short.
						byte[] response = new byte[512];
						try {
							sock.Receive(response);
							// Only a reply whose 2-byte ID matches the query is parsed. A receive
							// timeout or parse error is swallowed and counts as a failed attempt.
							if (response[0] == mxQuery[0] && response[1] == mxQuery[1])
								mxRecords = this.GetMXRecords(response);
						} catch {
						}
					}
				} while (++attempt < 3 && mxRecords.Length == 0);
			}
			return mxRecords;
		}
		private string[] GetMXRecords(byte[] response) {
			List<MailServer> mailServers = new List<MailServer>();
			// Skip the 12-byte header, then the question name and its 4 bytes of type and class.
			int idx = 12;
			this.GetDomain(response, ref idx);
			idx += 4;
			// Skip the first answer's owner name, type and class, so each loop pass starts at a
			// TTL.
			this.GetDomain(response, ref idx);
			idx += 4;
			// ANCOUNT, big-endian in header bytes 6 and 7.
			int answerRRs = response[6] * 256 + response[7];
			for (int i = 0; i < answerRRs; i++) {
				// Skip the 4-byte TTL to reach RDLENGTH.
				idx += 4;
				int len = response[idx] * 256 + response[idx + 1];
				string server = "";
				int pref = this.GetMXRecord(response, idx, ref server);
				if (server != "")
					mailServers.Add(new MailServer(pref, server));
				// Skip RDLENGTH and RDATA, then the next answer's name, type and class, leaving
				// idx on the next TTL again.
				idx += len + 2;
				this.GetDomain(response, ref idx);
				idx += 4;
			}
			// Lower preference comes first. List.Sort is unstable, so hosts with equal preference
			// have no fixed order.
			mailServers.Sort((x, y) => x.Preference - y.Preference);
			string[] result = new string[mailServers.Count];
			for (int i = 0; i < mailServers.Count; i++)
				result[i] = mailServers[i].Server;
			return result;
		}
		private byte[] CreateMXQuery(string domainName) {
			using (MemoryStream stream = new MemoryStream()) {
				byte[] id = new byte[2];
				// A random ID lets the reply be matched to this query.
				MailServerNameResolver.rng.NextBytes(id);
				stream.Write(id, 0, 2);
				// 0x01 in the first flags byte sets "recursion desired".
				stream.WriteByte(0x01);				//Flags 1
				stream.WriteByte(0x00);				//Flags 2
				stream.WriteByte(0x00);				//Questions (2 bytes)
				stream.WriteByte(0x01);
				stream.WriteByte(0x00);				//AnswerRRs (2 bytes)
				stream.WriteByte(0x00);
				stream.WriteByte(0x00);				//AuthorityRRs (2 bytes)
				stream.WriteByte(0x00);
				stream.WriteByte(0x00);				//AdditionalRRs (2 bytes)
				stream.WriteByte(0x00);

				//Split the domain name by '.' and add each part preceded by its length
				char[] splitChar = new char[] { '.' };
				string[] parts = domainName.Split(splitChar);
				byte[] labelBytes;
				foreach (string s in parts) {
					labelBytes = Encoding.ASCII.GetBytes(s);
					// Each label is prefixed by its one-byte length, e.g. "mail.example.com"
					// becomes 4 mail 7 example 3 com 0.
					stream.WriteByte((byte)labelBytes.Length);
					stream.Write(labelBytes, 0, labelBytes.Length);
				}

				stream.WriteByte(0x00);             // End of name (0x00)

				stream.WriteByte(0x00);             // Type = MX (15) (2 bytes)
				stream.WriteByte(0x0f);
				stream.WriteByte(0x00);             // Class = IN (1) (2 bytes)
				stream.WriteByte(0x01);

				return stream.ToArray();
			}
		}
		private List<IPAddress> GetDnsList() {
			// Keyed by text form so a server listed on several interfaces is queried once.
			Dictionary<string, IPAddress> dnsList = new Dictionary<string, IPAddress>();
			foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces()) {
				foreach (IPAddress ipAddress in n.GetIPProperties().DnsAddresses)
					dnsList[ipAddress.ToString()] = ipAddress;
			}
			return new List<IPAddress>(dnsList.Values);
		}
		/// <summary>
		/// Read a single MX record from the response, returning its 
		/// preference. Domain name is read into "server" (supports name
		/// compression, where the domain name can simply be a pointer
		/// to another part of the response).
		/// </summary>
		/// <param name="response">The response from the server.</param>
		/// <param name="idx">The location of the record in the response.</param>
		/// <param name="server">Hostname of the MX server.</param>
		/// <returns></returns>
		private int GetMXRecord(byte[] response, int idx, ref string server) {
			// Record data length
			int len = response[idx] * 256 + response[idx + 1];
			idx += 2;
			// An empty record yields an empty server, which the caller skips.
			if (len == 0) {
				server = "";
				return 0;
			}
			// Preference
			int pref = response[idx] * 256 + response[idx + 1];
			idx += 2;
			server = this.GetDomain(response, ref idx);
			return pref;
		}
		private string GetDomain(byte[] response, ref int idx) {
			string result = "";
			int start = idx;
			while (response[idx] != 0) {
				// Compression technique used - top 2 bits are set
				if ((response[idx] & 0xC0) == 0xC0) {
					// Pointer to elsewhere in packet
					// Next byte holds the pointer, so have to take 0x3F because the 
					// top 2 bits of the preceding byte are flags
					// Note: the pointer must refer to a position before this name
					int idx2 = (response[idx] * 256 + response[idx + 1]) & 0x3FFF;
					// Only backward pointers are followed, so pointer loops cannot recurse
					// forever. InvalidDataException is caught by the caller as a failed attempt.
					if (idx2 >= start)
						throw new InvalidDataException();
					// A pointer ends the name, so there is no trailing zero to skip after it.
					idx += 2;
					return result + (result == "" ? "" : ".") + this.GetDomain(response, ref idx2);
				} else {
					// Length of name part
					byte[] labelBytes = new byte[response[idx]];
					Array.Copy(response, idx + 1, labelBytes, 0, labelBytes.Length);
					result += (result != "" ? "." : "") + Encoding.ASCII.GetString(labelBytes);
					idx += 1 + labelBytes.Length;
				}
			}
			// Skip trailing 0
			idx++;
			return result;
		}
	}
}
