/*
 * Builds a terminal shell for a Telnet session by wrapping the session context and client in a
 * Telnet shell channel for the base shell.
 */
#region Using Directives

using ComponentPro.IO;
using System.Threading;
using ComponentPro.ComponentModel.Resources;
using ComponentPro.Net.Shared.Resources;
using ComponentPro.Net.Shell;

#endregion


namespace ComponentPro.Net.Terminal
{
    internal class TelnetShell : TerminalShell
    {
        internal TelnetShell(TelnetSessionContext connection, TelnetClient client)
            : base(new TelnetShellChannel(connection, client), client)
        {
            // The shell starts with the same timeout as the client it runs over.
            Timeout = client.Timeout;
        }
    }
}
