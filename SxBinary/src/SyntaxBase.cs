/*
 * Holds the source position of a syntax element: file path plus start and end line and column, all
 * unknown by default. Location converts to and from a gppg LexLocation, and ToString renders the
 * start position for messages.
 */
using SSys;
using QUT.Gppg;

namespace SxBinary
{
	/// <summary>
	/// 構文の位置情報
	/// </summary>
	public class SyntaxBase
	{
		/// <summary>
		/// A null path and -1 lines and columns mean the position is unknown; ToString tests
		/// _startLine for that.
		/// </summary>
		protected string _filePath = null;		//ファイル名
		protected int _startLine = -1;				//開始行
		protected int _endLine = -1;					//終了行
		protected short _startColumn = -1;			//開始カラム
		protected short _endColumn = -1;				//終了カラム

		#region SyntaxBase()
		/// <summary>
		/// コンストラクタ。<br/>
		/// 行・カラムは-1になる。
		/// </summary>
		public SyntaxBase()
		{
		}
		#endregion

		#region SyntaxBase(SyntaxBase s)
		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		public SyntaxBase(SyntaxBase s)
		{
			_filePath = s._filePath;
			_startLine = s._startLine;
			_endLine = s._endLine;
			_startColumn = s._startColumn;
			_endColumn = s._endColumn;
		}
		#endregion

		#region Location
		public virtual LexLocation Location
		{
			get {
				return new LexLocation(_filePath, _startLine, _startColumn, _endLine, _endColumn);
			}
			set {
				_filePath = value.FilePath;
				_startLine = value.StartLine;
				_endLine = value.EndLine;
				// Columns are stored as short, so both column values are narrowed on the way in.
				_startColumn = (short)value.StartColumn;
				_endColumn = (short)value.EndColumn;
			}
		}
		#endregion

		#region File
		/// <summary>
		/// ファイル名を返す
		/// </summary>
		public string File
		{
			get {
				return _filePath;
			}
			set {
				_filePath = value;
			}
		}
		#endregion

		#region Line
		/// <summary>
		/// 開始行を返す
		/// </summary>
		public int Line
		{
			get {
				return _startLine;
			}
			set {
				_startLine = value;
			}
		}
		#endregion

		#region Column
		/// <summary>
		/// 開始カラムを返す
		/// </summary>
		public int Column
		{
			get {
				return _startColumn;
			}
			set {
				_startColumn = (short)value;
			}
		}
		#endregion

		#region EndLine
		/// <summary>
		/// 終了行を返す
		/// </summary>
		public int EndLine
		{
			get {
				return _endLine;
			}
			set {
				_endLine = value;
			}
		}
		#endregion

		#region EndColumn
		/// <summary>
		/// 終了カラムを返す
		/// </summary>
		public int EndColumn
		{
			get {
				return _endColumn;
			}
			set {
				_endColumn = (short)value;
			}
		}
		#endregion

		public override string ToString()
		{
			if (_startLine >= 0)
			{
				if(_filePath != null){
					return ":" + _filePath + "(" + _startLine.ToString() + ":" + _startColumn.ToString() + ")";
				}else{
					return "(" + _startLine.ToString() + ":" + _startColumn.ToString() + ")";
				}
			}
			else
			{
				return "(:)";
			}
		}
	}
}
