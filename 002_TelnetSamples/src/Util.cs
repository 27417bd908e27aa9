using System;
using System.Windows.Forms;

namespace TelnetSamples
{
	// The user's settings, kept in the user's application data registry, and small UI helpers.
	static class Util
	{
		public static void SaveProperty(string name, object value)
		{
			Application.UserAppDataRegistry.SetValue(name, value.ToString());
		}

		// The stored string, else defaultValue.
		public static object GetProperty(string name, object defaultValue)
		{
			return Application.UserAppDataRegistry.GetValue(name, defaultValue);
		}

		public static int GetIntProperty(string name, int defaultValue)
		{
			return Convert.ToInt32(GetProperty(name, defaultValue));
		}

		public static void ShowError(Exception ex)
		{
			MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void EnableCloseButton(Form form, bool enable)
		{
			form.ControlBox = enable;
		}
	}
}
