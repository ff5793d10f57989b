// The jobs of both calculators, CsCalcNoDateLib and CsCalcLib: each test project compiles this file with its
// calculator's namespace as a global using.
public static class TestFunctions
{
    /// <summary>
    /// Called by the Functions theory: a number followed by a name calls that name with an
    /// underscore added, so "3 km" is _km(3) = 3000, and __answer is reached as plain "answer".
    /// </summary>
    public static decimal twice(decimal x) => x * 2;
    public static decimal _km(decimal x) => x * 1000;
    public static long __answer() => 42;
    public static decimal Half(decimal x) => x / 2;
    public static long ticks(cssys.SDate d) => d.Ticks;
}

// Functions live in a process-wide registry, so all tests stay in this one class (run one at a time).
public class CalcMainTests
{
    /// <summary>
    /// Runs once, although xUnit makes a new instance for each test, so the shared registry gets
    /// these functions a single time.
    /// </summary>
    static CalcMainTests()
    {
        CalcMain.AddFunctions(typeof(TestFunctions));
        // Adds up the Decimal value of each argument, so sum(1,2,3) is 6.
        CalcMain.AddCallbackFunction("sum", (name, args) => new SCValue(args.Sum(a => a.Decimal)));
    }

    private readonly CalcMain _calc = new CalcMain();

    /// <summary>
    /// Null when Calculate fails, so error cases never read a stale ResultDecimal.
    /// </summary>
    private decimal? Calc(string expression)
    {
        return _calc.Calculate(expression) == null ? null : _calc.ResultDecimal;
    }

    [Theory]
    [InlineData("1+2*3", "7")]
    [InlineData("(1+2)*3", "9")]
    [InlineData("2`10", "1024")]
    [InlineData("5!", "120")]
    [InlineData("10%", "0.1")]
    [InlineData("7%3", "1")]
    [InlineData("1<<4", "16")]
    [InlineData("~0", "-1")]
    public void Calculate_Jobs(string expression, string expected)
    {
        // ` is power, ! is factorial, a trailing % is percent (10% is 0.1), and % between two
        // operands is modulo.
        Assert.Equal(decimal.Parse(expected), Calc(expression));
        Assert.Null(_calc.Error);
    }

    [Fact]
    public void Calculate_ConstantsAndResultForms()
    {
        Assert.Equal(Math.PI, (double)Calc("PI")!, 12);
        Assert.Equal(Math.E, (double)Calc("e")!, 12);
        // ResultLong drops the fraction of 3.5.
        _calc.Calculate("7/2");
        Assert.Equal(3L, _calc.ResultLong);
        Assert.Equal(3.5, _calc.ResultDouble);
        Assert.Equal("3.5", _calc.ResultString);
    }

    // Lowest to highest: ^ & | (one level), << >>, + -, * / %, prefix - ~, `, postfix ! and functions.
    [Theory]
    [InlineData("1|2^3", "0")]
    [InlineData("1<<2+1", "8")]
    [InlineData("10-4-3", "3")]
    [InlineData("2+3*4-1", "13")]
    [InlineData("-2`2", "-4")]
    [InlineData("-3!", "-6")]
    [InlineData("2`3`2", "64")]
    [InlineData("3!`2", "36")]
    [InlineData("2`3!", "64")]
    [InlineData("2`-1", "0.5")]
    [InlineData("4`0.5", "2")]
    [InlineData("2`0.5", "1.41421356237309504880")]
    public void Precedence_AndPower(string expression, string expected)
    {
        // Rounded to 20 places so that 2`0.5 can be compared. 1|2^3 is (1|2)^3 = 0; 1<<2+1 is 1<<3
        // = 8; -2`2 is -(2`2) = -4; 2`3`2 is (2`3)`2 = 64, not 2`9; 2`3! is 2`6 = 64.
        Assert.Equal(decimal.Parse(expected), Math.Round(Calc(expression)!.Value, 20));
    }

    // % is modulo when an operand follows, otherwise percent (also before '-').
    [Theory]
    [InlineData("10%-3", "-2.9")]
    [InlineData("50%*2", "1")]
    [InlineData("10%(4)", "2")]
    [InlineData("-7%3", "-1")]
    public void PercentAgainstModulo(string expression, string expected)
    {
        // 10%-3 is 0.1-3 = -2.9, but 10%(4) is 10 mod 4 = 2; -7%3 gives -1, taking the sign of the
        // left operand.
        Assert.Equal(decimal.Parse(expected), Calc(expression));
    }

