namespace CsCalcLib;

using System.Collections.Generic;

/// <summary>
/// The arguments follow the usual (buffer, offset, count) pattern for block reads.
/// </summary>
public delegate int BlockReader(char[] block, int index, int number);

public enum Tokens
{
	/// <summary>
	/// These numbers must stay in step with the parser's token numbering.
	/// </summary>
	error = 2,
	EOF = 3,
	VALUE = 4,
	DATE = 5,
	ID = 6,
	UID = 7,
	STRING = 8,
	AT = 9,
	SHARP = 10,
	ASSIGN = 11,
	END = 12,
	UNKNOWN = 13,
	PL = 14,
	MI = 15,
	MUL = 16,
	DIV = 17,
	MOD = 18,
	BNOT = 19,
	XOR = 20,
	SHL = 21,
	SHR = 22,
	AND = 23,
	OR = 24,
	AL = 25,
	AR = 26,
	BL = 27,
	BR = 28,
	UD = 29,
	EXP = 30,
	NOT = 31,
	COMMA = 32,
	HV_BNOT = 33,
	HV_MI = 34,
	HV_PL = 35,
	HV_NPN = 36,
	HV_FUNC = 37,
	HV_POST_PERCENT = 38,
	HV_POST_FUNC = 39
}

[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable")]
public struct ValueType
{
	internal SCValue v;
	internal string str;
	internal List<SCValue> args;
}

/// <summary>
/// Turns the calculator's text into the parser's tokens. White space is skipped; a number's or a date's
/// token carries its SCValue and text, a name's token its text.
/// </summary>
internal class Scanner : QUT.Gppg.AbstractScanner<ValueType, QUT.Gppg.LexLocation>
{
	private string _source = string.Empty;
	private int _position;

	public CalcMain Main { get; set; }
	public Parser Parser { get; set; }

	/// <summary>
	/// Scans source from offset on.
	/// </summary>
	public void SetSource(string source, int offset)
	{
		_source = source;
		_position = offset;
	}

	/// <summary>
	/// Scans the lines as one text, joined by line breaks.
	/// </summary>
	public void SetSource(List<string> lines)
	{
		SetSource(string.Join("\n", lines), 0);
	}

	/// <summary>
	/// Returns the next token, EOF at the end (and after it).
	/// A DATE is '@' or '#' directly followed by "d", "m/d" or "h:m[:s]", with "_h:m[:s]" allowed after the
	/// date fields ("@5", "@1/2", "@10:30", "@5_10:30", "#1/5"); or, with no prefix, "h:m[:s]" or "y/m/d" with
	/// an optional "_h:m[:s]" ("10:30", "2024/1/5_10:30"). Other digits with an optional fraction are a VALUE.
	/// '_' alone is UD, '_' followed by name characters a UID (the whole text is the function name), other
	/// names are IDs, '@' and '#' alone are AT and SHARP, and a character that starts no token is UNKNOWN.
	/// </summary>
	public override int yylex()
	{
		yylval = new ValueType();
		while (_position < _source.Length && char.IsWhiteSpace(_source[_position]))
			_position++;
		if (_position >= _source.Length)
			return (int)Tokens.EOF;

		int start = _position;
		char c = _source[_position];
		int end;
		if ((c == '@' || c == '#') && IsDigit(Peek(start + 1)))
			end = DateEnd(start + 1, 1, 2);
		else if (IsDigit(c))
			end = DateEnd(start, 3, 3);
		else
			end = -1;
		if (end >= 0)
		{
			_position = end;
			yylval.str = _source.Substring(start, end - start);
			yylval.v = new SCValue(yylval.str);
			return (int)Tokens.DATE;
		}

		_position++;
		if (IsDigit(c))
		{
			_position = Digits(_position);
			if (Peek(_position) == '.' && IsDigit(Peek(_position + 1)))
				_position = Digits(_position + 1);
			yylval.str = _source.Substring(start, _position - start);
			yylval.v = new SCValue(yylval.str);
			return (int)Tokens.VALUE;
		}
		if (char.IsLetter(c) || c == '_')
		{
			while (char.IsLetterOrDigit(Peek(_position)) || Peek(_position) == '_')
				_position++;
			if (_position - start == 1 && c == '_')
				return (int)Tokens.UD;
			yylval.str = _source.Substring(start, _position - start);
			return (int)(c == '_' ? Tokens.UID : Tokens.ID);
		}
		switch (c)
		{
			case '@': return (int)Tokens.AT;
			case '#': return (int)Tokens.SHARP;
			case ';': return (int)Tokens.END;
			case '=': return (int)Tokens.ASSIGN;
			case '+': return (int)Tokens.PL;
			case '-': return (int)Tokens.MI;
			case '*': return (int)Tokens.MUL;
			case '/': return (int)Tokens.DIV;
			case '%': return (int)Tokens.MOD;
			case '~': return (int)Tokens.BNOT;
			case '^': return (int)Tokens.XOR;
			case '&': return (int)Tokens.AND;
			case '|': return (int)Tokens.OR;
			case '(': return (int)Tokens.AL;
			case ')': return (int)Tokens.AR;
			case ',': return (int)Tokens.COMMA;
			case '`': return (int)Tokens.EXP;
			case '!': return (int)Tokens.NOT;
			case '<':
			case '>':
				if (Peek(_position) == c)
				{
					_position++;
					return (int)(c == '<' ? Tokens.SHL : Tokens.SHR);
				}
				break;
		}
		yylval.str = c.ToString();
		return (int)Tokens.UNKNOWN;
	}

	/// <summary>
	/// The end of a date written from position on: a time "h:m[:s]", or minFields to maxFields date fields
	/// joined by '/' and an optional "_h:m[:s]"; -1 when there is none.
	/// </summary>
	private int DateEnd(int position, int minFields, int maxFields)
	{
		int end = TimeEnd(position);
		if (end >= 0)
			return end;
		end = Digits(position);
		int fields = 1;
		while (fields < maxFields && Peek(end) == '/' && IsDigit(Peek(end + 1)))
		{
			end = Digits(end + 1);
			fields++;
		}
		if (fields < minFields)
			return -1;
		if (Peek(end) == '_')
		{
			int timeEnd = TimeEnd(end + 1);
			if (timeEnd >= 0)
				return timeEnd;
		}
		return end;
	}

	/// <summary>
	/// The end of "h:m" or "h:m:s" written from position on; -1 when there is none.
	/// </summary>
	private int TimeEnd(int position)
	{
		int end = Digits(position);
		if (end == position || Peek(end) != ':' || !IsDigit(Peek(end + 1)))
			return -1;
		end = Digits(end + 1);
		if (Peek(end) == ':' && IsDigit(Peek(end + 1)))
			end = Digits(end + 1);
		return end;
	}

	private int Digits(int position)
	{
		while (IsDigit(Peek(position)))
			position++;
		return position;
	}

	/// <summary>
	/// The character at position, or '\0' past the end.
	/// </summary>
	private char Peek(int position)
	{
		return position < _source.Length ? _source[position] : '\0';
	}

	private static bool IsDigit(char c)
	{
		return c >= '0' && c <= '9';
	}
}
