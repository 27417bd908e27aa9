using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentPro.Net.Terminal;

namespace TelnetSamples.Pages
{
	// The screen, its colours and the clipboard.
	class DisplayPage : BasePage
	{
		private readonly TelnetTerminalControl _tc;
		private readonly ComboBox _cursorStyle = Dialog.List<TerminalCursorStyles>();
		// Items in palette order, so that an item's index is the colour index.
		private readonly ColoredComboBox _cursorColor = Colors(), _backColor = Colors(), _foreColor = Colors();
		private readonly CheckBox _autoWrap = new CheckBox { Text = "Wrap at the right edge" }, _allowCopying = new CheckBox { Text = "Copy the selection" },
			_allowPasting = new CheckBox { Text = "Paste with the right button" };

		public DisplayPage(TelnetTerminalControl tc)
		{
			_tc = tc;
			Text = "Display";
			Dialog.AddFields(this, "Cursor", _cursorStyle, "Cursor colour", _cursorColor, "Background colour", _backColor, "Text colour", _foreColor,
				"", _autoWrap, "Clipboard", _allowCopying, "", _allowPasting);
		}

		private static ColoredComboBox Colors()
		{
			return new ColoredComboBox { Colors = TelnetTerminalControl.Palette.Select(c => new KeyValuePair<string, Color>(c.Name, c)).ToList() };
		}

		public override void UpdateData(bool updateUi)
		{
			if (updateUi)
			{
				Fill(_tc.CursorStyles, _tc.NormalCursorColorIndex, _tc.BackColorIndex, _tc.ForeColorIndex, _tc.AutoWrap, _tc.AllowCopyingToClipboard, _tc.AllowPastingFromClipboard);
				return;
			}
			_tc.CursorStyles = (TerminalCursorStyles)_cursorStyle.SelectedItem;
			_tc.NormalCursorColorIndex = _cursorColor.SelectedIndex;
			_tc.BackColorIndex = _backColor.SelectedIndex;
			_tc.ForeColorIndex = _foreColor.SelectedIndex;
			_tc.AutoWrap = _autoWrap.Checked;
			_tc.AllowCopyingToClipboard = _allowCopying.Checked;
			_tc.AllowPastingFromClipboard = _allowPasting.Checked;
		}

		// Main.LoadConfig's defaults.
		public override void Reset()
		{
			Fill(0, 10, 0, 7, true, true, true);
		}

		private void Fill(TerminalCursorStyles cursorStyle, int cursorColor, int backColor, int foreColor, bool autoWrap, bool allowCopying, bool allowPasting)
		{
			_cursorStyle.SelectedItem = cursorStyle;
			_cursorColor.SelectedIndex = cursorColor;
			_backColor.SelectedIndex = backColor;
			_foreColor.SelectedIndex = foreColor;
			_autoWrap.Checked = autoWrap;
			_allowCopying.Checked = allowCopying;
			_allowPasting.Checked = allowPasting;
		}
	}
}
