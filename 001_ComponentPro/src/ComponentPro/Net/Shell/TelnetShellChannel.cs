/*
 * Speaks Telnet over the session's stream. Read strips commands out of the received bytes with a
 * state machine kept in _state across calls, so a command split between two reads is still parsed.
 * It answers option requests and terminal-type queries as it meets them. Writes come both from the
 * reader thread (answers) and from the UI thread (Send, SendWindowSize), so Write serializes them
 * with a lock.
 */
using System.Collections.Generic;
using System.Text;
using ComponentPro.Net.Terminal;

namespace ComponentPro.Net.Shell
{
	// The Telnet protocol (RFC 854) over a session: commands are taken out of received data and
	// the server's option requests answered.
	internal class TelnetShellChannel
	{
		private const byte Se = 240, Sb = 250, Will = 251, Wont = 252, Do = 253, Dont = 254, Iac = 255;
		private const byte Echo = 1, SuppressGoAhead = 3, TerminalType = 24, WindowSize = 31;
		private readonly TelnetSessionContext _session;
		private readonly TelnetClient _client;
		private readonly List<byte> _sub = new List<byte>();
		/// <summary>
		/// 0 is plain data, 1 is after IAC, 2 is awaiting the option after WILL, WONT, DO or DONT,
		/// 3 is inside SB, and 4 is after IAC inside SB.
		/// </summary>
		private int _state;
		private byte _verb;
		private bool _windowSize;

		internal TelnetShellChannel(TelnetSessionContext session, TelnetClient client)
		{
			_session = session;
			_client = client;
		}

		// Fills buffer with received data, commands taken out; 0 when the server closed the session.
		internal int Read(byte[] buffer)
		{
			// raw is the size of buffer and each raw byte adds at most one output byte, so buffer
			// cannot overflow. The loop reads again while a read held only commands, so 0 is
			// returned only at end of stream.
			byte[] raw = new byte[buffer.Length];
			int count = 0;
			while (count == 0)
			{
				int n = _session.Stream.Read(raw, 0, raw.Length);
				if (n == 0)
					return 0;
				for (int i = 0; i < n; i++)
				{
					byte b = raw[i];
					switch (_state)
					{
						case 0:
							if (b == Iac)
								_state = 1;
							else
								buffer[count++] = b;
							break;
						case 1: // after IAC
							// Bytes 251-254 take an option, IAC IAC is a literal 255, and any
							// other command is dropped.
							_state = b >= Will && b < Iac ? 2 : b == Sb ? 3 : 0;
							_verb = b;
							_sub.Clear();
							if (b == Iac)
								buffer[count++] = b;
							break;
						case 2:
							_state = 0;
							Answer(b);
							break;
						case 3: // subnegotiation
							if (b == Iac)
								_state = 4;
							else
								_sub.Add(b);
							break;
						case 4: // IAC in a subnegotiation
							_state = b == Se ? 0 : 3;
							if (b == Iac)
								_sub.Add(b);
							// SB TERMINAL-TYPE SEND (RFC 1091)
							if (b == Se && _sub.Count > 1 && _sub[0] == TerminalType && _sub[1] == 1)
							{
								var reply = new List<byte> { Iac, Sb, TerminalType, 0 };
								reply.AddRange(Encoding.ASCII.GetBytes(_client.TerminalName));
								Write(reply, Iac, Se);
							}
							break;
					}
				}
			}
			return count;
		}

		private void Answer(byte option)
		{
			// Only DO TERMINAL-TYPE and DO NAWS (answered WILL) and WILL ECHO and WILL
			// SUPPRESS-GO-AHEAD (answered DO) are accepted; every other request gets WONT or DONT.
			bool agreed = _verb == Do ? option == TerminalType || option == WindowSize : _verb == Will && (option == Echo || option == SuppressGoAhead);
			byte answer = _verb == Do || _verb == Dont ? (agreed ? Will : Wont) : agreed ? Do : Dont;
			Write(new List<byte>(), Iac, answer, option);
			if (option == WindowSize)
			{
				_windowSize = agreed;
				SendWindowSize();
			}
		}

		// NAWS (RFC 1073), once the server has asked for it.
		internal void SendWindowSize()
		{
			if (!_windowSize)
				return;
			var data = new List<byte> { Iac, Sb, WindowSize };
			// Width then height, each as a 16-bit value with the high byte first; for example,
			// 80x24 gives 0 80 0 24. Add doubles any 255 byte.
			Add(data, new[] { (byte)(_client.Columns >> 8), (byte)_client.Columns, (byte)(_client.Rows >> 8), (byte)_client.Rows });
			Write(data, Iac, Se);
		}

		internal void Send(byte[] data, int timeout)
		{
			var escaped = new List<byte>();
			Add(escaped, data);
			// Add doubles each 255 in the data so the server does not take it for IAC.
			_session.Tcp.SendTimeout = timeout;
			Write(escaped);
		}

		internal void Close()
		{
			_session.Close();
		}

		// Adds data with each 255 doubled.
		private static void Add(List<byte> list, byte[] data)
		{
			foreach (byte b in data)
			{
				list.Add(b);
				if (b == Iac)
					list.Add(b);
			}
		}

		private void Write(List<byte> data, params byte[] tail)
		{
			data.AddRange(tail);
			lock (_sub)
			{
				_session.Stream.Write(data.ToArray(), 0, data.Count);
			}
		}
	}
}
