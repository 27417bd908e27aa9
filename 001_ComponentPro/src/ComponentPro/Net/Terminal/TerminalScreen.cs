using System;
using System.Linq;
using System.Media;
using System.Text;
using System.Text.RegularExpressions;

namespace ComponentPro.Net.Terminal
{
	// A character and its attribute; '\0' is an empty cell.
	public struct TerminalCell
	{
		public char Char;
		// Bits 0-4: the foreground palette index plus one, 0 the default; bits 5-9 the background;
		// then Bold and Reverse.
		public int Attr;
	}

	// The terminal's screen: received text is written to it, VT100/ANSI escape sequences included.
	public class TerminalScreen
	{
		public const int Bold = 1 << 10, Reverse = 1 << 11;
		private TerminalCell[][] _lines = new TerminalCell[0][];
		private int _x, _y, _top, _bottom, _attr, _state;
		private bool _autoWrap = true, _wrap;
		private string _params;

		public event ScreenResizeRequestedEventHandler ResizeRequested;

		public int Columns { get; private set; }
		public int Rows { get; private set; }
		public int CursorX => Math.Min(_x, Columns - 1);
		public int CursorY => _y;
		public bool CursorVisible { get; private set; }
		public TerminalCell this[int x, int y] => _lines[y][x];

		// The setting; ESC [ ? 7 h/l changes the mode until Reset.
		public bool AutoWrap { get => _autoWrap; set => _wrap = _autoWrap = value; }

		public TerminalScreen(int columns, int rows)
		{
			Resize(columns, rows);
			Reset();
		}

		// Keeps what fits of the text.
		public void Resize(int columns, int rows)
		{
			var lines = new TerminalCell[rows][];
			for (int y = 0; y < rows; y++)
			{
				lines[y] = new TerminalCell[columns];
				if (y < _lines.Length)
					Array.Copy(_lines[y], lines[y], Math.Min(columns, Columns));
			}
			_lines = lines;
			Columns = columns;
			Rows = rows;
			_top = 0;
			_bottom = rows - 1;
			Move(_x, _y);
		}

		// Clears the screen and sets the attributes and modes back.
		public void Reset()
		{
			Erase(0, Rows * Columns);
			_x = _y = _attr = _state = _top = 0;
			_bottom = Rows - 1;
			_wrap = _autoWrap;
			CursorVisible = true;
		}

		public void Write(string text)
		{
			foreach (char c in text)
			{
				Put(c);
			}
		}

		public void WriteLine()
		{
			Write("\r\n");
		}

		// The text of the cells from one index (y * Columns + x) to another, lines ending in CR LF.
		public string GetText(int from, int to)
		{
			var text = new StringBuilder();
			for (int i = from; i <= to; i++)
			{
				char c = this[i % Columns, i / Columns].Char;
				text.Append(c == 0 ? ' ' : c).Append(i % Columns == Columns - 1 && i < to ? "\r\n" : "");
			}
			return Regex.Replace(text.ToString(), " +(\r\n|$)", "$1");
		}

		private void Put(char c)
		{
			switch (_state)
			{
				case 1: // after ESC: CSI, OSC, a character set, or another that is swallowed
					_state = c == '[' ? 2 : c == ']' ? 3 : c == '(' || c == ')' ? 4 : 0;
					_params = "";
					return;
				case 2: // CSI parameters up to the final byte
					if (c >= '@' && c <= '~')
					{
						_state = 0;
						Csi(c);
					}
					else
						_params += c;
					return;
				case 3: // OSC up to BEL or ESC
					_state = c == '\a' ? 0 : c == '\x1b' ? 1 : 3;
					return;
				case 4:
					_state = 0;
					return;
			}
			switch (c)
			{
				case '\x1b':
					_state = 1;
					break;
				case '\r':
					_x = 0;
					break;
				case '\n':
					LineFeed();
					break;
				case '\b':
					_x = Math.Max(0, CursorX - 1);
					break;
				case '\t':
					_x = Math.Min(Columns - 1, _x / 8 * 8 + 8);
					break;
				case '\a':
					SystemSounds.Beep.Play();
					break;
				default:
					if (c < ' ' || c == '\x7f')
						break;
					if (_x >= Columns)
					{
						_x = _wrap ? 0 : Columns - 1;
						if (_wrap)
							LineFeed();
					}
					_lines[_y][_x++] = new TerminalCell { Char = c, Attr = _attr };
					break;
			}
		}

