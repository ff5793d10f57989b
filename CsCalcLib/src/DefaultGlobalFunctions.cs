namespace CsCalcLibTest
{
	//
	// 概要:
	//     Functions every calculator has; CalcMain registers this class once per process.
	public static class DefaultGlobalFunctions
	{
		/// <summary>
		/// n! for the postfix '!' and fact(n): the product of the whole numbers 2..n.
		/// </summary>
		public static decimal fact(int n)
		{
			decimal result = 1;
			for (int i = 2; i <= n; i++)
				result *= i;
			return result;
		}
	}
}
