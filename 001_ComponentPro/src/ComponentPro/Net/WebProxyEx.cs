/*
 * Negotiates a tunnel through a SOCKS4, SOCKS4a, SOCKS5 or HTTP CONNECT proxy on a stream that is
 * already connected. After that, the stream carries the Telnet session as if it were connected to
 * the server. Each reply is read to its exact length, so no byte after the handshake is consumed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ComponentPro.Net
{
	public enum ProxyType { None, Socks4, Socks4a, Socks5, HttpConnect }

	public enum ProxyHttpConnectAuthMethod { Basic }

	// A proxy that the Telnet session is tunnelled through.
	public class WebProxyEx
	{
		public string Server { get; set; }
		public int Port { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Domain { get; set; }
		public ProxyType ProxyType { get; set; }
		public ProxyHttpConnectAuthMethod AuthenticationMethod { get; set; }

		// Asks the proxy, connected on stream, for a tunnel to host:port.
		internal void Open(Stream stream, string host, int port)
		{
			byte[] user = Encoding.UTF8.GetBytes(UserName ?? ""), password = Encoding.UTF8.GetBytes(Password ?? ""), name = Encoding.ASCII.GetBytes(host), p = { (byte)(port >> 8), (byte)port }, r;
			switch (ProxyType)
			{
				case ProxyType.Socks4:
				case ProxyType.Socks4a:
					// SOCKS4a sends the address 0.0.0.1 and the host name after the user id.
					bool a = ProxyType == ProxyType.Socks4a;
					// The request is version 4, command 1 (connect), the port high byte first, the
					// host's first IPv4 address, the user id, and a zero byte.
					Send(stream, new byte[] { 4, 1 }, p, a ? new byte[] { 0, 0, 0, 1 } : Dns.GetHostAddresses(host).First(i => i.AddressFamily == AddressFamily.InterNetwork).GetAddressBytes(),
						user, new byte[1], a ? name.Concat(new byte[1]).ToArray() : new byte[0]);
					// The reply is 8 bytes, and 90 in the second byte means the connection was
					// granted.
					if ((r = Read(stream, 8))[1] != 90)
						throw new IOException("The SOCKS4 proxy refused the connection: reply " + r[1] + ".");
					break;
				case ProxyType.Socks5:
					// Offers method 0 (none), and also method 2 (user name and password) when a
					// user name is set.
					Send(stream, user.Length > 0 ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
					byte method = Read(stream, 2)[1];
					// RFC 1929 user name and password.
					if (method == 2)
						Send(stream, new byte[] { 1, (byte)user.Length }, user, new[] { (byte)password.Length }, password);
					// The password step must answer status 0. A method other than 0 or 2, such as
					// 255 for none acceptable, fails.
					if (method == 2 && Read(stream, 2)[1] != 0 || method != 0 && method != 2)
						throw new IOException("The SOCKS5 proxy refused the authentication.");
					// The target is sent as a domain name (address type 3), so the proxy resolves
					// it.
					Send(stream, new byte[] { 5, 1, 0, 3, (byte)name.Length }, name, p);
					// Reads version, reply, reserved, address type and one address byte. The rest
					// is 3 + 2 for IPv4, that byte's count + 2 for a name, and 15 + 2 for IPv6;
					// for example, a 9-byte name leaves 11.
					if ((r = Read(stream, 5))[1] != 0)
						throw new IOException("The SOCKS5 proxy refused the connection: reply " + r[1] + ".");
					// The bound address: IPv4, a name of r[4] bytes, or IPv6; then the port.
					Read(stream, (r[3] == 1 ? 3 : r[3] == 3 ? r[4] : 15) + 2);
					break;
				case ProxyType.HttpConnect:
					string target = host + ":" + port;
					string head = "CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n";
					if (user.Length > 0)
					{
						string login = string.IsNullOrEmpty(Domain) ? UserName : Domain + "\\" + UserName;
						// For example, user u with password p and no Domain gives Basic dTpw, the
						// Base64 of u:p.
						head += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + Password)) + "\r\n";
					}
					Send(stream, Encoding.ASCII.GetBytes(head + "\r\n"));
					// Reads the answer up to its blank line, byte by byte, so no Telnet data is taken.
					var answer = new StringBuilder();
					while (!answer.ToString().EndsWith("\r\n\r\n"))
					{
						answer.Append((char)Read(stream, 1)[0]);
					}
					string status = answer.ToString().Split('\r')[0];
					// The status code is the second word of the first line, as in HTTP/1.1 200
					// Connection established; anything else, such as 407, fails.
					if (status.Split(' ')[1] != "200")
						throw new IOException("The HTTP proxy refused the connection: " + status);
					break;
			}
		}

		private static void Send(Stream stream, params byte[][] parts)
		{
			byte[] data = parts.SelectMany(b => b).ToArray();
			stream.Write(data, 0, data.Length);
		}

		private static byte[] Read(Stream stream, int count)
		{
			byte[] data = new byte[count];
			// A stream read may return fewer bytes than asked, so this loops; a read of 0 means
			// the proxy closed the connection.
			for (int n = 0, got; n < count; n += got)
			{
				if ((got = stream.Read(data, n, count - n)) == 0)
					throw new IOException("The proxy closed the connection.");
			}
			return data;
		}
	}
}
