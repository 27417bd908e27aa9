using System;
using System.Windows.Forms;

namespace TelnetSamples
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Main());
		}
	}
}
