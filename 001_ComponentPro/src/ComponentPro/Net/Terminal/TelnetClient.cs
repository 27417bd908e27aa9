using ComponentPro.Net.Shell;

namespace ComponentPro.Net.Terminal
{
	// Opens Telnet sessions.
	public class TelnetClient
	{
		private TelnetSessionContext _session;
		private TerminalShell _shell;

		// Milliseconds for connecting and sending.
		public int Timeout { get; set; } = 30000;
		public string TerminalName { get; set; } = "ansi";
		public WebProxyEx Proxy { get; set; }
		public int Columns { get; private set; } = 80;
		public int Rows { get; private set; } = 24;

		// Opens a session to host:port and returns its shell, not yet started.
		internal TerminalShell Connect(string host, int port)
		{
			_session = new TelnetSessionContext(this);
			_session.Open(host, port);
			return _shell = new TelnetTerminalShell(_session, this);
		}

		// Tells the server of the new size.
		public void SetWindowSize(int columns, int rows)
		{
			Columns = columns;
			Rows = rows;
			_shell?.Channel.SendWindowSize();
		}

		// Ends the session, or the connect under way.
		internal void Close()
		{
			_session?.Close();
			_shell = null;
		}
	}
}