    [Theory]
    [InlineData("fact(5)", 120)]
    [InlineData("twice(4)", 8)]
    [InlineData("sum(1,2,3)", 6)]
    [InlineData("3 km", 3000)]
    [InlineData("3 _km", 3000)]
    [InlineData("answer", 42)]
    [InlineData("Half(8)", 4)]
    [InlineData("ticks(5)", 5)]
    public void Functions(string expression, int expected)
    {
        Assert.Equal(expected, Calc(expression));
    }

    [Fact]
    public void Variables_AddedByProgram()
    {
        var reads = 0;
        _calc.AddVariable("rate", 2.5);
        // The callback runs on every read, so next+next is 1+2 = 3.
        _calc.AddVariable("next", id => (decimal)++reads);
        Assert.Equal(5m, Calc("rate*2"));
        Assert.Equal(3m, Calc("next+next"));
        Assert.True(_calc.RemoveVariable("rate"));
        Assert.Null(Calc("rate"));
    }

    [Fact]
    public void Variables_Assignment()
    {
        // Assignment is off by default.
        Assert.Null(Calc("x = 5"));
        Assert.Equal("Unsupported syntax error.", _calc.Error);

        _calc.EnableAssignVariables = true;
        // The hook vetoes y, which then fails with the error below.
        _calc.OnAssigningVariables = (id, value) => id != "y";
        Assert.Equal(5m, Calc("x = 5"));
        Assert.Equal(10m, Calc("x*2"));
        Assert.Null(Calc("y = 1"));
        Assert.Equal("Failure to set the variable named 'y'.", _calc.Error);
        Assert.Null(Calc("PI = 3"));
        Assert.Equal(5m, _calc.AssignedVariables.Single(v => v.Key == "x").Value.Decimal);

        // Clears only the assigned variables; the constant PI still evaluates.
        _calc.RemoveAllVariablesByAssigned();
        Assert.Equal(0, _calc.AssignedVariableCount);
        Assert.NotNull(Calc("PI"));
    }

    [Fact]
    public void SeparateToken_AndSerialForm()
    {
        var tokens = _calc.SeparateToken("1+foo(2)");
        Assert.Equal("Value:1 Operation:+ Id:foo Other:( Value:2 Other:)", string.Join(" ", tokens));
        // The serial form is the numeric TokenType, a colon and then the text, and it parses back
        // to an equal Token, even when the text itself holds ':'.
        Assert.Equal((int)CalcMain.TokenType.Operation + ":+", tokens[1].ToSerialString());
        Assert.Equal(tokens[1], new CalcMain.Token(tokens[1].ToSerialString()));
        foreach (var token in _calc.SeparateToken("10:30"))
            Assert.Equal(token, new CalcMain.Token(token.ToSerialString()));
    }

    [Theory]
    [InlineData("1.5 _ _km x1", "Value:1.5 Other:_ Id:_km Id:x1")]
    [InlineData("a<<2>>b", "Id:a Operation:<< Value:2 Operation:>> Id:b")]
    [InlineData("@x=~1`2!,", "Other:@ Id:x Other:= Operation:~ Value:1 Operation:` Value:2 Operation:! Other:,")]
    [InlineData("1 $ < 1.", "Value:1 Unknown:$ Unknown:< Value:1 Unknown:.")]
    [InlineData("1;2", "Value:1")]
    public void Scanner_Tokens(string expression, string expected)
    {
        // A lone _ is Other; << and >> are each one token; a lone <, $ and a trailing . are
        // Unknown; scanning stops at ';'.
        Assert.Equal(expected, string.Join(" ", _calc.SeparateToken(expression)));
    }

    [Theory]
    [InlineData("1/0", "Devid by zero.")]
    [InlineData("1%0", "Devid by zero.")]
    [InlineData("1+", "A syntax error has been occurred.")]
    [InlineData("+5", "A syntax error has been occurred.")]
    [InlineData("1 $ 2", "A syntax error has been occurred.")]
    [InlineData("foo", "No variable named 'foo' is found.")]
    [InlineData("foo(1)", "No function named 'foo' is found.")]
    [InlineData("3 miles", "No function named '_miles' is found.")]
    public void Errors(string expression, string error)
    {
        // A unit name is looked up with an underscore added, hence '_miles'; on failure
        // ResultString is null too.
        Assert.Null(_calc.Calculate(expression));
        Assert.Equal(error, _calc.Error);
        Assert.Null(_calc.ResultString);
    }
}
