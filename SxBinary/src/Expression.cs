/*
 * Evaluates a parsed script expression as a 64-bit integer. Long switches on the operator kind and
 * reads Long from up to three operand values, so nested Expression objects form a tree that is
 * evaluated from the root down. Comparisons and logical operators yield 1 or 0.
 */
using System;
using scbscript;
using cssys;
using static cssys.SUtils;
using static cssys.SStrings;
using static cssys.SConverter;
using static cssys.SArrayOperator;

namespace SxBinary
{
	//項 : 定数, 変数, 複数項からなる式
	//式 : 項, 二項演算子, 三項演算子
	public class Expression : SyntaxBase, IBValue
	{
		public enum Type
		{
			//二項式
			PL,//+
			MI,//-
			MUL,//*
			DIV,///
			MOD,//%
			//単項式
			TMI,//-
			//論理式
			AND2,//&&
			OR2,//||
			GT,//>
			GE,//>=
			LT,//<
			LE,//<=
			EQ,//==
			NE,//!=
			Ternary,
			Sizeof,
		}

		private Type _type;
		/// <summary>
		/// Operand slots. Unary kinds and Sizeof use only the first slot, binary kinds use the
		/// first two, and Ternary uses all three.
		/// </summary>
		private IBValue[] _values = new IBValue[3];

		public Expression(Type type, IBValue value1, IBValue value2 = null, IBValue value3 = null)
		{
			_type = type;
			_values[0] = value1;
			_values[1] = value2;
			_values[2] = value3;
		}
		public long Long
		{
			get
			{
				switch (_type)
				{
					case Type.PL:
						return _values[0].Long + _values[1].Long;
					case Type.MI:
						return _values[0].Long - _values[1].Long;
					case Type.MUL:
						return _values[0].Long * _values[1].Long;
					case Type.DIV:
						// Integer division truncates toward zero, so -7 / 2 gives -3 and -7 % 2
						// gives -1.
						return _values[0].Long / _values[1].Long;
					case Type.MOD:
						return _values[0].Long % _values[1].Long;
					case Type.TMI:
						return -_values[0].Long;
					case Type.AND2:
						// The || short-circuits, so a zero left operand returns 0 without
						// evaluating the right one. OR2 likewise skips its right operand when the
						// left is non-zero.
						return _values[0].Long == 0 || _values[1].Long == 0 ? 0 : 1;
					case Type.OR2:
						return _values[0].Long == 0 && _values[1].Long == 0 ? 0 : 1;
					case Type.GT:
						return _values[0].Long > _values[1].Long ? 1 : 0;
					case Type.GE:
						return _values[0].Long >= _values[1].Long ? 1 : 0;
					case Type.LT:
						return _values[0].Long < _values[1].Long ? 1 : 0;
					case Type.LE:
						return _values[0].Long <= _values[1].Long ? 1 : 0;
					case Type.EQ:
						return _values[0].Long == _values[1].Long ? 1 : 0;
					case Type.NE:
						return _values[0].Long != _values[1].Long ? 1 : 0;
					case Type.Ternary:
						return _values[0].Long != 0 ? _values[1].Long : _values[2].Long;
					case Type.Sizeof:
						var item = _values[0] as SBItem;
						if (item == null)
							throw new SBErrorException((SyntaxBase)_values[0], "It is illegal using sizeof() function.");
						return item.Size;
					default:
						throw new InvalidOperationException();
				}
			}
		}
	}
}
