/*
 * Tests check MarksNode, which keeps a sorted list of marked addresses that ToggleMark adds or
 * removes. They also check its lookups: the next or previous mark from an address, the distance
 * back to the nearest mark, and the length of the segment between marks that holds an address.
 */
using SxBinary;

namespace SxBinary.Tests;

public class MarksNodeTests
{
    /// <summary>
    /// Builds a node by toggling each address once, in the order given.
    /// </summary>
    static MarksNode Marks(params long[] addresses)
    {
        var node = new MarksNode();
        foreach (var a in addresses)
            node.ToggleMark(a);
        return node;
    }

    [Fact]
    public void ToggleMarkKeepsMarksSortedAndRemovesAnExistingMark()
    {
        var node = Marks(30, 10, 20);
        // Marks inserted as 30, 10, 20 come back sorted; toggling 20 again removes it from both
        // Marks and MarksHash.
        Assert.Equal(new long[] { 10, 20, 30 }, node.Marks);
        node.ToggleMark(20);
        Assert.Equal(new long[] { 10, 30 }, node.Marks);
        Assert.DoesNotContain(20L, node.MarksHash);
    }

    [Theory]
    [InlineData(10, true, 30)]
    [InlineData(30, true, -1)]
    [InlineData(30, false, 10)]
    [InlineData(10, false, -1)]
    public void JumpMarkSkipsTheMarkAtTheAddress(long address, bool forward, long expected)
    {
        // The mark at the address itself is skipped, so from 10 forward lands on 30, and from 30
        // forward there is nothing, giving -1.
        Assert.Equal(expected, Marks(10, 30).JumpMark(address, forward));
    }

    [Theory]
    [InlineData(35, 5, 1)]
    [InlineData(10, 0, 0)]
    [InlineData(5, -1, 0)]
    public void GetPreviousMarkOffsetMeasuresFromTheLastMarkAtOrBefore(long address, long expected, int expectedIndex)
    {
        // With marks 10 and 30, address 35 is 5 past the mark at index 1, address 10 is 0 past
        // index 0, and address 5 has no mark before it, giving -1.
        Assert.Equal(expected, Marks(10, 30).GetPreviousMarkOffset(address, out int index));
        Assert.Equal(expectedIndex, index);
    }

    [Theory]
    [InlineData(5, 10, 0)]
    [InlineData(15, 20, 1)]
    [InlineData(40, 20, 2)]
    public void GetBetweenMarksLengthMeasuresTheSegmentHoldingTheAddress(long address, long expected, int expectedIndex)
    {
        // With total length 50, marks 10 and 30 cut the range into segments of 10, 20 and 20;
        // address 15 lies in segment 1 and address 40 in segment 2.
        Assert.Equal(expected, Marks(10, 30).GetBetweenMarksLength(address, 50, out int index));
        Assert.Equal(expectedIndex, index);
    }

    [Fact]
    public void WithoutMarksOffsetsAreMinusOne()
    {
        var node = new MarksNode();
        // With no marks both lookups return -1.
        Assert.Equal(-1, node.GetPreviousMarkOffset(5, out _));
        Assert.Equal(-1, node.GetBetweenMarksLength(5, 50, out _));
    }
}
