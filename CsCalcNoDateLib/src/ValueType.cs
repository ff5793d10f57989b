/*
 * Groups one SCValue, a string and a list of SCValue in internal fields.
 */
namespace CsCalcNoDateLib;
public struct ValueType
{
    internal SCValue v;
    internal string str;
    internal List<SCValue> args;
}
