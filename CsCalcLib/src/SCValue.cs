/*
 * Holds one calculator value as either a decimal or an SDate, and the Value setter is the single
 * point where every input is normalized. Long, double and decimal inputs become decimal, with
 * double and decimal snapped to a whole number when within 1e-28 of one; DateTime and SDate become
 * SDate; strings are parsed as a date or a decimal. The typed getters convert the stored value on
 * demand, exposing dates through their Ticks, and several return 0 or a default SDate on overflow.
 * The arithmetic operators pick their behaviour from the left operand's type and return null where
 * that type has no such operation.
 */
namespace CsCalcLib
{
	using System;
	using cssys;
	//
	// 概要:
	//計算機内部の型を表現するクラス

	public class SCValue
	{
		/// <summary>
		/// Long and double values are held as Decimal.
		/// </summary>
		private CalcMain.Types _type;
		/// <summary>
		/// Only a decimal or an SDate is ever stored here, and _type records which one.
		/// </summary>
		private object _value;

		/// <summary>
		/// 値を指定して初期化する
		/// </summary>
		public SCValue(object value)
		{
			// Going through the setter means constructed values get the same normalization and
			// type detection as assigned ones.
			Value = value;
		}
		// SCValueの純粋値のプロパティ
		public object? Value
		{
			get { return _value; }
			set
			{
				if (value is decimal)
				{
					_type = CalcMain.Types.Decimal;
					// Rounding turns results such as 0.9999999999999999999999999999 into 1.
					_value = Rounding((decimal)value);
				}
				else if (value is long)
				{
					_type = CalcMain.Types.Decimal;
					_value = (decimal)(long)value;
				}
				else if (value is double)
				{
					_type = CalcMain.Types.Decimal;
					// The explicit double to decimal conversion throws OverflowException for NaN,
					// infinities and magnitudes beyond the decimal range.
					_value = Rounding((decimal)(double)value);
				}
				else if (value is DateTime)
				{
					_type = CalcMain.Types.Date;
					_value = new SDate((DateTime)value);
				}
				else if (value is SDate)
				{
					_type = CalcMain.Types.Date;
					_value = value;
				}
				else if (value is string)
				{
					string s = (string)value;
					// A string is read as a date when it contains '/', ':' or '@', or contains '-'
					// without starting with it. So "1/2", "10:30", "@5" and "2024-1-5" are dates,
					// while "-5" and "3.25" are parsed as decimals.
					if ((s.Contains('/') || !(s.StartsWith('-') || !(s.Contains('-'))) || s.Contains(':')) || s.Contains('@'))
					{
						SetDateFromString(s);
					}
					else
					{
						// decimal
						try
						{
							_type = CalcMain.Types.Decimal;
							_value = decimal.Parse(s);
						}
						catch
						{
							// Any parse failure, whatever its cause, is reported as
							// ArgumentException naming the rejected text.
							throw new ArgumentException("The value '" + s + "' is invalid.");
						}
					}
				}
				else
					throw new InvalidOperationException("The value type '" + value.GetType().FullName + "' is illegal.");
			}
		}
		// 保持している値の型
		public CalcMain.Types Type { get => _type; }