		private void LineFeed()
		{
			if (_y == _bottom)
				Scroll(_top, 1);
			else if (_y < Rows - 1)
				_y++;
		}

		// Moves the lines from row to the region's bottom up by n, down when n < 0; blank lines come in.
		private void Scroll(int row, int n)
		{
			for (int i = Math.Min(Math.Abs(n), _bottom - row + 1); i > 0; i--)
			{
				Array.Copy(_lines, row + (n > 0 ? 1 : 0), _lines, row + (n > 0 ? 0 : 1), _bottom - row);
				_lines[n > 0 ? _bottom : row] = new TerminalCell[Columns];
			}
		}

		private void Move(int x, int y)
		{
			_x = Math.Max(0, Math.Min(Columns - 1, x));
			_y = Math.Max(0, Math.Min(Rows - 1, y));
		}

		// Empties the cells from one index to another, the last excluded.
		private void Erase(int from, int to)
		{
			for (int i = from; i < to; i++)
			{
				_lines[i / Columns][i % Columns] = default;
			}
		}

		private void Csi(char c)
		{
			int[] p = _params.TrimStart('?').Split(';').Select(s => int.TryParse(s, out int v) ? v : 0).ToArray();
			int n = Math.Max(1, p[0]), x = CursorX, here = _y * Columns + x;
			TerminalCell[] line = _lines[_y];
			switch (c)
			{
				case 'A':
					Move(x, _y - n);
					break;
				case 'B':
					Move(x, _y + n);
					break;
				case 'C':
					Move(x + n, _y);
					break;
				case 'D':
					Move(x - n, _y);
					break;
				case 'H':
				case 'f':
					Move((p.Length > 1 ? Math.Max(1, p[1]) : 1) - 1, n - 1);
					break;
				case 'G':
					Move(n - 1, _y);
					break;
				case 'd':
					Move(x, n - 1);
					break;
				case 'J': // 0: to the end, 1: from the start, 2: all
				case 'K': // the same within the line
					int start = c == 'J' ? 0 : _y * Columns, end = c == 'J' ? Rows * Columns : start + Columns;
					Erase(p[0] == 0 ? here : start, p[0] == 1 ? here + 1 : end);
					break;
				case 'L':
				case 'M':
					if (_y >= _top && _y <= _bottom)
						Scroll(_y, c == 'L' ? -n : n);
					break;
				case '@':
				case 'P':
					n = Math.Min(n, Columns - x);
					Array.Copy(line, x + (c == 'P' ? n : 0), line, x + (c == 'P' ? 0 : n), Columns - x - n);
					Array.Clear(line, c == 'P' ? Columns - n : x, n);
					break;
				case 'r':
					int bottom = Math.Min(Rows, p.Length > 1 && p[1] > 0 ? p[1] : Rows) - 1;
					if (n - 1 < bottom)
					{
						_top = n - 1;
						_bottom = bottom;
						Move(0, 0);
					}
					break;
				case 'm':
					foreach (int v in p)
					{
						_attr = v == 0 ? 0 : v == 1 ? _attr | Bold : v == 7 ? _attr | Reverse
							: v >= 30 && v <= 37 || v >= 90 && v <= 97 || v == 39 ? _attr & ~31 | Color(v)
							: v >= 40 && v <= 47 || v >= 100 && v <= 107 || v == 49 ? _attr & ~(31 << 5) | Color(v - 10) << 5 : _attr;
					}
					break;
				case 'h':
				case 'l':
					if (_params.StartsWith("?"))
					{
						CursorVisible = p.Contains(25) ? c == 'h' : CursorVisible;
						_wrap = p.Contains(7) ? c == 'h' : _wrap;
					}
					break;
				case 't':
					if (p[0] == 8 && p.Length > 2)
						ResizeRequested?.Invoke(this, new ScreenResizeRequestedEventArgs(p[2], p[1]));
					break;
			}
		}

		// The attribute bits of SGR 30-37, 39 or 90-97.
		private static int Color(int sgr)
		{
			return sgr == 39 ? 0 : sgr % 10 + (sgr >= 90 ? 9 : 1);
		}
	}
}
