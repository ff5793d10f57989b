/*
 * A byte range held as an anchor pos and an endPos in either order. StartPos and EndPos give the
 * ordered bounds, HitTest treats the range as half-open, and equality compares both raw fields.
 */
namespace SxBinary;

public class Selection
{
    public long pos;
    public long endPos;

    public bool IsSelected => pos != endPos;

    public bool HitTest(long p)
    {
        return p >= StartPos && p < EndPos;
    }

    public override bool Equals(object obj)
    {
        var info = (Selection)obj;
        return (pos == info.pos && endPos == info.endPos);
    }

    public override int GetHashCode()
    {
        // Folds each value's high 32 bits into its low bits.
        return (int)(pos ^ (pos >> 32) ^ endPos ^ (endPos >> 32));
    }

    public Selection Clone()
    {
        var selection = new Selection();
        selection.pos = pos;
        selection.endPos = endPos;
        return selection;
    }

    internal long StartPos => pos > endPos ? endPos : pos;
    internal long EndPos => endPos < pos ? pos : endPos;

}
