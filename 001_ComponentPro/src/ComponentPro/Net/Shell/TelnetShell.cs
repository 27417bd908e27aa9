/*
 * Adapts a Telnet session context and client into a terminal shell, taking the client's timeout
 * when constructed.
 */
using System.Net.Sockets;
using System.Threading;

namespace ComponentPro.Net.Shell
{
	internal class TelnetShell : ComponentPro.Net.Terminal.TerminalShell
	{
		internal TelnetShell(TelnetSessionContext channel, ComponentPro.Net.Terminal.TelnetClient client)
			: base(new TelnetShellChannel(channel, client), client)
		{
			Timeout=client.Timeout;
		}
	}
}
