// Stands in for DecimalMath.DecimalEx of the third-party DecimalMath library (not served by NuGet here).
// Written from its callers in CsCalcLib and CsCalcNoDateLib: rounding of SCValue results and the
// backtick power operator, all computed in decimal.
namespace DecimalMath;

public static class DecimalEx
{
    /// <summary>
    /// e to decimal precision.
    /// </summary>
    private const decimal E = 2.7182818284590452353602874714m;

    /// <summary>
    /// The largest value not above d that has at most the given number of decimal places.
    /// </summary>
    public static decimal Floor(decimal d, int decimals = 0)
    {
        var factor = PowerOfTen(decimals);
        return Math.Floor(d * factor) / factor;
    }

    /// <summary>
    /// The smallest value not below d that has at most the given number of decimal places.
    /// </summary>
    public static decimal Ceiling(decimal d, int decimals = 0)
    {
        var factor = PowerOfTen(decimals);
        return Math.Ceiling(d * factor) / factor;
    }

    /// <summary>
    /// x to the power y. A whole exponent is done by repeated squaring (a negative one gives the
    /// reciprocal); a fractional one as x^whole * e^(fraction * ln x), which needs x &gt;= 0.
    /// A result too large for decimal throws OverflowException; 0 to a negative power throws
    /// DivideByZeroException.
    /// </summary>
    public static decimal Pow(decimal x, decimal y)
    {
        var whole = decimal.Truncate(y);
        var fraction = y - whole;
        var result = WholePower(x, Math.Abs(whole));
        if (fraction != 0m)
        {
            if (x < 0m)
                throw new ArgumentException($"{x} has no real power {y}.");
            result *= x == 0m ? 0m : Exp(Math.Abs(fraction) * Log(x));
        }
        return y < 0m ? 1m / result : result;
    }

    private static decimal WholePower(decimal x, decimal n)
    {
        var result = 1m;
        while (n > 0m)
        {
            if (n % 2m == 1m)
                result *= x;
            n = decimal.Truncate(n / 2m);
            // Squaring only while bits remain keeps it from overflowing past the result.
            if (n > 0m)
                x *= x;
        }
        return result;
    }

    /// <summary>
    /// e^t: e to the nearest whole power times a Taylor series of the rest (at most 1/2).
    /// </summary>
    private static decimal Exp(decimal t)
    {
        var n = Math.Round(t);
        // e^-66 is below the smallest decimal.
        if (n < -66m)
            return 0m;
        var r = t - n;
        var sum = 1m;
        var term = 1m;
        for (var i = 1; term != 0m; i++)
        {
            term = term * r / i;
            sum += term;
        }
        var power = WholePower(E, Math.Abs(n));
        return n < 0m ? sum / power : sum * power;
    }

    /// <summary>
    /// ln x for x &gt; 0: the double logarithm refined in decimal by Newton steps on e^y = x.
    /// </summary>
    private static decimal Log(decimal x)
    {
        var y = (decimal)Math.Log((double)x);
        for (var i = 0; i < 4; i++)
        {
            var ey = Exp(y);
            var next = y + 2m * (x - ey) / (x + ey);
            if (next == y)
                break;
            y = next;
        }
        return y;
    }

    private static decimal PowerOfTen(int decimals)
    {
        var factor = 1m;
        for (var i = 0; i < decimals; i++)
            factor *= 10m;
        return factor;
    }
}
