using cssys;

namespace SxBinary
{
	/// <summary>
	/// NODEの値
	/// </summary>
	public class SBValue : SyntaxBase, IBValue
	{
		/// <summary>
		/// 整数値
		/// </summary>
		public long Long
		{
			get;
			set;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SBValue(long value)
		{
			Long = value;
		}
	}
}
