using System;
using System.IO;
using System.Net;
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
			var req = new MemoryStream();
			byte[] user = Encoding.UTF8.GetBytes(UserName ?? ""), p = { (byte)(port >> 8), (byte)port };
			switch (ProxyType)
			{
				case ProxyType.Socks4:
				case ProxyType.Socks4a:
					bool a = ProxyType == ProxyType.Socks4a;
					req.Write(new byte[] { 4, 1 }, 0, 2);
					req.Write(p, 0, 2);
					// SOCKS4a sends the address 0.0.0.1 and the host name after the user id.
					byte[] ip = a ? new byte[] { 0, 0, 0, 1 } : Array.Find(Dns.GetHostAddresses(host), i => i.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).GetAddressBytes();
					req.Write(ip, 0, 4);
					req.Write(user, 0, user.Length);
					req.WriteByte(0);
					if (a)
					{
						Write(req, Encoding.ASCII.GetBytes(host + "\0"));
					}
					Send(stream, req);
					byte[] r = Read(stream, 8);
					if (r[1] != 90)
						throw new IOException("The SOCKS4 proxy refused the connection: reply " + r[1] + ".");
					break;
				case ProxyType.Socks5:
					bool auth = !string.IsNullOrEmpty(UserName);
					Send(stream, auth ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
					byte method = Read(stream, 2)[1];
					if (method == 2)
					{
						// RFC 1929 user name and password.
						req.WriteByte(1);
						Write(req, user, true);
						Write(req, Encoding.UTF8.GetBytes(Password ?? ""), true);
						Send(stream, req);
						if (Read(stream, 2)[1] != 0)
							throw new IOException("The SOCKS5 proxy refused the user name and password.");
						req.SetLength(0);
					}
					else if (method != 0)
						throw new IOException("The SOCKS5 proxy accepts no offered authentication method.");
					req.Write(new byte[] { 5, 1, 0, 3 }, 0, 4);
					Write(req, Encoding.ASCII.GetBytes(host), true);
					req.Write(p, 0, 2);
					Send(stream, req);
					r = Read(stream, 5);
					if (r[1] != 0)
						throw new IOException("The SOCKS5 proxy refused the connection: reply " + r[1] + ".");
					// The bound address: IPv4, a name of r[4] bytes, or IPv6; then the port.
					Read(stream, (r[3] == 1 ? 3 : r[3] == 3 ? r[4] : 15) + 2);
					break;
				case ProxyType.HttpConnect:
					string target = host + ":" + port;
					string head = "CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n";
					if (!string.IsNullOrEmpty(UserName))
					{
						string name = string.IsNullOrEmpty(Domain) ? UserName : Domain + "\\" + UserName;
						head += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(name + ":" + Password)) + "\r\n";
					}
					Send(stream, Encoding.ASCII.GetBytes(head + "\r\n"));
					// Reads the answer up to its blank line, byte by byte, so no Telnet data is taken.
					var answer = new StringBuilder();
					while (!answer.ToString().EndsWith("\r\n\r\n"))
					{
						answer.Append((char)Read(stream, 1)[0]);
					}
					string status = answer.ToString().Split('\r')[0];
					if (status.Split(' ')[1] != "200")
						throw new IOException("The HTTP proxy refused the connection: " + status);
					break;
			}
		}

		private static void Write(MemoryStream req, byte[] data, bool counted = false)
		{
			if (counted)
				req.WriteByte((byte)data.Length);
			req.Write(data, 0, data.Length);
		}

		private static void Send(Stream stream, MemoryStream req)
		{
			Send(stream, req.ToArray());
		}

		private static void Send(Stream stream, byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		private static byte[] Read(Stream stream, int count)
		{
			byte[] data = new byte[count];
			for (int n = 0, got; n < count; n += got)
			{
				if ((got = stream.Read(data, n, count - n)) == 0)
					throw new IOException("The proxy closed the connection.");
			}
			return data;
		}
	}
}
