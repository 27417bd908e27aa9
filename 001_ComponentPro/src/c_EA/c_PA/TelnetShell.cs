using System.Net.Sockets;
using System.Threading;
using c_EA.c_PA;
using c_EA.c_ND;
using c_EA.c_TE;

namespace c_EA.c_PA
{
	internal class TelnetShell : ComponentPro.Net.Terminal.TerminalShell
	{
		internal TelnetShell(c_T1 channel, ComponentPro.Net.Terminal.TelnetClient client)
			: base(new c_XNY(channel, client), client)
		{
			// Starts with the client's timeout so shell operations match the connection's
			// configured timeout.
			Timeout=client.Timeout;
		}
	}
}
