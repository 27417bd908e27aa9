using System;
using System.IO;
using System.Threading;
using ComponentPro.Net.Shell;

namespace ComponentPro.Net.Terminal
{
	// The base shell: reads its channel on a background thread and hands what it receives to its owner.
	internal class TerminalShell
	{
		internal readonly TelnetShellChannel Channel;

		// Milliseconds that a send may take.
		public int Timeout { get; set; }

		internal event Action<byte[], int> DataReceived;

		// Raised when the session has ended.
		internal event EventHandler Closed;

		internal TerminalShell(TelnetShellChannel channel, TelnetClient client)
		{
			Channel = channel;
		}

		internal void Start()
		{
			new Thread(Run) { IsBackground = true }.Start();
		}

		private void Run()
		{
			byte[] buffer = new byte[4096];
			try
			{
				for (int n; (n = Channel.Read(buffer)) > 0;)
				{
					DataReceived?.Invoke(buffer, n);
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			Closed?.Invoke(this, EventArgs.Empty);
		}

		internal void Send(byte[] data)
		{
			Channel.Send(data, Timeout);
		}

		internal void Close()
		{
			Channel.Close();
		}
	}
}
