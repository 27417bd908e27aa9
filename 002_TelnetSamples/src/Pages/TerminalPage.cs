using System.Text;
using System.Windows.Forms;
using ComponentPro.Net.Terminal;

namespace TelnetSamples.Pages
{
	// The connection and the keys.
	class TerminalPage : BasePage
	{
		private readonly TelnetTerminalControl _tc;
		private readonly NumericUpDown _timeout = new NumericUpDown { Maximum = 600000, Increment = 1000 };
		private readonly TextBox _terminalName = new TextBox();
		private readonly ComboBox _encoding = new ComboBox { Items = { "iso-8859-1", "utf-8", "us-ascii", "windows-1252" } };
		private readonly ComboBox _newLine = Dialog.List<TerminalNewLineType>(), _cursorKeys = Dialog.List<TerminalCursorKeys>(), _keysMode = Dialog.List<TerminalKeysMode>(),
			_homeAndEnd = Dialog.List<TerminalHomeAndEndKeys>(), _backspace = Dialog.List<TerminalBackspaceKey>();
		private readonly CheckBox _localEcho = new CheckBox { Text = "Local echo" };

		public TerminalPage(TelnetTerminalControl tc)
		{
			_tc = tc;
			Text = "Terminal";
			Dialog.AddFields(this, "Timeout (ms)", _timeout, "Terminal name", _terminalName, "Encoding", _encoding, "Enter sends", _newLine, "Cursor keys", _cursorKeys,
				"Held keys", _keysMode, "Home and End keys", _homeAndEnd, "Backspace sends", _backspace, "", _localEcho);
		}

		public override void UpdateData(bool updateUi)
		{
			if (updateUi)
			{
				Fill(_tc.Timeout, _tc.TerminalName, _tc.Encoding.BodyName, _tc.NewLineType, _tc.CursorKeys, _tc.KeysMode, _tc.HomeAndEndKeys, _tc.BackspaceKey, _tc.LocalEcho);
				return;
			}
			_tc.Timeout = (int)_timeout.Value;
			_tc.TerminalName = _terminalName.Text;
			_tc.Encoding = Encoding.GetEncoding(_encoding.Text);
			_tc.NewLineType = (TerminalNewLineType)_newLine.SelectedItem;
			_tc.CursorKeys = (TerminalCursorKeys)_cursorKeys.SelectedItem;
			_tc.KeysMode = (TerminalKeysMode)_keysMode.SelectedItem;
			_tc.HomeAndEndKeys = (TerminalHomeAndEndKeys)_homeAndEnd.SelectedItem;
			_tc.BackspaceKey = (TerminalBackspaceKey)_backspace.SelectedItem;
			_tc.LocalEcho = _localEcho.Checked;
		}

		// Main.LoadConfig's defaults.
		public override void Reset()
		{
			Fill(30000, "tterm", "iso-8859-1", TerminalNewLineType.CR, TerminalCursorKeys.Normal, TerminalKeysMode.Continual, 0, 0, false);
		}

		private void Fill(int timeout, string terminalName, string encoding, TerminalNewLineType newLine, TerminalCursorKeys cursorKeys, TerminalKeysMode keysMode,
			TerminalHomeAndEndKeys homeAndEnd, TerminalBackspaceKey backspace, bool localEcho)
		{
			_timeout.Value = timeout;
			_terminalName.Text = terminalName;
			_encoding.Text = encoding;
			_newLine.SelectedItem = newLine;
			_cursorKeys.SelectedItem = cursorKeys;
			_keysMode.SelectedItem = keysMode;
			_homeAndEnd.SelectedItem = homeAndEnd;
			_backspace.SelectedItem = backspace;
			_localEcho.Checked = localEcho;
		}
	}
}
