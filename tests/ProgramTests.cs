using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ComponentPro.Net;
using ComponentPro.Net.Terminal;
using TelnetSamples;
using Xunit;

public class ProgramTests
{
	private static void Clear()
	{
		foreach (string name in Application.UserAppDataRegistry.GetValueNames())
			Application.UserAppDataRegistry.DeleteValue(name);
	}

	private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => All(x).Prepend(x));

	private static void Click(Form form, string button)
	{
		All(form).OfType<Button>().First(b => b.Text == button).PerformClick();
	}

	private static string Settings(TelnetTerminalControl t) => string.Join(",", t.Timeout, t.TerminalName, t.NewLineType, t.CursorKeys, t.KeysMode, t.HomeAndEndKeys, t.BackspaceKey,
		t.Encoding.BodyName, t.AutoWrap, t.LocalEcho, t.NormalCursorColorIndex, t.BackColorIndex, t.ForeColorIndex, t.CursorStyles, t.AllowCopyingToClipboard, t.AllowPastingFromClipboard);

	private const string Defaults = "30000,tterm,CR,Normal,Continual,Standard,Delete,iso-8859-1,True,False,10,0,7,Block,True,True";

	private static TelnetTerminalControl Terminal(Main main) => main.Controls.OfType<TelnetTerminalControl>().Single();

	[Fact]
	public void LoginInfoKeepsSettings()
	{
		Clear();
		var defaults = LoginInfo.LoadConfig();
		Assert.Equal(("", 23, 1080, ProxyType.None), (defaults.Server, defaults.Port, defaults.ProxyPort, defaults.ProxyType));
		var saved = new LoginInfo { Server = "h", Port = 2323, ProxyServer = "p", ProxyPort = 8888, ProxyUser = "u", ProxyPassword = "pw", ProxyDomain = "d", ProxyType = ProxyType.HttpConnect };
		saved.SaveConfig();
		var loaded = LoginInfo.LoadConfig();
		foreach (var property in typeof(LoginInfo).GetProperties())
			Assert.Equal(property.GetValue(saved), property.GetValue(loaded));
	}

	[Fact]
	public void MainKeepsSettings()
	{
		Clear();
		var main = new Main();
		var tc = Terminal(main);
		var designer = (tc.NewLineType, tc.CursorKeys, tc.KeysMode);
		main.LoadConfig();
		Assert.Equal(designer, (tc.NewLineType, tc.CursorKeys, tc.KeysMode));
		Assert.Equal(Defaults, Settings(tc));
		tc.Timeout = 5000;
		tc.TerminalName = "vt100";
		tc.NewLineType = TerminalNewLineType.LF;
		tc.CursorKeys = TerminalCursorKeys.Application;
		tc.KeysMode = TerminalKeysMode.Single;
		tc.HomeAndEndKeys = TerminalHomeAndEndKeys.Application;
		tc.BackspaceKey = TerminalBackspaceKey.ControlH;
		tc.Encoding = Encoding.UTF8;
		tc.AutoWrap = false;
		tc.LocalEcho = true;
		tc.NormalCursorColorIndex = 1;
		tc.BackColorIndex = 4;
		tc.ForeColorIndex = 15;
		tc.CursorStyles = TerminalCursorStyles.Underline;
		tc.AllowCopyingToClipboard = tc.AllowPastingFromClipboard = false;
		main.SaveConfig();
		var again = new Main();
		again.LoadConfig();
		Assert.Equal(Settings(tc), Settings(Terminal(again)));
	}

	[Fact]
	public void SettingsDialogAppliesAndResets()
	{
		var tc = new TelnetTerminalControl { Timeout = 1000, ForeColorIndex = 3 };
		using (var config = new Config(tc))
		{
			config.Show();
			All(config).OfType<NumericUpDown>().First().Value = 2000;
			Click(config, "OK");
			Assert.Equal((2000, 3), (tc.Timeout, tc.ForeColorIndex));
			Click(config, "Reset");
			Click(config, "OK");
		}
		Assert.Equal(Defaults, Settings(tc));
	}

	[Fact]
	public void LoginDialogWritesFields()
	{
		var info = new LoginInfo { ProxyPort = 1080 };
		using (var login = new Login(info))
		{
			login.Show();
			login.Controls.OfType<TextBox>().First().Text = "host";
			login.Controls.OfType<NumericUpDown>().First().Value = 2323;
			login.Controls.OfType<ComboBox>().First().SelectedItem = ProxyType.Socks5;
			Click(login, "OK");
		}
		Assert.Equal(("host", 2323, ProxyType.Socks5, 1080), (info.Server, info.Port, info.ProxyType, info.ProxyPort));
	}

	[Fact]
	public void ClosingWhileConnectedEndsRecording()
	{
		Clear();
		var listener = ConnectionTests.Listen();
		var login = LoginInfo.LoadConfig();
		(login.Server, login.Port) = ("127.0.0.1", ConnectionTests.Port(listener));
		login.SaveConfig();
		var main = new Main();
		main.Show();
		typeof(Main).GetMethod("Connect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null);
		var peer = listener.AcceptTcpClient();
		// Connect hides the close button until it completes.
		ControlTests.Pump(() => main.ControlBox);
		var file = new MemoryStream();
		Terminal(main).StartRecording(new StreamWriter(file));
		main.Close();
		Assert.False(file.CanWrite);
		System.GC.KeepAlive(peer);
	}
}
