using System.Windows.Forms;
using ComponentPro.Net;

namespace TelnetSamples
{
	// Asks for the server and the proxy; OK writes them into the LoginInfo.
	class Login : Dialog
	{
		private readonly LoginInfo _info;
		private readonly TextBox _server = new TextBox(), _proxyServer = new TextBox(), _proxyUser = new TextBox(), _proxyPassword = new TextBox { PasswordChar = '*' }, _proxyDomain = new TextBox();
		private readonly NumericUpDown _port = new NumericUpDown { Maximum = 65535 }, _proxyPort = new NumericUpDown { Maximum = 65535 };
		private readonly ComboBox _proxyType = List<ProxyType>(), _proxyMethod = List<ProxyHttpConnectAuthMethod>();

		public Login(LoginInfo info) : base("Connect", 253)
		{
			_info = info;
			AddFields(this, "Server", _server, "Port", _port, "Proxy type", _proxyType, "Proxy server", _proxyServer, "Proxy port", _proxyPort,
				"Proxy user", _proxyUser, "Proxy password", _proxyPassword, "Proxy domain", _proxyDomain, "Proxy authentication", _proxyMethod);
			_server.Text = info.Server;
			_port.Value = info.Port;
			_proxyType.SelectedItem = info.ProxyType;
			_proxyServer.Text = info.ProxyServer;
			_proxyPort.Value = info.ProxyPort;
			_proxyUser.Text = info.ProxyUser;
			_proxyPassword.Text = info.ProxyPassword;
			_proxyDomain.Text = info.ProxyDomain;
			_proxyMethod.SelectedItem = info.ProxyMethod;
		}

		protected override void Apply()
		{
			_info.Server = _server.Text;
			_info.Port = (int)_port.Value;
			_info.ProxyType = (ProxyType)_proxyType.SelectedItem;
			_info.ProxyServer = _proxyServer.Text;
			_info.ProxyPort = (int)_proxyPort.Value;
			_info.ProxyUser = _proxyUser.Text;
			_info.ProxyPassword = _proxyPassword.Text;
			_info.ProxyDomain = _proxyDomain.Text;
			_info.ProxyMethod = (ProxyHttpConnectAuthMethod)_proxyMethod.SelectedItem;
		}
	}
}
