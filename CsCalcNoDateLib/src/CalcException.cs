/*
 * An exception type; when a registered method throws it, SystemFunctions.Function.Call reports
 * only its message.
 */
namespace CsCalcNoDateLib;
public class CalcException
    : Exception
{
    public CalcException( string message )
        : base( message )
    {
    }
}
