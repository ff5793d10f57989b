/*
 * Tests check the Notifies collector of SBStructures. They cover how errors, warnings and notices
 * are counted, that a repeated identical error is kept once, and that Clear empties everything.
 * They also check how Message fills in %s and %d and puts in front of the text the path, line and
 * column that are known.
 */
using SxBinary;
using static SxBinary.Notifies;

namespace SxBinary.Tests;

public class NotifiesTests
{
    [Fact]
    public void CountsEachKindOnceAndClearResetsThem()
    {
        var notifies = new SBStructures().Notifies;
        notifies.OutError(3, "bad '%s' at %d", "x", 7);
        // The identical second call is not added again, so ErrorCount stays 1.
        notifies.OutError(3, "bad '%s' at %d", "x", 7);
        notifies.OutWarn(1, 2, -1, -1, "careful");
        notifies.OutNotify("note");

        Assert.Equal((1, 1, 1), (notifies.ErrorCount, notifies.WarningCount, notifies.NotifyCount));
        Assert.Equal("(3) : Error : bad 'x' at 7", notifies.ErrorList.Single().Message);
        Assert.Equal("Errors:1 Warnings:1 Notifies:1", notifies.ToString());

        notifies.Clear();
        Assert.Equal((0, 0, 0), (notifies.ErrorCount, notifies.WarningCount, notifies.NotifyCount));
        Assert.Empty(notifies.AllNotifies);
    }

    [Theory]
    [InlineData("a.sx", 3, 7, NotifyType.Warning, "'a.sx'(3:7) : Warning : text")]
    [InlineData(null, 3, 7, NotifyType.Error, "(3:7) : Error : text")]
    [InlineData("a.sx", 3, -1, NotifyType.Error, "'a.sx'(3) : Error : text")]
    [InlineData(null, 3, -1, NotifyType.Notify, "(3) : Notify : text")]
    [InlineData("a.sx", -1, -1, NotifyType.Error, "Error : text")]
    public void MessageNamesPathLineAndColumnWhenKnown(string path, int line, int column, NotifyType type, string expected)
    {
        // A -1 column drops ":7", a -1 line drops the whole location, and a null path drops the
        // quoted name.
        Assert.Equal(expected, new Notify(type, path, "text", line, -1, column).Message);
    }
}
