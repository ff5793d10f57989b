// Stands in for cssys.SUtils from the author's cssys library (not in the repository).
// Written from its caller in SxBinary (GlobalFunctions.addItem, DEBUG builds only).
namespace cssys;

public static class SUtils
{
    /// <summary>
    /// Writes a .NET composite-format line to the debug output.
    /// </summary>
    public static void DebugTrace(string format, params object[] args)
    {
        System.Diagnostics.Debug.WriteLine(string.Format(format, args));
    }
}
