/*
 * SCValue holds a calculator number as a boxed decimal plus a type tag. The Value setter converts
 * decimal, long, double or string input, and Rounding snaps decimal and double input. The
 * accessors and the arithmetic operators all read the value back as a decimal, and only when the
 * tag is Decimal. Operators build a fresh SCValue from the decimal result, so each result passes
 * through the setter again.
 */
using DecimalMath;
namespace CsCalcNoDateLib;
/// <summary>
/// Calculator value kept as a decimal, rounded when set from a decimal or double.
/// </summary>
public class SCValue
{
    /// <summary>
    /// Going through the Value setter applies the same conversion and rounding as later
    /// assignments.
    /// </summary>
    public SCValue( object value )
    {
        Value = value;
    }
    public object Value
    {
        get { return _value; }
        // A long is stored without rounding and without setting the type field.
        set
        {
            if ( value is decimal )
            {
                _type = CalcMain.Types.Decimal;
                _value = Rounding( ( decimal )value );
            }
            else if ( value is long )
                _value = ( decimal )( long )value;
            else if ( value is double )
                _value = Rounding( ( decimal )( double )value );
            else if ( value is string )
            {
                var s = ( string )value;
                try
                {
                    _type = CalcMain.Types.Decimal;
                    // A string is parsed as-is and not rounded.
                    _value = decimal.Parse( s );
                }
                catch
                {
                    // The bare catch turns every parse failure, including overflow, into an
                    // ArgumentException that quotes the input.
                    throw new ArgumentException( "The value '" + s + "' is invalid." );
                }
            }
            else
                throw new InvalidOperationException( "The value type '" + value.GetType().FullName + "' is illegal." );
        }
    }
    public CalcMain.Types Type
    { get { return _type; } }
    /// <summary>
    /// Out-of-range values return 0 instead of throwing.
    /// </summary>
    public long Long
    {
        get
        {
            try
            {
                if ( _type == CalcMain.Types.Decimal )
                    return ( long )( decimal )_value;
                else
                    throw new InvalidOperationException();
            }
            catch ( OverflowException )
            {
                return 0L;
            }
        }
    }
    public ulong ULong
    {
        get
        {
            try
            {
                // A negative value such as -1 overflows ulong, so this getter returns 0.
                if ( _type == CalcMain.Types.Decimal )
                    return ( ulong )( decimal )_value;
                else
                    throw new InvalidOperationException();
            }
            catch ( OverflowException )
            {
                return 0ul;
            }
        }
    }
    public decimal Decimal
    {
        get
        {
            if ( _type == CalcMain.Types.Decimal )
                return ( decimal )_value;
            else
                throw new InvalidOperationException();
        }
    }
    public double Double
    {
        get
        {
            try
            {
                if ( _type == CalcMain.Types.Decimal )
                    return ( double )( decimal )_value;
                else
                    throw new InvalidOperationException();
            }
            catch ( OverflowException )
            {
                return 0d;
            }
        }
    }
    public string String
    {
        get
        {
            // ToString uses the current culture.
            if ( _type == CalcMain.Types.Decimal )
                return ( ( decimal )_value ).ToString();
            else
                throw new InvalidOperationException();
        }
    }
    public static SCValue operator *( SCValue s , SCValue d )
    {
        // Only the left operand's tag is checked; reading d.Decimal throws if the right operand's
        // tag is not Decimal.
        if ( s.Type == CalcMain.Types.Decimal )
            return new SCValue( s.Decimal * d.Decimal );
        else
            return null!;
    }
    public static SCValue operator /( SCValue s , SCValue d )
    {
        // Decimal division by zero throws DivideByZeroException; Parser checks for a zero divisor
        // before it calls this.
        if ( s.Type == CalcMain.Types.Decimal )
            return new SCValue( s.Decimal / d.Decimal );
        else
            return null!;
    }
    public static SCValue operator %( SCValue s , SCValue d )
    {
        if ( s.Type == CalcMain.Types.Decimal )
            return new SCValue( s.Decimal % d.Decimal );
        else
            return null!;
    }
    public static SCValue operator +( SCValue s , SCValue d )
    {
        if ( s.Type == CalcMain.Types.Decimal )
            return new SCValue( s.Decimal + d.Decimal );
        else
            return null!;
    }
    public static SCValue operator -( SCValue s , SCValue d )
    {
        if ( s.Type == CalcMain.Types.Decimal )
            return new SCValue( s.Decimal - d.Decimal );
        else
            return null!;
    }
    /// <summary>
    /// This is 1e-25; UFraction below is 1 minus 1e-25.
    /// </summary>
    private static readonly decimal Fraction = 0.0000000000000000000000001m;
    private static readonly decimal UFraction = 0.9999999999999999999999999m;
    /// <summary>
    /// Snaps values within 1e-25 of a whole number to it, e.g. 2.9999999999999999999999999 becomes
    /// 3; negatives are rounded by magnitude.
    /// </summary>
    private decimal Rounding( decimal v )
    {
        // Negatives are snapped on their magnitude: -2.9999999999999999999999999 becomes
        // -Rounding(2.9999999999999999999999999), which is -3.
        if ( v < 0m )
            return -Rounding( -v );
        // For a non-negative v this is the fractional part, in the range 0 to 1. For example,
        // 2.0000000000000000000000001 gives 1e-25, which Floor turns into 2.
        var rem = v % 1m;
        if ( rem <= Fraction )
            return DecimalEx.Floor( v );
        else
            if ( rem >= UFraction )
            return DecimalEx.Ceiling( v );
        return v;
    }
    private CalcMain.Types _type;
    private object _value = null!;
}
