/*
 * Opens the TCP connection that a Telnet session runs on. It connects to the server itself, or,
 * when a proxy other than ProxyType.None is set, to the proxy. WebProxyEx.Open then asks that
 * proxy for a tunnel to the server. Stream is set only after the connect succeeds.
 */
using System;
using System.Net.Sockets;
using ComponentPro.Net.Terminal;

namespace ComponentPro.Net.Shell
{
	// The TCP connection to the server, opened directly or through the client's proxy.
	internal class TelnetSessionContext
	{
		internal readonly TcpClient Tcp = new TcpClient();
		private readonly TelnetClient _client;

		internal NetworkStream Stream { get; private set; }

		internal TelnetSessionContext(TelnetClient client)
		{
			_client = client;
		}

		// Connects within the client's Timeout, handshake included.
		internal void Open(string host, int port)
		{
			WebProxyEx proxy = _client.Proxy;
			bool proxied = proxy != null && proxy.ProxyType != ProxyType.None;
			IAsyncResult ar = Tcp.BeginConnect(proxied ? proxy.Server : host, proxied ? proxy.Port : port, null, null);
			if (!ar.AsyncWaitHandle.WaitOne(_client.Timeout))
			{
				Tcp.Close();
				throw new TimeoutException("The connection timed out.");
			}
			Tcp.EndConnect(ar);
			Stream = Tcp.GetStream();
			if (proxied)
			{
				// A proxy that never answers fails the handshake after Timeout milliseconds.
				// Setting 0 afterwards lets session reads wait for server data without limit.
				Tcp.ReceiveTimeout = _client.Timeout;
				proxy.Open(Stream, host, port);
				Tcp.ReceiveTimeout = 0;
			}
		}

		internal void Close()
		{
			Tcp.Close();
		}
	}
}
