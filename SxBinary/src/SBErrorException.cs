/*
 * Carries an error message built with a printf-style format and arguments, together with the
 * syntax node it refers to, so Line and Column can report the source position.
 */
using System;
using cssys;
using scbscript;
using scbscript.Parsing;

namespace SxBinary
{
	/// <summary>
	/// エラー時などに用いられる例外
	/// </summary>
	public class SBErrorException : Exception
	{
		protected string					message;
		protected SyntaxBase				syntax;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SBErrorException(SyntaxBase syntax, string format, params object[] args)
		{
			message = OldC.sprintf(format, args);
			this.syntax = syntax;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SBErrorException(Exception e, SyntaxBase syntax, string format, params object[] args)
			: base(null, e)
		{
			message = OldC.sprintf(format, args);
			this.syntax = syntax;
		}

		/// <summary>
		/// エラーメッセージ
		/// </summary>
		public override string Message
		{
			// The formatted text replaces the base message, which the second constructor sets to
			// null while keeping the inner exception.
			get {
				return message;
			}
		}

		/// <summary>
		/// 文法
		/// </summary>
		public virtual SyntaxBase Syntax
		{
			get {
				return syntax;
			}
		}

		/// <summary>
		/// 行数
		/// </summary>
		public virtual int Line
		{
			get {
				// Line and Column both read from the stored syntax, so they need a non-null one.
				return syntax.Line;
			}
		}

		/// <summary>
		/// 列数
		/// </summary>
		public virtual int Column
		{
			get {
				return syntax.Column;
			}
		}
	}
}
