using System;
using System.Collections.Generic;
using QUT.Gppg;

namespace SxBinary
{
	/// <summary>
	/// 構造体定義の字句解析器。<br/>
	/// SBStructures.CompileStructureCode reads the definition file into lines (the script section
	/// already blanked) and the Parser takes its tokens from here. Lines and columns are 1-based,
	/// and every token carries the file path, because SBStructure reads the file again through it.
	/// </summary>
	internal class Scanner : AbstractScanner<ValueType, LexLocation>
	{
		/// <summary>
		/// The keywords, spelled as SBItem.ToString, the parser's messages and the script globals
		/// spell them.
		/// </summary>
		private static Dictionary<string, Tokens> s_keywords = new Dictionary<string, Tokens>()
		{
			{ "int8", Tokens.INT8 },
			{ "uint8", Tokens.UINT8 },
			{ "int16", Tokens.INT16 },
			{ "uint16", Tokens.UINT16 },
			{ "int32", Tokens.INT32 },
			{ "uint32", Tokens.UINT32 },
			{ "int64", Tokens.INT64 },
			{ "uint64", Tokens.UINT64 },
			{ "float", Tokens.FLOAT },
			{ "double", Tokens.DOUBLE },
			{ "string", Tokens.STRING },
			{ "head8", Tokens.HEAD8 },
			{ "head16", Tokens.HEAD16 },
			{ "head32", Tokens.HEAD32 },
			{ "null", Tokens.NULL },
			{ "fix", Tokens.FIX },
			{ "struct", Tokens.STRUCT },
			{ "sizeof", Tokens.SIZEOF },
			{ "typedef", Tokens.TYPEDEF },
			{ "script", Tokens.SCRIPT },
			{ "function", Tokens.FUNCTION },
			{ "defaultEncoding", Tokens.DEFAULTENCODING },
			{ "maxArrayCount", Tokens.MAXARRAYCOUNT },
			{ "maxArrayShowCount", Tokens.MAXARRAYSHOWCOUNT },
			{ "maxStructArrayCount", Tokens.MAXSTRUCTARRAYCOUNT },
			{ "maxStringLength", Tokens.MAXSTRINGLEN },
			{ "ASCII", Tokens.ASCII },
			{ "SJIS", Tokens.SJIS },
			{ "EUC", Tokens.EUC },
			{ "JIS", Tokens.JIS },
			{ "UTF8", Tokens.UTF8 },
			{ "Unicode", Tokens.UNICODE },
		};

		private List<string> _lines = new List<string>();
		private int _line;		//現在行(0から)
		private int _column;	//現在カラム(0から)

		/// <summary>
		/// 構造体の全体情報。typedefの型とエラーの出力先。
		/// </summary>
		public SBStructures Main { get; set; }

		/// <summary>
		/// パーサー。位置情報のファイル名を持つ。
		/// </summary>
		public Parser Parser { get; set; }

		/// <summary>
		/// 最後に返したトークンの位置
		/// </summary>
		public override LexLocation yylloc { get; set; }

		/// <summary>
		/// ソースの行を設定
		/// </summary>
		public void SetSource(List<string> lines)
		{
			_lines = lines;
			_line = 0;
			_column = 0;
		}

		/// <summary>
		/// 次のトークンを返す
		/// </summary>
		public override int yylex()
		{
			SkipSpacesAndComments();
			if (_line >= _lines.Count)
			{
				// The end of input sits just after the last character of the last line.
				int endLine = Math.Max(_lines.Count, 1);
				int endColumn = _lines.Count > 0 ? _lines[_lines.Count - 1].Length + 1 : 1;
				yylloc = new LexLocation(Parser.FilePath, endLine, endColumn, endLine, endColumn);
				return (int)Tokens.EOF;
			}

			string text = _lines[_line];
			int start = _column;
			char c = text[_column];
			Tokens token;
			if (char.IsAsciiLetter(c) || c == '_')
			{
				while (_column < text.Length && (char.IsAsciiLetterOrDigit(text[_column]) || text[_column] == '_'))
				{
					_column++;
				}
				token = Identifier(text.Substring(start, _column - start));
			}
			else if (char.IsAsciiDigit(c))
			{
				while (_column < text.Length && char.IsAsciiDigit(text[_column]))
				{
					_column++;
				}
				string digits = text.Substring(start, _column - start);
				long value;
				if (!long.TryParse(digits, out value))
				{
					// Reported like a parser error; the token goes on as 0 so that the parse ends normally.
					yylloc = new LexLocation(Parser.FilePath, _line + 1, start + 1, _line + 1, _column);
					yyerror("The number '{0}' is too large.", digits);
				}
				yylval.v = value;
				token = Tokens.VALUE;
			}
			else
			{
				token = Operator(text);
			}
			// The end column is that of the token's last character.
			yylloc = new LexLocation(Parser.FilePath, _line + 1, start + 1, _line + 1, _column);
			return (int)token;
		}

