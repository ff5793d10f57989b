/*
 * Turns text typed by the user into bytes in one of three ways, chosen by its prefix. A leading
 * quote encodes the rest as a string, a leading '$' parses a typed number, and anything else is
 * read as hex tokens separated by spaces, commas or newlines. The encoding and byte order given to
 * the constructor apply to every call of GetBytes. The reported DataType tells the caller which
 * way succeeded, and String also serves as the fallback when number or hex parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using cssys;
using static cssys.SUtils;
using static cssys.SStrings;
using static cssys.SConverter;
using static cssys.SArrayOperator;
using System.CodeDom;

namespace SxBinary
{
	class StringToBinary
	{
		public enum DataType
		{
			Bytes,
			Number,
			String,
		}
		SBinaryEdit.Encodings _encoding;
		bool _bigEndian;
		const string s_hex = "0123456789abcdef";

		//引数 : encoding … 文字列をバイナリデータに変換するときの文字エンコーディング
		//　　 : bigEndian … 文字列をバイナリデータに変換するときの上位バイト先頭有効性true, なしfalse
		public StringToBinary(SBinaryEdit.Encodings encoding, bool bigEndian)
		{
			_encoding = encoding;
			_bigEndian = bigEndian;
		}
		//文字列の種類毎にstringをバイナリデータbyte[]に変換します
		//text : レジスタの中に格納する文字列
		//out type : 変換が成功していたら、textを認識したタイプType.Bytes, Number, Stringが返り、
		//           認識できていませんでしたらType.Stringで、入力されたstringが返る
		//戻り値 : stringをbyte[]に変換したバイナリ
		public byte[] GetBytes(string text, out DataType type)
		{
			type = DataType.Bytes;
			var hexes = new List<string>();
			byte[] num = null;

			if (text.StartsWith("\""))//テキストが「"」で始まるとき文字列
			{
				text = text.Substring(1);
				type = DataType.String;
			}
			else if (text.StartsWith("$"))//テキストが「$」で始まるとき数値
			{
				// The number form needs exactly one space, as in "$u16 1000": the part before the
				// space names the type and the part after it is the value.
				var parts = text.Split(' ');
				text = text.Substring(1);
				if(text.Length > 0 && parts.Length == 2)
				{
					bool isUnsigned = false;
					if (text[0] == 'u' || text[0] == 'U')
					{
						isUnsigned = true;
						text = text.Substring(1);
					}
					if (text.Length > 0)
					{
						char c = text[0];
						int size = 0;
						bool isFloat = false;
						// Only the leading characters of the type name are read. 8, 16, 32 and 64
						// set integer sizes, f and d select float and double, and any other start
						// leaves size at 0.
						switch (c)
						{
							case '8':
								size = 1; break;
							case '1':
								if (text.Length > 1 && text[1] == '6')
								{
									size = 2;
									text = text.Substring(2);
								}
								break;
							case '3':
								if (text.Length > 1 && text[1] == '2')
								{
									size = 4;
									text = text.Substring(2);
								}
								break;
							case '6':
								if (text.Length > 1 && text[1] == '4')
								{
									size = 8;
									text = text.Substring(2);
								}
								break;
							case 'F':
							case 'f':
								isFloat = true;
								size = 4;
								text = text.Substring(1);
								break;
							case 'D':
							case 'd':
								isFloat = true;
								size = 8;
								text = text.Substring(1);
								break;
						}
						if (size == 0)
							type = DataType.String;
						else
						{
							text = parts[1];
							if (!isFloat)
							{
								try
								{
									// Signed parsing is used for every unsigned size except 64
									// bits, so a negative value wraps when cast: "$u16 -1" gives
									// (ushort)-1 = 65535, bytes FF FF. Narrowing also drops high
									// bits, so "$8 300" stores 44.
									long v = isUnsigned && size == 8 ? (long)ulong.Parse(text) : long.Parse(text);
									switch (size)
									{
										case 1: num = new byte[1] { (byte)v }; break;
										case 2: num = isUnsigned ? BitConverter.GetBytes((ushort)v) : BitConverter.GetBytes((short)v); break;
										case 4: num = isUnsigned ? BitConverter.GetBytes((uint)v) : BitConverter.GetBytes((int)v); break;
										case 8:
											num = isUnsigned ? BitConverter.GetBytes(ulong.Parse(text)) : BitConverter.GetBytes(v); break;
									}
									// BitConverter produces the host byte order, so reversing
									// gives big-endian output on a little-endian host.
									if (_bigEndian)
										num = num.Reverse().ToArray();
									type = DataType.Number;
								}
								catch
								{
									// On fallback the String branch encodes text as it now stands,
									// which here is only the value after the space.
									type = DataType.String;
								}
							}
							else
							{
								try
								{
									num = size == 4 ? BitConverter.GetBytes(float.Parse(text)) : BitConverter.GetBytes(double.Parse(text));
									if (_bigEndian)
										num = num.Reverse().ToArray();
									type = DataType.Number;
								}
								catch
								{
									type = DataType.String;
								}
							}
						}
					}
					else
						type = DataType.String;
				}
				else
					type = DataType.String;
			}
			else
			{
				var parts = text.Split(new char[] { ' ', ',', '\n', '\r' });
				foreach (var tx in parts)
				{
					var hex = tx.Trim().ToLower();
					if (hex.Length == 0)
						continue;
					if (hex.StartsWith("0x"))//テキストが0xで始まるとき16進数
						hex = hex.Substring(2);
					// Each token may hold 1 to 9 hex digits after an optional 0x. A longer token,
					// a bare "0x" or any non-hex character turns the whole input into a String.
					if (hex.Length >= 1 && hex.Length <= 9)
					{
						foreach (var ch in hex)
						{
							if (!s_hex.Contains(ch))
							{
								type = DataType.String;
								break;
							}
						}
						hexes.Add(hex);
					}
					else                
					{
						type = DataType.String;
					}
					if (type == DataType.String)
						break;
				}
			}
			switch (type)
			{
				case DataType.Bytes:
				{
					var ret = new ByteBuffer(8192);
					foreach (var hex in hexes)
					{
						ulong value = Convert.ToUInt64(hex, 16);
						// A token becomes ceil(digits/2) bytes, least significant first: "abc" is
						// 0xABC, giving two bytes BC 0A, or 0A BC when big-endian.
						var byteCount = (hex.Length + 1) / 2;
						var bytes = new List<byte>();
						for (var i = 0; i < byteCount; i++)
						{
							bytes.Add((byte)value);
							value >>= 8;
						}
						if (_bigEndian)
							bytes.Reverse();
						var addBytes = bytes.ToArray();
						ret.PutByteArray(addBytes, addBytes.Length);
					}
					return ret.ToArray();
				}
				case DataType.Number:
					return num;
				case DataType.String:
				{
					byte[] bytes;
					try
					{
    					// The lookup sits inside the try, so an unlisted encoding value returns
    					// null just as an encoding failure does.
    					bytes = StringToBinary.GetEncoding(_encoding).GetBytes(text);
					}
					catch
					{
						bytes = null;
					}
					return bytes;
				}
				default:
					throw new NotSupportedException();
			}
		}
		internal static Encoding GetEncoding(SBinaryEdit.Encodings encodings)
		{
			switch (encodings)
			{
				case SBinaryEdit.Encodings.ASCII:
				{
					return Encoding.ASCII;
				}
				case SBinaryEdit.Encodings.SJIS:
				{
					return Encoding.GetEncoding("SHIFT_JIS");
				}
				case SBinaryEdit.Encodings.EUC:
				{
					return Encoding.GetEncoding("EUC-JP");
				}
				case SBinaryEdit.Encodings.JIS:
				{
					return Encoding.GetEncoding("iso-2022-jp");
				}
				case SBinaryEdit.Encodings.UTF8:
				{
					return Encoding.UTF8;
				}
				case SBinaryEdit.Encodings.Unicode:
				{
					return Encoding.Unicode;
				}
				default:
				{
					throw new InvalidOperationException();
				}
			}
		}
	}
}
