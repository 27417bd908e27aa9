using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ComponentPro.Net;
using ComponentPro.Net.Terminal;
using Xunit;
using static ConnectionTests;

public class ControlTests
{
	// Passes keys as Windows Forms does.
	private class Terminal : TelnetTerminalControl
	{
		public void Key(Keys key, char c = '\0')
		{
			var e = new KeyEventArgs(key);
			OnKeyDown(e);
			if (!e.SuppressKeyPress && c != 0)
				OnKeyPress(new KeyPressEventArgs(c));
			OnKeyUp(e);
		}
	}

	internal static void Pump(Func<bool> done)
	{
		for (int i = 0; i < 500 && !done(); i++)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		Assert.True(done());
	}

	[Fact]
	public void Session()
	{
		var listener = Listen();
		var tc = new Terminal { Encoding = Encoding.UTF8, Size = new Size(400, 200) };
		AsyncCompletedEventArgs completed = null;
		var states = "";
		tc.ConnectCompleted += (s, e) => completed = e;
		tc.StateChanged += (s, e) => states += e.State;
		tc.CreateControl();
		tc.ConnectAsync("127.0.0.1", Port(listener), null);
		var peer = listener.AcceptTcpClient().GetStream();
		Pump(() => completed != null);
		Assert.Null(completed.Error);
		var record = new StringWriter();
		tc.StartRecording(record);
		peer.Write(B("h", 0xc3), 0, 2);
		Thread.Sleep(100);
		peer.Write(B(0xa9, "\x1b[31mred"), 0, 9);
		Pump(() => tc.Screen.GetText(0, 5) == "h\u00e9red");
		tc.StopRecording(false);
		Assert.Equal("h\u00e9\x1b[31mred", record.ToString());

		tc.NewLineType = TerminalNewLineType.CR;
		tc.Key(Keys.Enter);
		tc.Key(Keys.Up);
		tc.Key(Keys.Back);
		tc.NewLineType = TerminalNewLineType.LF;
		tc.CursorKeys = TerminalCursorKeys.Application;
		tc.BackspaceKey = TerminalBackspaceKey.ControlH;
		tc.LocalEcho = true;
		tc.Key(Keys.Enter);
		tc.Key(Keys.Up);
		tc.Key(Keys.Back);
		tc.Key(Keys.X, 'x');
		Expect(peer, "\r\x1b[A", 127, "\n\x1bOA", 8, "x");
		Assert.Equal("h\u00e9red\r\nx", tc.Screen.GetText(0, tc.Screen.Columns + 1));

		string file = Path.GetTempFileName();
		tc.Save(file, ScreenshotFileFormat.ANSI);
		Assert.StartsWith("\x1b[0mh\u00e9\x1b[0;31mred\x1b[0m ", File.ReadAllText(file));
		tc.Save(file, ScreenshotFileFormat.HTML);
		Assert.Contains("<span style=\"color:Silver;background:Black\">h&#233;</span><span style=\"color:Maroon;background:Black\">red", File.ReadAllText(file, Encoding.UTF8));
		tc.Save(file + ".png", ScreenshotFileFormat.Unknown);
		using (var image = Image.FromFile(file + ".png"))
			Assert.Equal(ImageFormat.Png.Guid, image.RawFormat.Guid);

		peer.Close();
		Pump(() => states == "StartStop");
	}

	[Fact]
	public void DisconnectDuringConnect()
	{
		var listener = Listen();
		var tc = new TelnetTerminalControl { Proxy = new WebProxyEx { Server = "127.0.0.1", Port = Port(listener), ProxyType = ProxyType.Socks5 } };
		AsyncCompletedEventArgs completed = null;
		tc.ConnectCompleted += (s, e) => completed = e;
		tc.StateChanged += (s, e) => Assert.Fail("no session");
		tc.CreateControl();
		tc.ConnectAsync("host", 23, null);
		listener.AcceptTcpClient();
		tc.Disconnect();
		Pump(() => completed != null);
		Assert.IsType<OperationCanceledException>(completed.Error);
		tc.Disconnect();
	}
}
