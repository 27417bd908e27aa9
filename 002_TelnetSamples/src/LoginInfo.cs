/*
 * Holds the server and proxy connection settings and stores them through Util's property calls.
 * SaveConfig writes each setting under its own key, with the two enum values saved as ints. The
 * static LoadConfig reads the same keys into a new instance, supplying defaults and casting the
 * ints back to the enums. The key names must match in both methods, or a saved value is never read
 * back and its default is used instead.
 */
using System.Windows.Forms;
using ComponentPro.Net;

namespace TelnetSamples
{
	public class LoginInfo
	{
		private string _server;
		private int _port;
		private string _proxyServer;
		private int _proxyPort;
		private string _proxyUser;
		private string _proxyPassword;
		private string _proxyDomain;
		private ProxyType _proxyType;
		private ProxyHttpConnectAuthMethod _proxyMethod;

		public string Server
		{
			get
			{
				return _server;
			}
			set
			{
				_server = value;
			}
		}

		public int Port
		{
			get
			{
				return _port;
			}
			set
			{
				_port = value;
			}
		}

		public string ProxyServer
		{
			get
			{
				return _proxyServer;
			}
			set
			{
				_proxyServer = value;
			}
		}

		public int ProxyPort
		{
			get
			{
				return _proxyPort;
			}
			set
			{
				_proxyPort = value;
			}
		}

		public string ProxyUser
		{
			get
			{
				return _proxyUser;
			}
			set
			{
				_proxyUser = value;
			}
		}

		public string ProxyPassword
		{
			get
			{
				return _proxyPassword;
			}
			set
			{
				_proxyPassword = value;
			}
		}

		public string ProxyDomain
		{
			get
			{
				return _proxyDomain;
			}
			set
			{
				_proxyDomain = value;
			}
		}

		public ProxyType ProxyType
		{
			get
			{
				return _proxyType;
			}
			set
			{
				_proxyType = value;
			}
		}

		public ProxyHttpConnectAuthMethod ProxyMethod
		{
			get
			{
				return _proxyMethod;
			}
			set
			{
				_proxyMethod = value;
			}
		}

		public void SaveConfig()
		{
			Util.SaveProperty("Server", Server);
			Util.SaveProperty("Port", Port);
			Util.SaveProperty("ProxyServer", ProxyServer);
			Util.SaveProperty("ProxyPort", ProxyPort);
			Util.SaveProperty("ProxyUser", ProxyUser);
			Util.SaveProperty("ProxyPassword", ProxyPassword);
			Util.SaveProperty("ProxyDomain", ProxyDomain);
			// Enums are stored as their integer values, so renumbering the enum members would
			// change what existing saved values mean on load.
			Util.SaveProperty("ProxyType", (int)ProxyType);
			Util.SaveProperty("ProxyMethod", (int)ProxyMethod);
		}

		public static LoginInfo LoadConfig()
		{
			LoginInfo login = new LoginInfo();
			// The stored value is cast directly to string, so anything other than a string or null
			// under this key throws on load.
			login.Server = (string)Util.GetProperty("Server", string.Empty);
			// Defaults apply when a key has no stored value: port 23, proxy port 1080, empty
			// strings for the text settings and 0 for both enums.
			login.Port = Util.GetIntProperty("Port", 23);
			login.ProxyServer = (string)Util.GetProperty("ProxyServer", string.Empty);
			login.ProxyPort = Util.GetIntProperty("ProxyPort", 1080);
			login.ProxyUser = (string)Util.GetProperty("ProxyUser", string.Empty);
			login.ProxyPassword = (string)Util.GetProperty("ProxyPassword", string.Empty);
			login.ProxyDomain = (string)Util.GetProperty("ProxyDomain", string.Empty);
			login.ProxyType = (ProxyType)Util.GetIntProperty("ProxyType", 0);
			login.ProxyMethod = (ProxyHttpConnectAuthMethod)Util.GetIntProperty("ProxyMethod", 0);
			return login;
		}
	}
}
