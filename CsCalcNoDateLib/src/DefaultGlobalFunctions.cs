namespace CsCalcLibTest;
/// <summary>
/// Functions every calculator has; CalcMain registers this class once per process.
/// </summary>
public static class DefaultGlobalFunctions
{
    /// <summary>
    /// n! for the postfix '!' and fact(n): the product of the whole numbers 2..n.
    /// </summary>
    public static decimal fact( decimal n )
    {
        var result = 1m;
        for ( var i = 2m ; i <= n ; i++ )
            result *= i;
        return result;
    }
}
