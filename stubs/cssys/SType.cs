// Stands in for cssys.SType from the author's cssys library (not in the repository).
// Written from its callers, SystemFunctions.AddFunctions in CsCalcLib and CsCalcNoDateLib: a wrapper
// over a Type that lists its methods.
using System.Reflection;

namespace cssys;

public class SType
{
    private readonly Type _type;

    public SType(Type type)
    {
        _type = type;
    }

    /// <summary>
    /// The methods of the type, public and static or instance: with inherited false only those the type
    /// itself declares (so object's own methods do not come through), with nonPublic true also the
    /// non-public ones. Property and event accessors and operators are not methods here and are left out.
    /// </summary>
    public IEnumerable<MethodInfo> EnumMethods(bool inherited, bool nonPublic)
    {
        var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
        if (!inherited)
            flags |= BindingFlags.DeclaredOnly;
        if (nonPublic)
            flags |= BindingFlags.NonPublic;
        return _type.GetMethods(flags).Where(m => !m.IsSpecialName);
    }
}
