// Stands in for scbscript.SystemObjectManager of the author's script engine (not in the
// repository), which exposes .NET methods to scripts. With no script language there is nothing to
// expose them to, so both calls do nothing.
namespace scbscript;

public static class SystemObjectManager
{
    public static void SetSystemObjectTypes(Type[] types)
    {
    }

    public static void AddMethods(Type type)
    {
    }
}
