/*
 * Exception carrying a calculator error message; Function.Call reports it through OutError.
 */
namespace CsCalcLib
{
	using System;
	//
	// 概要:
	//     計算機例外基底クラス

	public class CalcException : Exception
	{
		public CalcException(string message) : base(message) { }

	}
}
