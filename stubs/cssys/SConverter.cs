// Stands in for cssys.SConverter from the author's cssys library (not in the repository).
// SxBinary names it only in "using static" lines and uses none of its members.
namespace cssys;

public static class SConverter
{
}
