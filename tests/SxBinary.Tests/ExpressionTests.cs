/*
 * Tests build Expression trees from SBValue leaves and read .Long to check each operator's result
 * and which operands it evaluates. DivByZero is an operand that fails when read, so a test that
 * includes it passes only if that operand is never evaluated. This is how short-circuit logic and
 * ternary branch choice are shown.
 */
using SxBinary;

namespace SxBinary.Tests;

public class ExpressionTests
{
    /// <summary>
    /// Wraps a long as a constant leaf.
    /// </summary>
    static IBValue V(long v) => new SBValue(v);
    // An operand that fails when read: it shows which operands an operator evaluates.
    static IBValue DivByZero() => new Expression(Expression.Type.DIV, V(1), V(0));

    [Theory]
    [InlineData(Expression.Type.PL, 7, 3, 10)]
    [InlineData(Expression.Type.MI, 7, 3, 4)]
    [InlineData(Expression.Type.MUL, 7, 3, 21)]
    [InlineData(Expression.Type.DIV, 7, 3, 2)]
    [InlineData(Expression.Type.MOD, 7, 3, 1)]
    [InlineData(Expression.Type.AND2, 2, 0, 0)]
    [InlineData(Expression.Type.OR2, 0, 2, 1)]
    [InlineData(Expression.Type.GT, 5, 3, 1)]
    [InlineData(Expression.Type.GE, 3, 5, 0)]
    [InlineData(Expression.Type.LT, 3, 5, 1)]
    [InlineData(Expression.Type.LE, 5, 3, 0)]
    [InlineData(Expression.Type.EQ, 4, 4, 1)]
    [InlineData(Expression.Type.NE, 4, 4, 0)]
    public void BinaryOperatorsTakeOperandsInSourceOrder(Expression.Type type, long a, long b, long expected)
    {
        // MI 7,3 = 4 and DIV 7,3 = 2 show left-minus-right and truncating integer division; OR2
        // 0,2 gives 1, not 2, so logical operators yield only 0 or 1.
        Assert.Equal(expected, new Expression(type, V(a), V(b)).Long);
    }

    [Fact]
    public void UnaryMinusNegates()
    {
        Assert.Equal(-5, new Expression(Expression.Type.TMI, V(5)).Long);
    }

    [Theory]
    [InlineData(1, 10)]
    [InlineData(0, 20)]
    public void TernaryEvaluatesOnlyTheChosenBranch(long condition, long expected)
    {
        // Only the branch the condition picks is a plain value; the other would fail if evaluated.
        IBValue then = condition != 0 ? V(10) : DivByZero();
        IBValue otherwise = condition != 0 ? DivByZero() : V(20);
        Assert.Equal(expected, new Expression(Expression.Type.Ternary, V(condition), then, otherwise).Long);
    }

    [Fact]
    public void LogicalOperatorsShortCircuit()
    {
        // AND2 with a zero left side returns 0 without reading the right side; OR2 with a nonzero
        // left side returns 1.
        Assert.Equal(0, new Expression(Expression.Type.AND2, V(0), DivByZero()).Long);
        Assert.Equal(1, new Expression(Expression.Type.OR2, V(3), DivByZero()).Long);
    }

    [Fact]
    public void SizeofTakesTheItemSizeAndRefusesOtherOperands()
    {
        // An Int32 item gives a sizeof of 4 bytes.
        Assert.Equal(4, new Expression(Expression.Type.Sizeof, new SBItem("n", SBItem.Types.Int32, null)).Long);
        var e = Assert.Throws<SBErrorException>(() => new Expression(Expression.Type.Sizeof, V(4)).Long);
        Assert.Equal("It is illegal using sizeof() function.", e.Message);
    }
}
