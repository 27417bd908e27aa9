using System;

namespace ComponentPro.Net.Terminal
{
	// What Enter sends: CR LF, CR or LF.
	public enum TerminalNewLineType { CRLF, CR, LF }

	// The arrows send ESC [ A (Normal) or ESC O A (Application).
	public enum TerminalCursorKeys { Normal = 1, Application }

	// Continual: a held key repeats; Single: it is sent once until released.
	public enum TerminalKeysMode { Single, Continual = 4 }

	// Home and End send ESC [ 1 ~ and ESC [ 4 ~ (Standard) or ESC O H and ESC O F (Application).
	public enum TerminalHomeAndEndKeys { Standard, Application }

	// Backspace sends DEL (127) or ^H (8).
	public enum TerminalBackspaceKey { Delete, ControlH }

	public enum TerminalCursorStyles { Block, Underline, VerticalLine }

	public enum ScreenshotFileFormat { Unknown, BMP, GIF, HTML, JPEG, PNG, TIFF, ANSI }

	public enum ShellSessionState { Start, Stop }

	public class ShellSessionStateChangedEventArgs : EventArgs
	{
		public ShellSessionStateChangedEventArgs(ShellSessionState state)
		{
			State = state;
		}

		public ShellSessionState State { get; }
	}

	public delegate void ShellSessionStateChangedEventHandler(object sender, ShellSessionStateChangedEventArgs e);

	public class ScreenResizeRequestedEventArgs : EventArgs
	{
		public ScreenResizeRequestedEventArgs(int columns, int rows)
		{
			Columns = columns;
			Rows = rows;
		}

		public int Columns { get; }
		public int Rows { get; }
	}

	public delegate void ScreenResizeRequestedEventHandler(object sender, ScreenResizeRequestedEventArgs e);
}
