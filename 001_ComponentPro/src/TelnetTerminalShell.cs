/*
 * Builds a terminal shell over a Telnet session through a Telnet-specific channel, taking the
 * client's timeout.
 */
using ComponentPro.Net.Shell;
using ComponentPro.Net.Terminal;
using System.Threading;

internal class TelnetTerminalShell : TerminalShell
{
	internal TelnetTerminalShell(TelnetSessionContext session, TelnetClient client) : base(new TelnetShellChannel(session, client), client)
	{
		// The shell's timeout is set from the client's when the shell is constructed.
		this.Timeout = client.Timeout;
	}
}
