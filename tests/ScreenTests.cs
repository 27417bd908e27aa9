using System.Collections.Generic;
using ComponentPro.Net.Terminal;
using Xunit;

public class ScreenTests
{
	private static string Text(TerminalScreen s) => s.GetText(0, s.Columns * s.Rows - 1);

	[Theory]
	[InlineData("abc\x1b[2;5HX\x1b[AY\x1b[2DZ\x1b[BW\x1b[1GV\x1b[3dU\x1b[3CT", "abc ZY\r\nV   XW\r\n U   T")]
	[InlineData("0123456789abcdefghij\x1b[1;3H\x1b[K\x1b[2;5H\x1b[1K", "01\r\n     fghij\r\n")]
	[InlineData("aaaa\r\nbbbb\r\ncccc\x1b[2;2H\x1b[J", "aaaa\r\nb\r\n")]
	[InlineData("aaaa\r\nbbbb\r\ncccc\x1b[2;2H\x1b[1J", "\r\n  bb\r\ncccc")]
	[InlineData("ab\r\ncd\x1b[2J", "\r\n\r\n")]
	[InlineData("abcdef\x1b[1;2H\x1b[2@", "a  bcdef\r\n\r\n")]
	[InlineData("abcdef\x1b[1;2H\x1b[2P", "adef\r\n\r\n")]
	[InlineData("a\r\nb\r\nc\x1b[H\x1b[L", "\r\na\r\nb")]
	[InlineData("a\r\nb\r\nc\x1b[H\x1b[M", "b\r\nc\r\n")]
	[InlineData("a\r\nb\r\nc\x1b[1;2r\x1b[2;1H\nx", "b\r\nx\r\nc")]
	[InlineData("a\r\nb\r\nc\r\nd", "b\r\nc\r\nd")]
	[InlineData("abc\bX\rY\tZ", "YbX     Z\r\n\r\n")]
	[InlineData("a\x1b]0;title\ab\x1b(Bc\x1b[5nd\x1b=e", "abcde\r\n\r\n")]
	public void Sequences(string input, string screen)
	{
		var s = new TerminalScreen(10, 3);
		s.Write(input);
		Assert.Equal(screen, Text(s));
	}

	[Fact]
	public void SgrColours()
	{
		var s = new TerminalScreen(10, 3);
		s.Write("\x1b[1;31;44mA\x1b[0;97;107mB\x1b[7;39;49mC\x1b[0mD");
		Assert.Equal(new[] { TerminalScreen.Bold | 2 | 5 << 5, 16 | 16 << 5, TerminalScreen.Reverse, 0 }, new[] { s[0, 0].Attr, s[1, 0].Attr, s[2, 0].Attr, s[3, 0].Attr });
	}

	[Fact]
	public void WrapAndCursorModes()
	{
		var s = new TerminalScreen(10, 3) { AutoWrap = false };
		s.Write("0123456789ab\x1b[?25l");
		Assert.Equal("012345678b\r\n\r\n", Text(s));
		Assert.False(s.CursorVisible);
		s.Write("\x1b[?7h\x1b[?25hc");
		Assert.Equal("012345678b\r\nc\r\n", Text(s));
		Assert.True(s.CursorVisible);
		s.Reset();
		s.Write("0123456789ab");
		Assert.Equal("012345678b\r\n\r\n", Text(s));
	}

	[Fact]
	public void ResizeRequest()
	{
		var s = new TerminalScreen(10, 3);
		var sizes = new List<(int, int)>();
		s.ResizeRequested += (o, e) => sizes.Add((e.Columns, e.Rows));
		s.Write("\x1b[8;30;100t\x1b[9;1;1t");
		Assert.Equal(new[] { (100, 30) }, sizes);
	}
}