		/// <summary>
		/// A decimal is cast toward zero, so 2.7 gives 2 and -2.7 gives -2; a date gives its tick
		/// count.
		/// </summary>
		public long Long
		{
			get
			{
				try
				{
					switch (_type)
					{
						case CalcMain.Types.Decimal:
							return (long)(decimal)_value;
						case CalcMain.Types.Date:
							return ((SDate)_value).Ticks;
						default:
							throw new InvalidOperationException();
					}
				}
				catch (OverflowException)
				{
					//clacMainのMathValueでSCValueに変換したときに
					//decimalからlongへの変換に失敗するので
					//例外が発行されないようにしている
					return 0;
				}
			}
		}
		/// <summary>
		/// A negative decimal of -1 or below cannot become ulong, so it takes the overflow path and
		/// yields 0.
		/// </summary>
		public ulong ULong
		{
			get
			{
				try
				{
					switch (_type)
					{
						case CalcMain.Types.Decimal:
							return (ulong)(decimal)_value;
						case CalcMain.Types.Date:
							return (ulong)((SDate)_value).Ticks;
						default:
							throw new InvalidOperationException();
					}
				}
				catch (OverflowException)
				{
					//clacMainのMathValueでSCValueに変換したときに
					//decimalからlongへの変換に失敗するので
					//例外が発行されないようにしている
					return 0;
				}
			}
		}
		public decimal Decimal
		{
			get
			{
				switch (_type)
				{
					case CalcMain.Types.Decimal:
						return (decimal)_value;
					case CalcMain.Types.Date:
						return ((SDate)_value).Ticks;
					default:
						throw new InvalidOperationException();
				}
			}
		}
		public double Double
		{
			get
			{
				try
				{
					switch (_type)
					{
						case CalcMain.Types.Decimal:
							return (double)(decimal)_value;
						case CalcMain.Types.Date:
							return ((SDate)_value).Ticks;
						default:
							throw new InvalidOperationException();
					}
				}
				catch (OverflowException)
				{
					//clacMainのMathValueでSCValueに変換したときに
					//decimalからdoubleへの変換に失敗するので
					//例外が発行されないようにしている
					return 0;
				}
			}
		}
		/// <summary>
		/// A decimal is taken as a tick count and truncated to long before it becomes an SDate.
		/// </summary>
		public SDate Date
		{
			get
			{
				try
				{
					switch (_type)
					{
						case CalcMain.Types.Decimal:
							return new SDate((long)(decimal)_value);
						case CalcMain.Types.Date:
							return (SDate)_value;
						default:
							throw new InvalidOperationException();
					}
				}
				catch (OverflowException)
				{
					//clacMainのMathValueでSCValueに変換したときに
					//decimalからlongへの変換に失敗するので
					//例外が発行されないようにしている
					return new SDate();
				}
			}
		}
		/// <summary>
		/// A date that is not full gets an '@' prefix, which makes the setter's string rule parse
		/// the text as a date again.
		/// </summary>
		public string String
		{
			get
			{
				switch (_type)
				{
					case CalcMain.Types.Decimal:
						return ((decimal)_value).ToString();
					case CalcMain.Types.Date:
						{
							SDate d = (SDate)_value;
							return (d.IsFullDate ? string.Empty : "@") + d.ToString();
						}
					default:
						throw new InvalidOperationException();
				}
			}
		}
		//
		// 概要:
		//     演算子
		public static SCValue? operator *(SCValue s, SCValue d)
		{
			// The result type follows the left operand, and the right operand is read through its
			// Decimal getter, so a date on the right contributes its ticks. The new SCValue is
			// rounded, so 1/3 then times 3 gives 0.9999999999999999999999999999, which becomes
			// exactly 1.
			SCValue ret;
			switch (s.Type)
			{
				case CalcMain.Types.Decimal:
					ret = new SCValue(s.Decimal * d.Decimal); break;
				case CalcMain.Types.Date:
				default:
					ret = null; break;
			}
			return ret;
		}
		public static SCValue? operator /(SCValue s, SCValue d)
		{
			SCValue ret;
			switch (s.Type)
			{
				case CalcMain.Types.Decimal:
					// Decimal division by zero throws DivideByZeroException.
					ret = new SCValue(s.Decimal / d.Decimal); break;
				case CalcMain.Types.Date:
				default:
					ret = null; break;
			}
			return ret;
		}
		public static SCValue? operator %(SCValue s, SCValue d)
		{
			SCValue ret;
			switch (s.Type)
			{
				case CalcMain.Types.Decimal:
					ret = new SCValue(s.Decimal % d.Decimal); break;
				case CalcMain.Types.Date:
				default:
					ret = null; break;
			}
			return ret;
		}
		public static SCValue? operator +(SCValue s, SCValue d)
		{
			SCValue? ret;
			switch (s.Type)
			{
				case CalcMain.Types.Decimal:
					ret = new SCValue(s.Decimal + d.Decimal); break;
				case CalcMain.Types.Date:
					// A decimal right operand is read through the Date getter, that is, as a tick
					// count.
					ret = new SCValue(s.Date + d.Date); break;
				default:
					ret = null; break;
			}
			return ret;
		}
		public static SCValue? operator -(SCValue s, SCValue d)
		{
			SCValue? ret;
			switch (s.Type)
			{
				case CalcMain.Types.Decimal:
					ret = new SCValue(s.Decimal - d.Decimal); break;
				case CalcMain.Types.Date:
					ret = new SCValue(s.Date - d.Date); break;
				default:
					ret = null; break;
			}
			return ret;
		}
		//
		// 概要:
		//     文字列を解析して、SCValueに日付を代入するメソッド
		protected void SetDateFromString(string dateString)
		{
			// The first part holds the date or a bare time, and an optional second part, after
			// '_', a space or a tab, holds the time.
			var parts = dateString.Split(['_', ' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
			var now = DateTime.Now;
			var year = 0;
			var month = 0;
			var day = 0;
			var hour = 0;
			var minute = 0;
			var second = 0;


			// Unlike the setter's test, ':' and '@' are not checked here, so "@5" and "10:30" take
			// the else branch, while "@5_10:30" comes here because it has two parts.
			if ((parts[0].Contains('/') || !(parts[0].StartsWith('-') || !(parts[0].Contains('-')))) || parts.Length > 1)
			{
				var date = parts[0].Split(['/', '-']);
				switch (date.Length)
				{
					case 1:
						if (date[0].StartsWith('@'))
						{
							date[0] = date[0].Substring(1);
							month = 0;
							year = 0;
						}
						else if (date[0].StartsWith('#'))
						{
							date[0] = date[0].Substring(1);
							month = now.Month;
							year = now.Year;
						}
						else
						{
							month = now.Month;
							year = now.Year;
						}
						// int.Parse throws FormatException for any field that is not an integer.
						day = int.Parse(date[0]); break;
					// "@1/2" gives year 0, month 1 and day 2, while "1/2" or "#1/2" gives January
					// 2 of the current year.
					case 2:
						if (date[0].StartsWith('@'))
						{
							date[0] = date[0].Substring(1);
							year = 0;
						}
						else if (date[0].StartsWith('#'))
						{
							date[0] = date[0].Substring(1);
							year = now.Year;
						}
						else
						{
							year = now.Year;
						}
						month = int.Parse(date[0]);
						day = int.Parse(date[1]);
						break;
					case 3:
						// Three fields are ordered by SDate.Location, so "2024/1/5" reads as year,
						// month and day under YMD, and "1/5/2024" reads as month, day and year
						// otherwise.
						if (SDate.Location == SDate.LocationType.YMD)
						{
							year = int.Parse(date[0]);
							month = int.Parse(date[1]);
							day = int.Parse(date[2]);
						}
						else
						{
							month = int.Parse(date[0]);
							day = int.Parse(date[1]);
							year = int.Parse(date[2]);
						}
						break;
					default:
						throw new ArgumentException("The date string format is illegal.");
				}
				if (parts.Length > 1)
				{

					// The time needs two or three ':'-separated fields, so "@5_10" is rejected.
					var time = parts[1].Split(':');
					switch (time.Length)
					{
						case 2:
							hour = int.Parse(time[0]);
							minute = int.Parse(time[1]);
							break;
						case 3:
							hour = int.Parse(time[0]);
							minute = int.Parse(time[1]);
							second = int.Parse(time[2]);
							break;
						default:
							throw new ArgumentException("The time string format is illegal.");
					}
				}
			}
			else
			{
				// With '@' the date fields start from zero, so "@5" yields day 5, and "@10:30"
				// yields 10:30 with zero date fields. Without '@', "10:30" falls on today's date.
				var time = parts[0].Split(':');
				if (time[0].StartsWith('@'))
				{
					time[0] = time[0].Substring(1);
					day = month = year = 0;

				}
				else
				{
					year = now.Year;
					month = now.Month;
					day = now.Day;
				}
				switch (time.Length)
				{
					case 1:
						day = int.Parse(time[0]);
						break;
					case 2:
						hour = int.Parse(time[0]);
						minute = int.Parse(time[1]);
						break;
					case 3:
						hour = int.Parse(time[0]);
						minute = int.Parse(time[1]);
						second = int.Parse(time[2]);
						break;
					default:
						throw new ArgumentException("The time string format is illegal.");
				}
			}
			// Assigning an SDate through Value stores it and sets the type to Date.
			Value = new SDate(year, month, day,
					hour, minute, second);

		}
		//
		// decimalを一定桁以下が切り捨て、切り捨て方向の場合一定桁が切り上げられるよう丸める
		private decimal Rounding(decimal v)
		{
			//除数とのあまりが限りなく除算の余りが最大(あと1)になる
			decimal rem = v % 1m;
			// Because % keeps the sign of v, a negative remainder is shifted into [0, 1). For
			// example, -2.9999999999999999999999999999 gives -0.9999999999999999999999999999, then
			// 0.0000000000000000000000000001, and floors to -3.
			if (rem < 0)
				rem += 1;
			// A remainder of 0 also takes this branch, and floors an integer to itself.
			if (rem <= Fraction)
				return DecimalMath.DecimalEx.Floor(v, 0);
			else if (rem >= UFraction)
				return DecimalMath.DecimalEx.Ceiling(v, 0);
			return v;
		}
		//decimalの端数切捨てを行う境界(≒decimalの仮数部の境界)
		private const decimal Fraction = 0.0000000_0000000_0000000_0001M;
		//もう一個向こう側の文字列境界
		private const decimal UFraction = 0.9999999_9999999_9999999_9999M;
	}
}