		/// <summary>
		/// Reports a syntax error of the parser at the last token.
		/// </summary>
		public override void yyerror(string format, params object[] args)
		{
			Main.Notifies.OutError(yylloc, "%s", string.Format(format, args));
		}

		/// <summary>
		/// キーワード、typedefの型名、"_"、それ以外の名前を分ける
		/// </summary>
		private Tokens Identifier(string name)
		{
			Tokens token;
			if (s_keywords.TryGetValue(name, out token))
			{
				return token;
			}
			TypeNode type = Main.GetType(name);
			if (type != null)
			{
				yylval.typenode = type;
				return Tokens.TYPE;
			}
			if (name == "_")
			{
				return Tokens.UID;
			}
			yylval.str = name;
			return Tokens.ID;
		}

		/// <summary>
		/// 演算子・括弧・区切り。それ以外の1文字はUNKNOWN。
		/// </summary>
		private Tokens Operator(string text)
		{
			char c = text[_column++];
			char next = _column < text.Length ? text[_column] : '\0';
			switch (c)
			{
				case '+': return Tokens.PL;
				case '-': return Tokens.MI;
				case '*': return Tokens.MUL;
				case '/': return Tokens.DIV;
				case '%': return Tokens.MOD;
				case '?': return Tokens.QUESTION;
				case ':': return Tokens.COLON;
				case '(': return Tokens.AL;
				case ')': return Tokens.AR;
				case '{': return Tokens.BL;
				case '}': return Tokens.BR;
				case '[': return Tokens.CL;
				case ']': return Tokens.CR;
				case ';': return Tokens.END;
				case ',': return Tokens.COMMA;
				case '#': return Tokens.SHARP;
				case '^': return Tokens.XOR;
				case '&':
					if (next == '&') { _column++; return Tokens.AND2; }
					return Tokens.AND;
				case '|':
					if (next == '|') { _column++; return Tokens.OR2; }
					return Tokens.OR;
				case '>':
					if (next == '=') { _column++; return Tokens.GE; }
					return Tokens.GT;
				case '<':
					if (next == '=') { _column++; return Tokens.LE; }
					return Tokens.LT;
				case '=':
					if (next == '=') { _column++; return Tokens.EQ; }
					return Tokens.UNKNOWN;
				case '!':
					if (next == '=') { _column++; return Tokens.NE; }
					return Tokens.UNKNOWN;
				default:
					return Tokens.UNKNOWN;
			}
		}

		/// <summary>
		/// 空白、行末、//と/* */のコメントを読み飛ばす
		/// </summary>
		private void SkipSpacesAndComments()
		{
			bool inComment = false;
			while (_line < _lines.Count)
			{
				string text = _lines[_line];
				if (_column >= text.Length)
				{
					_line++;
					_column = 0;
					continue;
				}
				if (inComment)
				{
					if (text[_column] == '*' && _column + 1 < text.Length && text[_column + 1] == '/')
					{
						inComment = false;
						_column += 2;
					}
					else
					{
						_column++;
					}
					continue;
				}
				if (char.IsWhiteSpace(text[_column]))
				{
					_column++;
				}
				else if (text[_column] == '/' && _column + 1 < text.Length && text[_column + 1] == '/')
				{
					_column = text.Length;
				}
				else if (text[_column] == '/' && _column + 1 < text.Length && text[_column + 1] == '*')
				{
					inComment = true;
					_column += 2;
				}
				else
				{
					return;
				}
			}
		}
	}
}
