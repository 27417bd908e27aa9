using System;
using System.Windows.Forms;
using ComponentPro.Net.Terminal;
using TelnetSamples.Pages;

namespace TelnetSamples
{
	// The Settings dialog: OK puts every page's fields into the terminal, Reset brings back the defaults.
	class Config : Dialog
	{
		private readonly TelnetTerminalControl _tc;
		private readonly BasePage[] _pages;

		public Config(TelnetTerminalControl tc) : base("Settings", 300)
		{
			_tc = tc;
			_pages = new BasePage[] { new TerminalPage(tc), new DisplayPage(tc) };
			var tabs = new TabControl { Dock = DockStyle.Fill };
			foreach (BasePage page in _pages)
			{
				page.Dock = DockStyle.Fill;
				page.UpdateData(true);
				var tab = new TabPage(page.Text);
				tab.Controls.Add(page);
				tabs.TabPages.Add(tab);
			}
			Controls.Add(tabs);
			tabs.BringToFront();
			AddButton("Reset", DialogResult.None, (s, e) => Array.ForEach(_pages, p => p.Reset()));
		}

		protected override void Apply()
		{
			foreach (BasePage page in _pages)
			{
				page.UpdateData(false);
			}
			_tc.Invalidate();
		}
	}
}
