/*
 * Keeps the static list of functions the calculator can call by name. AddFunctions adds the public
 * static methods of a type, with each signature checked against a fixed table of convertible
 * types, and AddCallbackFunction adds or replaces a named delegate that takes raw SCValue
 * arguments. GetFunction picks the first entry whose name matches without regard to case and whose
 * argument count matches, where delegates, counted as -1, accept any count. Function.Call converts
 * the SCValue arguments to the method's parameter types, passes the CalcMain first when the method
 * asks for it, converts the result back, and reports exceptions through OutError.
 */
namespace CsCalcLib
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using cssys;

	//
	// 概要:
	//     計算機プラグイン用の関数
	public static class SystemFunctions
	{
		/// <summary>
		/// リフレクションによって計算機から呼び出せる関数の一覧
		/// </summary>
		public static List<Function> Functions { get => _functions; }

		/// <summary>
		/// プラグインの型から呼び出せる関数を追加します
		/// </summary>
		public static void AddFunctions(Type type)
		{
			SType sType = new SType(type);
			foreach (var method in sType.EnumMethods(false, false))
			{
				// Only static methods qualify, since Call invokes with a null target. An
				// unsupported signature makes the Function constructor throw ArgumentException,
				// which ends the loop with the earlier methods already added.
				if (method.IsStatic && method.IsPublic)
				{
					_functions.Add(new Function(method));
				}
			}
		}
		/// <summary>
		/// 直接追加した関数をすべて削除します
		/// </summary>
		public static void RemoveallCallbackFunctions()
		{
			// The only entries with a negative count are the ones built from delegates. After
			// RemoveAt, i-- revisits the index that the next entry has shifted into.
			for (int i = 0; i < _functions.Count; i++)
			{
				if (_functions[i].ArgumentCount < 0)
				{
					_functions.RemoveAt(i);
					i--;
				}
			}
		}
		//
		//計算機から呼び出される汎用関数を登録する
		//指定する関数はCalcMain.GetExpressionで
		//SCValueから値を読み出すか型を判定下上でSCValue
		//でCalcMainへリターン値を渡す必要がある
		//ここで指定する関数は引数の数が-1で登録される
		//関数名を引数の数からオーバーロードされないため
		//呼び出す場合は引数のチェックも必要になる
		//関数呼び出し時は第二引数に渡された引数をSCValue[]
		//型で渡される
		//
		//name:呼ばれる関数の名前
		//function:登録する汎用関数(文字列取得関数)
		public static void AddCallbackFunction(string name, Func<string, SCValue[], SCValue> function)
		{
			// The name match here is case-sensitive and covers reflected methods too, so a
			// callback can replace a method of the same name.
			var index = 0;
			var pos = -1;
			foreach (var f in _functions)
			{
				if (f.Name == name)
				{
					pos = index;
					break;
				}
				index++;
			}
			if (pos < 0)
				_functions.Add(new Function(name, function));
			else
				_functions[pos] = new Function(name, function);
		}
		/// <summary>
		/// 関数名と引数の数から計算機に登録されている関数を取得する
		/// </summary>
		/// <param name="name">関数の名前</param>
		/// <param name="argumentCount">引数の数</param>
		public static Function? GetFunction(string name, int argumentCount)
		{
			// Both the lookup name and the stored names are lowered, so the match ignores case.
			name = name.ToLower();
			foreach (var f in _functions)
			{
				// List order decides ties. For example, with Max(long, long) registered before a
				// callback named "max", a call of "MAX" with two arguments gets the method, and
				// with three it gets the callback.
				if (f.Name?.ToLower() == name && (f.ArgumentCount >= 0 && f.ArgumentCount == argumentCount || f.ArgumentCount < 0))
					return f;
			}
			return null;
		}
		private static List<Function> _functions = [];

		/// <summary>
		/// 計算機内部から呼び出される関数
		/// </summary> 
		public class Function
		{
			/// <summary>
			/// A null _method marks a delegate-backed function. _argumentTypes excludes a leading
			/// CalcMain parameter.
			/// </summary>
			protected MethodInfo _method = null;
			protected Types[] _argumentTypes;
			protected Types _returnType;
			protected Func<string, SCValue[], SCValue> _function = null;
			protected string? _name = null;
			protected bool _needsCalcMain = false;

			/// <summary>
			/// リフレクションによって呼び出す関数を作成する
			/// </summary>
			/// <param name="method">戻り値と引数が計算機で使用できる型になっている必要がある</param>
			public Function(MethodInfo method)
			{
				_method = method;
				Setup();
			}
			/// <summary>
			/// 計算機の内部から呼び出されるコールバック関数を作成する
			/// </summary>
			/// <param name="name">呼ばれる名前</param>
			/// <param name="function">計算機から呼び出されるコールバック関数</param>
			public Function(string? name, Func<string, SCValue[], SCValue> function)
			{
				_function = function;
				_name = name;
				_method = null;
			}
			//関数の名前
			public string? Name { get => _method != null ? _method.Name : _name; }
			//引数の数
			public int ArgumentCount { get => _method != null ? _argumentTypes.Length : -1; }
			//引数の型
			public Types[] ArgumentTypes { get => _argumentTypes; }
			/// <summary>
			/// 計算機上の関数を呼び出す
			/// </summary>
			/// <param name="mainCalc">calcMainのインスタンス</param>
			/// <param name="arguments">呼び出す関数の引数</param>
			/// <returns>戻り値</returns>
			public SCValue? Call(CalcMain mainCalc, params SCValue[] arguments)
			{
				if (_method == null)
				{
					// The callback receives its registered name and the raw arguments, and must
					// check their count and types itself.
					return _function(_name, arguments);
				}
				else
				{
					// One extra slot holds the CalcMain when needed. The loop expects one argument
					// per declared parameter, which GetFunction's count match provides.
					var methodArguments = new object[_argumentTypes.Length + (_needsCalcMain ? 1 : 0)];
					int index = 0;
					if (_needsCalcMain)
						methodArguments[index++] = mainCalc;
					for (var i = 0; i < _argumentTypes.Length; i++)
						methodArguments[index++] = ConvertArgumentValue(_argumentTypes[i], arguments[i]);
					try
					{
						// Exceptions thrown by the invoked method arrive wrapped in
						// TargetInvocationException, which is why the handler reads
						// InnerException.
						var result = _method.Invoke(null, methodArguments);
						return ConvertReturnValue(_returnType, result);
					}
					catch (Exception ex)
					{
						if (ex.InnerException is CalcException)
						{
							mainCalc.OutError(ex.InnerException?.Message);
						}
						else
						{
							mainCalc.OutError($"When the function '{_method.Name}' called, "
									+ $"An exception '{ex.InnerException.Message}' is occurred .");
						}
						// After the error is reported, null is returned in place of a value.
						return null;
					}
				}
			}

			/// <summary>
			/// Integer targets go through the Long getter, which truncates and yields 0 on
			/// overflow, so 3.9 passed to an int parameter becomes 3. Floating targets go through
			/// Decimal.
			/// </summary>
			protected static object ConvertArgumentValue(Types type, SCValue value) => type switch
			{
				Types.UShort => (ushort)value.Long,
				Types.UInt => (uint)value.Long,
				Types.ULong => (ulong)value.Long,
				Types.Short => (short)value.Long,
				Types.Int => (int)value.Long,
				Types.Long => value.Long,
				Types.Float => (float)value.Decimal,
				Types.Double => (double)value.Decimal,
				Types.Decimal => value.Decimal,
				Types.Date => value.Date,
				Types.DateTime => value.Date.Date,
				_ => null,
			};
			/// <summary>
			/// The conversion is looked up from the value's runtime type, and a type outside
			/// s_types yields null.
			/// </summary>
			internal static SCValue? ConvertReturnValue(object value)
			{
				var type = value.GetType();
				if (s_types.ContainsKey(type))
				{
					return ConvertReturnValue(s_types[type], value);
				}
				return null;
			}
			/// <summary>
			/// Integers are widened to long and floats to double, and the SCValue setter then
			/// stores them as decimals, with floats rounded there.
			/// </summary>
			protected static SCValue? ConvertReturnValue(Types type, object value) => type switch
			{
				Types.UShort => new SCValue((long)((ushort)value)),
				Types.UInt => new SCValue((long)((uint)value)),
				Types.ULong => new SCValue((long)((ulong)value)),
				Types.Short => new SCValue((long)((short)value)),
				Types.Int => new SCValue((long)((int)value)),
				Types.Long => new SCValue((long)value),
				Types.Float => new SCValue((double)((float)value)),
				Types.Double => new SCValue((double)value),
				Types.Decimal => new SCValue((decimal)value),
				Types.Date => new SCValue((SDate)value),
				Types.DateTime => new SCValue((DateTime)value),
				_ => null,
			};
			protected void Setup()
			{
				var parameters = _method.GetParameters();
				var index = 0;
				List<Types> types = [];

				foreach (var parameter in parameters)
				{
					// CalcMain is recognized only as the first parameter; anywhere else it is
					// rejected as an illegal type. The 1-based position in the message counts it.
					if (index == 0 && parameter.ParameterType == typeof(CalcMain))
					{
						_needsCalcMain = true;
					}
					else if (s_types.ContainsKey(parameter.ParameterType))
					{
						types.Add(s_types[parameter.ParameterType]);
					}
					else
					{
						throw new ArgumentException($"The method '{_method.Name}' "
									+ $"parameter {index + 1} type '{parameter.ParameterType.FullName}' is illegal.");
					}
					index++;
				}
				// A void or other unsupported return type is rejected, so every reflected function
				// yields a value.
				if (!s_types.ContainsKey(_method.ReturnType))
					throw new ArgumentException($"The method '{_method.Name}' "
									+ $"return type '{_method.ReturnType.Name}' is illegal.");
				_argumentTypes = [.. types];
				_returnType = s_types[_method.ReturnType];
			}

			/// <summary>
			/// One member per entry of s_types, which maps the CLR types to these members.
			/// </summary>
			public enum Types
			{
				UShort,
				UInt,
				ULong,
				Short,
				Int,
				Long,
				Float,
				Double,
				Decimal,
				Date,
				DateTime,
			}

			/// <summary>
			/// 変換可能な型
			/// </summary>
			protected static Dictionary<Type, Types> s_types = new()
			{
				{ typeof(ushort),Types.UShort },
				{ typeof(uint),Types.UInt },
				{ typeof(ulong),Types.ULong },
				{ typeof(short),Types.Short },
				{ typeof(int),Types.Int },
				{ typeof(long),Types.Long },
				{ typeof(float),Types.Float },
				{ typeof(double),Types.Double },
				{ typeof(decimal),Types.Decimal },
				{ typeof(SDate),Types.Date },
				{ typeof(DateTime),Types.DateTime },
			};
		}
	}
}
