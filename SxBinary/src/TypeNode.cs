using System;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using scbscript;
using cssys;

namespace SxBinary
{
	/// <summary>
	/// 各アイテムごとの情報
	/// </summary>
	public class TypeNode : SyntaxBase
	{
		/// <summary>
		/// 型
		/// </summary>
		public SBItem.Types Type
		{
			get;
			private set;
		}

		/// <summary>
		/// 文字コード
		/// </summary>
		public SBinaryEdit.Encodings Encode
		{
			get; set;
		}

		/// <summary>
		/// 固定文字列の配列リスト
		/// </summary>
		public IBValue FixStringLength
		{
			get; private set;
		}

		/// <summary>
		/// ビットカウント
		/// </summary>
		public int BitCount
		{
			get; private set;
		}

		/// <summary>
		/// 値取得関数
		/// </summary>
		public SValue Function
		{
			get;
			private set;
		}

		/// <summary>
		/// コンストラクタ。<br/>
		/// ファイル名・行・列は入らず。
		/// </summary>
		public TypeNode(SBItem.Types type)
		{
			if (type >= SBItem.Types.String8)
			{
				throw new InvalidOperationException();
			}
			Type = type;
		}

		/// <summary>
		/// コンストラクタ。<br/>
		/// ファイル名・行・列は入らず。
		/// </summary>
		public TypeNode(SBItem.Types type, IBValue fixStringLength)
		{
			if ((type < SBItem.Types.String8) || (type >= SBItem.Types.Structure))
			{
				throw new InvalidOperationException();
			}
			Type = type;
			FixStringLength = fixStringLength;
		}

		/// <summary>
		/// コンストラクタ。<br/>
		/// ファイル名・行・列は入らず。
		/// </summary>
		public TypeNode(SBItem.Types type, int bitCount)
		{
			if ((type < SBItem.Types.Bits8) || (type >= SBItem.Types.String8))
			{
				throw new InvalidOperationException();
			}
			Type = type;
			BitCount = bitCount;
		}

		/// <summary>
		/// コンストラクタ。<br/>
		/// ファイル名・行・列は入らず。
		/// </summary>
		public TypeNode(SBItem.Types type, SValue function)
		{
			if (type < SBItem.Types.Function)
			{
				throw new InvalidOperationException();
			}
			Type = type;
			Function = function;
		}
	}
}
