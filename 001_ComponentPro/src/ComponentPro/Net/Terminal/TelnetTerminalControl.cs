/*
 * Shows a Telnet session as a grid of character cells and sends it keys, pasted text and window
 * sizes. ConnectAsync opens the connection through TelnetClient on a worker thread, then starts
 * the shell on the UI thread. The shell's reader thread decodes received bytes, and Post hands the
 * text to Screen, which OnPaint redraws through Draw. The selection is two cell indices, and Save
 * renders the same Screen to a bitmap through Draw or to ANSI or HTML text through Colors.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ComponentPro.Net.Terminal
{
	// A terminal that shows a Telnet session and sends it what is typed.
	public class TelnetTerminalControl : Control
	{
		/// <summary>
		/// Indices 0-7 are the normal colours and 8-15 their bright forms; Colors adds 8 for bold.
		/// Cell attributes and the colour index properties all point into this array.
		/// </summary>
		public static readonly Color[] Palette = { Color.Black, Color.Maroon, Color.Green, Color.Olive, Color.Navy, Color.Purple, Color.Teal, Color.Silver,
			Color.Gray, Color.Red, Color.Lime, Color.Yellow, Color.Blue, Color.Fuchsia, Color.Aqua, Color.White };
		private readonly TelnetClient _client = new TelnetClient();
		private readonly HashSet<Keys> _held = new HashSet<Keys>();
		private TerminalShell _shell;
		private bool _connecting;
		/// <summary>
		/// Kept between reads so that a multi-byte character split across two reads is still
		/// decoded; a new one is taken from Encoding on each connect.
		/// </summary>
		private Decoder _decoder;
		private TextWriter _recorder;
		/// <summary>
		/// Cell indices (y * Columns + x) of where the left button went down and where it is now;
		/// either may be the larger.
		/// </summary>
		private int _selectionStart, _selectionEnd;

		public event AsyncCompletedEventHandler ConnectCompleted;
		public event ShellSessionStateChangedEventHandler StateChanged;
		public event ScreenResizeRequestedEventHandler ScreenResizeRequested;

		public TerminalScreen Screen { get; } = new TerminalScreen(80, 24);
		public Encoding Encoding { get; set; } = Encoding.GetEncoding("iso-8859-1");
		public TerminalNewLineType NewLineType { get; set; }
		public TerminalCursorKeys CursorKeys { get; set; } = TerminalCursorKeys.Normal;
		public TerminalKeysMode KeysMode { get; set; } = TerminalKeysMode.Continual;
		public TerminalHomeAndEndKeys HomeAndEndKeys { get; set; }
		public TerminalBackspaceKey BackspaceKey { get; set; }
		public TerminalCursorStyles CursorStyles { get; set; }
		public bool LocalEcho { get; set; }
		public int NormalCursorColorIndex { get; set; } = 10;
		public int BackColorIndex { get; set; }
		public int ForeColorIndex { get; set; } = 7;
		public bool AllowCopyingToClipboard { get; set; } = true;
		public bool AllowPastingFromClipboard { get; set; } = true;
		// The pointer over the screen while copying is allowed, and else.
		public Cursor CursorText { get; set; } = Cursors.IBeam;
		public Cursor CursorMouse { get; set; } = Cursors.Arrow;

		public WebProxyEx Proxy { get => _client.Proxy; set => _client.Proxy = value; }
		public int Timeout { get => _client.Timeout; set => _client.Timeout = value; }
		public string TerminalName { get => _client.TerminalName; set => _client.TerminalName = value; }
		public bool AutoWrap { get => Screen.AutoWrap; set => Screen.AutoWrap = value; }

		public TelnetTerminalControl()
		{
			DoubleBuffered = true;
			Font = new Font(FontFamily.GenericMonospace, 10);
			Screen.ResizeRequested += (s, e) => ScreenResizeRequested?.Invoke(this, e);
		}

		/// <summary>
		/// Every cell is taken to be the size of W in Font. It is measured on each use, so a
		/// changed Font takes effect at the next layout or paint.
		/// </summary>
		private Size Cell => TextRenderer.MeasureText("W", Font, Size.Empty, TextFormatFlags.NoPadding);

		// Connects on a background thread; ConnectCompleted tells the outcome on the UI thread.
		public void ConnectAsync(string host, int port, object userState)
		{
			_decoder = Encoding.GetDecoder();
			_connecting = true;
			// TelnetClient.Connect blocks for up to Timeout milliseconds plus any proxy handshake,
			// so it runs off the UI thread.
			new Thread(() =>
			{
				Exception error = null;
				TerminalShell shell = null;
				try
				{
					shell = _client.Connect(host, port);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				Post(() =>
				{
					// Disconnect was called while connecting, so the shell just opened is closed
					// and the result is reported as cancelled, even if the connect had failed.
					if (!_connecting)
					{
						shell?.Close();
						error = new OperationCanceledException("The connect was cancelled.");
					}
					else if (shell != null)
					{
						_shell = shell;
						// Handlers are attached before Start begins reading, so no received data
						// or close is missed.
						shell.DataReceived += OnData;
						shell.Closed += (s, e) => Post(() => Ended(shell));
						shell.Start();
						StateChanged?.Invoke(this, new ShellSessionStateChangedEventArgs(ShellSessionState.Start));
					}
					_connecting = false;
					ConnectCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, userState));
				});
			}) { IsBackground = true }.Start();
		}

		// Ends the session, or the connect under way.
		public void Disconnect()
		{
			// Clearing _connecting first makes a connect that completes later close its shell.
			// Closing the client makes the reader's pending Read fail.
			_connecting = false;
			_client.Close();
			Ended(_shell);
		}

		private void Ended(TerminalShell shell)
		{
			// Both Disconnect and the posted Closed handler come here. After the first clears
			// _shell, the second finds a different shell and returns, so Stop is raised once per
			// session.
			if (shell == null || shell != _shell)
				return;
			_shell = null;
			_client.Close();
			StateChanged?.Invoke(this, new ShellSessionStateChangedEventArgs(ShellSessionState.Stop));
			// Shows what the handlers wrote.
			Invalidate();
		}

		private void OnData(byte[] data, int count)
		{
			// Decodes on the reader thread before returning, because Run reuses buffer for its
			// next read; only the finished string crosses to the UI thread.
			char[] chars = new char[_decoder.GetCharCount(data, 0, count)];
			_decoder.GetChars(data, 0, count, chars, 0);
			string text = new string(chars);
			Post(() =>
			{
				_recorder?.Write(text);
				Screen.Write(text);
				Invalidate();
			});
		}

		// Runs action on the UI thread.
		private void Post(Action action)
		{
			if (IsHandleCreated)
				BeginInvoke(action);
		}

		public void Reset()
		{
			Screen.Reset();
			_selectionStart = _selectionEnd = 0;
			Invalidate();
		}

		// The client size that the parent needs for the control to show that grid.
		public Size GetSize(int columns, int rows)
		{
			Size cell = Cell;
			// Parent.ClientSize - ClientSize is the room the parent spends outside this control.
			// For example, with 8x16 cells, 80x24 adds 640x384 to it.
			return Parent.ClientSize - ClientSize + new Size(columns * cell.Width, rows * cell.Height);
		}

		public void SetSize(int columns, int rows)
		{
			Screen.Resize(columns, rows);
			_client.SetWindowSize(columns, rows);
			Invalidate();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			Size cell = Cell;
			// Counts whole cells only, at least one each way. For example, 645x390 pixels with
			// 8x16 cells gives 80 columns and 24 rows, which SetSize also sends to the server.
			SetSize(Math.Max(1, ClientSize.Width / cell.Width), Math.Max(1, ClientSize.Height / cell.Height));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Draw(e.Graphics);
		}

		private void Draw(Graphics g)
		{
			Size cell = Cell;
			g.Clear(Palette[BackColorIndex]);
			// Normalised because a drag can run backwards. The range includes both ends, and an
			// empty one (a plain click) highlights nothing.
			int low = Math.Min(_selectionStart, _selectionEnd), high = Math.Max(_selectionStart, _selectionEnd);
			for (int y = 0; y < Screen.Rows; y++)
			{
				for (int x = 0; x < Screen.Columns; x++)
				{
					TerminalCell c = Screen[x, y];
					var (fore, back) = Colors(c.Attr);
					int i = y * Screen.Columns + x;
					if (low < high && i >= low && i <= high)
						(fore, back) = (back, fore);
					bool cursor = Screen.CursorVisible && x == Screen.CursorX && y == Screen.CursorY;
					// A block cursor draws the character in the cell's background colour on
					// NormalCursorColorIndex.
					if (cursor && CursorStyles == TerminalCursorStyles.Block)
						(fore, back) = (back, NormalCursorColorIndex);
					var r = new Rectangle(x * cell.Width, y * cell.Height, cell.Width, cell.Height);
					// g.Clear has painted the default background already.
					if (back != BackColorIndex)
					{
						using (var brush = new SolidBrush(Palette[back]))
						{
							g.FillRectangle(brush, r);
						}
					}
					if (c.Char > ' ')
						TextRenderer.DrawText(g, c.Char.ToString(), Font, r.Location, Palette[fore], TextFormatFlags.NoPadding);
					if (cursor && CursorStyles != TerminalCursorStyles.Block)
					{
						using (var brush = new SolidBrush(Palette[NormalCursorColorIndex]))
						{
							g.FillRectangle(brush, CursorStyles == TerminalCursorStyles.Underline ? new Rectangle(r.X, r.Bottom - 2, r.Width, 2) : new Rectangle(r.X, r.Y, 2, r.Height));
						}
					}
				}
			}
		}

		// The palette indices that draw an attribute.
		private (int, int) Colors(int attr)
		{
			// For example, attr 2 | 5 << 5 gives fore 1 (Maroon) and back 4 (Navy), and with Bold,
			// fore becomes 9 (Red). A 0 in either field takes ForeColorIndex or BackColorIndex,
			// and Reverse swaps the pair last.
			int fore = (attr & 31) - 1, back = (attr >> 5 & 31) - 1;
			fore = fore < 0 ? ForeColorIndex : fore;
			back = back < 0 ? BackColorIndex : back;
			if ((attr & TerminalScreen.Bold) != 0 && fore < 8)
				fore += 8;
			return (attr & TerminalScreen.Reverse) != 0 ? (back, fore) : (fore, back);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Every key is claimed, so arrows, Tab and Enter reach OnKeyDown instead of moving
			// focus.
			return true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			string arrow = CursorKeys == TerminalCursorKeys.Application ? "\x1bO" : "\x1b[";
			bool standard = HomeAndEndKeys == TerminalHomeAndEndKeys.Standard;
			string keys = e.KeyCode switch
			{
				Keys.Enter => NewLineType == TerminalNewLineType.CRLF ? "\r\n" : NewLineType == TerminalNewLineType.CR ? "\r" : "\n",
				Keys.Up => arrow + "A",
				Keys.Down => arrow + "B",
				Keys.Right => arrow + "C",
				Keys.Left => arrow + "D",
				Keys.Home => standard ? "\x1b[1~" : "\x1bOH",
				Keys.End => standard ? "\x1b[4~" : "\x1bOF",
				Keys.Back => BackspaceKey == TerminalBackspaceKey.Delete ? "\x7f" : "\b",
				_ => null
			};
			// A held key that is not to repeat sends nothing, not even its character.
			if (!_held.Add(e.KeyCode) && KeysMode != TerminalKeysMode.Continual)
				e.SuppressKeyPress = true;
			else if (keys != null)
			{
				// Suppressing the KeyPress keeps Enter and Backspace from also sending their
				// character through OnKeyPress.
				e.SuppressKeyPress = true;
				// The echo is CR LF for Enter whatever NewLineType is, and a bare backspace that
				// moves the cursor left without erasing. Arrows, Home and End echo nothing.
				Send(keys, e.KeyCode == Keys.Enter ? "\r\n" : e.KeyCode == Keys.Back ? "\b" : "");
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			_held.Remove(e.KeyCode);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// Characters arrive here as typed, control characters such as Ctrl+C (3) included.
			Send(e.KeyChar.ToString(), e.KeyChar.ToString());
		}

		// Sends text to the server and, with LocalEcho, writes echo to the screen.
		private void Send(string text, string echo)
		{
			// Before connecting or after the session has ended, typing is dropped, with no local
			// echo either.
			if (_shell == null)
				return;
			_shell.Send(Encoding.GetBytes(text));
			if (LocalEcho)
			{
				Screen.Write(echo);
				Invalidate();
			}
		}

		// The index of the cell at a point.
		private int CellAt(Point p)
		{
			Size cell = Cell;
			// Clamped to the grid, so a drag past an edge selects the edge cell. For example, with
			// 8x16 cells and 80 columns, point (20, 40) is row 2, column 2, index 162.
			return Math.Max(0, Math.Min(Screen.Rows - 1, p.Y / cell.Height)) * Screen.Columns + Math.Max(0, Math.Min(Screen.Columns - 1, p.X / cell.Width));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			// A right click pastes the clipboard text to the server, echoing it when LocalEcho is
			// set; a left click starts an empty selection.
			if (e.Button == MouseButtons.Right && AllowPastingFromClipboard && Clipboard.ContainsText())
				Send(Clipboard.GetText(), Clipboard.GetText());
			else if (e.Button == MouseButtons.Left)
				_selectionStart = _selectionEnd = CellAt(e.Location);
			Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Cursor = AllowCopyingToClipboard ? CursorText : CursorMouse;
			if (e.Button == MouseButtons.Left)
			{
				_selectionEnd = CellAt(e.Location);
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Copies on release only when the selection has at least two cells, both ends
			// included; GetText trims the trailing blanks.
			if (e.Button == MouseButtons.Left && AllowCopyingToClipboard && _selectionStart != _selectionEnd)
				Clipboard.SetText(Screen.GetText(Math.Min(_selectionStart, _selectionEnd), Math.Max(_selectionStart, _selectionEnd)));
		}

		// Saves the screen as a picture, as HTML, or as text with the SGR codes that draw it.
		public void Save(string fileName, ScreenshotFileFormat format)
		{
			if (format == ScreenshotFileFormat.Unknown)
			{
				format = Path.GetExtension(fileName).ToLower() switch
				{
					".bmp" => ScreenshotFileFormat.BMP,
					".gif" => ScreenshotFileFormat.GIF,
					".htm" or ".html" => ScreenshotFileFormat.HTML,
					".jpg" or ".jpeg" => ScreenshotFileFormat.JPEG,
					".png" => ScreenshotFileFormat.PNG,
					".tif" or ".tiff" => ScreenshotFileFormat.TIFF,
					_ => ScreenshotFileFormat.ANSI
				};
			}
			// Indexed by the enum's value, so its order must follow ScreenshotFileFormat. Unknown,
			// HTML and ANSI hold null, and HTML and ANSI are written as text.
			ImageFormat image = new[] { null, ImageFormat.Bmp, ImageFormat.Gif, null, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Tiff, null }[(int)format];
			if (image != null)
			{
				Size cell = Cell;
				// Sized to the grid, not the control; Draw paints the selection and the cursor
				// too.
				using (var bitmap = new Bitmap(Screen.Columns * cell.Width, Screen.Rows * cell.Height))
				{
					using (Graphics g = Graphics.FromImage(bitmap))
					{
						Draw(g);
					}
					bitmap.Save(fileName, image);
				}
				return;
			}
			bool html = format == ScreenshotFileFormat.HTML;
			var text = new StringBuilder(html ? "<html><body><pre>" : "");
			for (int y = 0; y < Screen.Rows; y++)
			{
				// last starts at -1, which no attribute equals, so every row opens with its own
				// codes.
				for (int x = 0, last = -1; x < Screen.Columns; x++)
				{
					TerminalCell c = Screen[x, y];
					if (c.Attr != last)
					{
						var (fore, back) = Colors(c.Attr);
						int f = (c.Attr & 31) - 1, b = (c.Attr >> 5 & 31) - 1;
						// Each ANSI run restarts from ESC [ 0, then adds bold, reverse and the
						// colours that are not default. Index f below 8 becomes 30 + f, and 8-15
						// become 90-97 (9 gives 91); backgrounds work the same way from 40 and
						// 100. HTML closes the previous span except at a row's start, then opens a
						// span with the resolved colours.
						text.Append(!html ? "\x1b[0" + ((c.Attr & TerminalScreen.Bold) != 0 ? ";1" : "") + ((c.Attr & TerminalScreen.Reverse) != 0 ? ";7" : "")
								+ (f < 0 ? "" : ";" + (f < 8 ? 30 + f : 82 + f)) + (b < 0 ? "" : ";" + (b < 8 ? 40 + b : 92 + b)) + "m"
							: (x > 0 ? "</span>" : "") + "<span style=\"color:" + ColorTranslator.ToHtml(Palette[fore]) + ";background:" + ColorTranslator.ToHtml(Palette[back]) + "\">");
						last = c.Attr;
					}
					string s = c.Char == 0 ? " " : c.Char.ToString();
					text.Append(html ? WebUtility.HtmlEncode(s) : s);
				}
				text.Append(html ? "</span>\n" : "\x1b[0m\r\n");
			}
			File.WriteAllText(fileName, text + (html ? "</pre></body></html>" : ""), Encoding);
		}

		// Writes what is received from now on, as text with its escape sequences, to writer.
		public void StartRecording(TextWriter writer)
		{
			_recorder = writer ?? _recorder;
		}

		public void StopRecording(bool close)
		{
			if (close)
				_recorder?.Close();
			else
				_recorder?.Flush();
			_recorder = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_client.Close();
			base.Dispose(disposing);
		}
	}
}
