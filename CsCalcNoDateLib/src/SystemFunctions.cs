/*
 * Keeps one static, shared registry of functions. Entries come either from public static methods
 * found by reflection or from named callbacks. Each entry is a Function: for a reflected method,
 * Setup maps the parameter and return types to Types and allows an optional leading CalcMain.
 * GetFunction finds an entry by name, ignoring case, and by argument count. Call converts SCValue
 * arguments into CLR values, invokes the method and converts the result back. Callbacks report
 * ArgumentCount -1, which is how they match any count and how RemoveallCallbackFunctions finds
 * them.
 */
using System.Reflection;
using cssys;
namespace CsCalcNoDateLib;
public static class SystemFunctions
{
    public class Function
    {
        public enum Types
        {
            UShort,
            UInt,
            ULong,
            Short,
            Int,
            Long,
            Float,
            Double,
            Decimal,
            Date,
            DateTime
        }
        /// <summary>
        /// Setup throws ArgumentException for an unsupported parameter or return type, so a bad
        /// method never becomes a Function.
        /// </summary>
        public Function( MethodInfo method )
        {
            _method = method;
            Setup();
        }
        /// <summary>
        /// A null _method marks a callback: Name comes from _name, ArgumentCount is -1 and
        /// ArgumentTypes stays null.
        /// </summary>
        public Function( string name , Func<string , SCValue[] , SCValue> function )
        {
            _function = function;
            _name = name;
            _method = null!;
        }
        public string Name
        { get { return _method == null ? _name : _method.Name; } }
        /// <summary>
        /// The leading CalcMain parameter is not counted, so a method (CalcMain, double, long)
        /// reports 2.
        /// </summary>
        public int ArgumentCount
        { get { return _method == null ? -1 : _argumentTypes.Length; } }
        public Types[] ArgumentTypes
        { get { return _argumentTypes; } }
        public SCValue Call( CalcMain mainCalc , params SCValue[] arguments )
        {
            if ( _method == null )
                return _function( _name , arguments );
            else
            {
                // The array gets one extra slot when CalcMain is needed, and it goes first; for
                // the example above, methodArguments holds mainCalc, a double and a long.
                var methodArguments = new object[ _argumentTypes.Length + ( _needsCalcMain ? 1 : 0 ) ];
                var index = 0;
                if ( _needsCalcMain )
                    methodArguments[ index++ ] = mainCalc;
                // Reads arguments[i] for every expected type, so the caller must pass at least
                // ArgumentCount values; GetFunction's count match provides that.
                for ( var i = 0 ; i < _argumentTypes.Length ; i++ )
                    methodArguments[ index++ ] = ConvertArgumentValue( _argumentTypes[ i ] , arguments[ i ] );
                try
                {
                    // The target is null because only static methods are registered; reflection
                    // wraps a thrown exception, so the method's own exception is in
                    // InnerException.
                    var result = _method.Invoke( null , methodArguments );
                    return ConvertReturnValue( _returnType , result! );
                }
                catch ( Exception ex )
                {
                    // A CalcException message is shown as it is; any other exception gets the
                    // method name added. Either way null goes back to signal failure.
                    if ( ex.InnerException is CalcException )
                        mainCalc.OutError( ex.InnerException.Message );
                    else
                        mainCalc.OutError( $"When the function '{_method.Name}' called, An exception '{ex.InnerException!.Message}' is occurred ." );
                    return null!;
                }
            }
        }
        /// <summary>
        /// Integer kinds are narrowed from value.Long; float and double come from value.Decimal.
        /// </summary>
        protected static object ConvertArgumentValue( Types type , SCValue value )
        {
            switch ( type )
            {
                case Types.UShort:
                    return ( ushort )value.Long;
                case Types.UInt:
                    return ( uint )value.Long;
                case Types.ULong:
                    return ( ulong )value.Long;
                case Types.Short:
                    return ( short )value.Long;
                case Types.Int:
                    return ( int )value.Long;
                case Types.Long:
                    return value.Long;
                case Types.Float:
                    return ( float )value.Decimal;
                case Types.Double:
                    return ( double )value.Decimal;
                case Types.Decimal:
                    return value.Decimal;
                // Date and DateTime arguments read the number as ticks.
                case Types.Date:
                    return new SDate( value.Long );
                case Types.DateTime:
                    return new DateTime( value.Long );
                default:
                    return null!;
            }
        }
        /// <summary>
        /// Maps the runtime type of a value; a type missing from s_types gives null.
        /// </summary>
        internal static SCValue ConvertReturnValue( object value )
        {
            var type = value.GetType();
            if ( s_types.ContainsKey( type ) )
                return ConvertReturnValue( s_types[ type ] , value );
            else
                return null!;
        }
        protected static SCValue ConvertReturnValue( Types type , object value )
        {
            switch ( type )
            {
#pragma warning disable IDE0004
                case Types.UShort:
                    return new SCValue( ( long )( ushort )value );
                case Types.UInt:
                    return new SCValue( ( long )( uint )value );
                case Types.ULong:
                    return new SCValue( ( long )( ulong )value );
                case Types.Short:
                    return new SCValue( ( long )( short )value );
                case Types.Int:
                    return new SCValue( ( long )( int )value );
                case Types.Long:
                    return new SCValue( ( long )value );
                case Types.Float:
                    return new SCValue( ( double )( float )value );
                case Types.Double:
                    return new SCValue( ( double )value );
                case Types.Decimal:
                    return new SCValue( ( decimal )value );
#pragma warning restore IDE0004
                case Types.Date:
                    return new SCValue( ( SDate )value );
                case Types.DateTime:
                    // DateTime results are stored as SDate, the only date form SCValue is built
                    // from here.
                    return new SCValue( new SDate( ( DateTime )value ) );
                default:
                    return null!;
            }
        }
        /// <summary>
        /// CalcMain is recognised only as the first parameter; anywhere else it is not in s_types
        /// and causes an ArgumentException.
        /// </summary>
        protected void Setup()
        {
            var parameters = _method.GetParameters();
            var types = new List<Types>();
            var index = 0;
            foreach ( var parameter in parameters )
            {
                if ( index == 0 && parameter.ParameterType == typeof( CalcMain ) )
                    _needsCalcMain = true;
                else
                    if ( s_types.ContainsKey( parameter.ParameterType ) )
                    types.Add( s_types[ parameter.ParameterType ] );
                else
                    throw new ArgumentException( $"The method '{_method.Name}' parameter {index + 1} type '{parameter.ParameterType.FullName}' is illegal." );
                // index counts every parameter, including CalcMain, so the error message gives the
                // 1-based position in the full parameter list.
                index++;
            }
            // void is not in s_types, so methods that return nothing are rejected.
            if ( !s_types.ContainsKey( _method.ReturnType ) )
                throw new ArgumentException( $"The method '{_method.Name}' return type '{_method.ReturnType.Name}' is illegal." );
            _argumentTypes = [ .. types ];
            _returnType = s_types[ _method.ReturnType ];
        }
        protected MethodInfo _method;
        protected Func<string , SCValue[] , SCValue> _function = null!;
        protected string _name = null!;
        protected bool _needsCalcMain;
        protected Types[] _argumentTypes = null!;
        protected Types _returnType;
        /// <summary>
        /// Lists the eleven CLR types allowed for arguments and results, and gives the Types tag
        /// each one maps to.
        /// </summary>
        protected static Dictionary<Type , Types> s_types =
            new()
            {
{ typeof ( ushort ) , Types.UShort } ,
{ typeof ( uint ) , Types.UInt } ,
{ typeof ( ulong ) , Types.ULong } ,
{ typeof ( short ) , Types.Short } ,
{ typeof ( int ) , Types.Int } ,
{ typeof ( long ) , Types.Long } ,
{ typeof ( float ) , Types.Float } ,
{ typeof ( double ) , Types.Double } ,
{ typeof ( decimal ) , Types.Decimal } ,
{ typeof ( SDate ) , Types.Date } ,
{ typeof ( DateTime ) , Types.DateTime }
           };
    }
    public static List<Function> Functions
    { get { return _functions; } }
    /// <summary>
    /// Methods are added in the order EnumMethods yields them. If one fails Setup, the exception
    /// stops the loop, and methods added before it stay registered. Calling this twice adds
    /// duplicate entries.
    /// </summary>
    public static void AddFunctions( Type type )
    {
        var sType = new SType( type );
        foreach ( var method in sType.EnumMethods( false , false ) )
        {
            if ( method.IsStatic && method.IsPublic )
            {
                _functions.Add( new Function( method ) );
            }
        }
    }
    public static void RemoveallCallbackFunctions()
    {
        for ( var i = 0 ; i < _functions.Count ; i++ )
        {
            // A negative ArgumentCount marks a callback entry.
            if ( _functions[ i ].ArgumentCount < 0 )
            {
                _functions.RemoveAt( i );
                // Stepping back keeps the element that shifted into slot i from being skipped.
                i--;
            }
        }
    }
    public static void AddCallbackFunction( string name , Func<string , SCValue[] , SCValue> function )
    {
        var index = 0;
        var pos = -1;
        foreach ( var f in _functions )
        {
            // The name match here is exact and case-sensitive, unlike GetFunction. It can also
            // replace a reflected method that has the same name.
            if ( f.Name == name )
            {
                pos = index;
                break;
            }
            index++;
        }
        if ( pos < 0 )
            _functions.Add( new Function( name , function ) );
        else
            _functions[ pos ] = new Function( name , function );
    }
    /// <summary>
    /// The name and the stored names are lowercased before matching, so case is ignored; the first
    /// match in list order wins.
    /// </summary>
    public static Function GetFunction( string name , int argumentCount )
    {
        name = name.ToLower();
        foreach ( var f in _functions )
        {
            if ( f.Name?.ToLower() == name )
            {
                // Callbacks match any count. For example, looking up max with 3 arguments skips a
                // two-parameter Max and goes on to later entries.
                if ( (f.ArgumentCount >= 0 && f.ArgumentCount == argumentCount ) || f.ArgumentCount < 0 )
                    return f;
            }
        }
        // Null means no entry matched both the name and the count.
        return null!;
    }
    /// <summary>
    /// List order matters, because GetFunction returns the first match.
    /// </summary>
    private static List<Function> _functions = [];
}
