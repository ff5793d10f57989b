/*
 * Tests run date expressions through a CalcMain and check three things: how SeparateToken splits
 * date literals into tokens, what Calculate returns, and how ResultString, ResultDateTime and
 * ResultDate show the last result. Calculate returns a DateTime, an SDate span, or null with Error
 * set. Months, days and times are separate fields in a span, so month arithmetic keeps its own
 * field. CalcMain.Location is static, so any test that changes it must put it back.
 */
using cssys;

// The calculator keeps process-wide state (functions, SDate.Location): run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CsCalcLib.Tests;

public class DateTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets a fresh calculator; only
    /// static state such as Location carries over between tests.
    /// </summary>
    private readonly CalcMain _calc = new CalcMain();

    private string Calc(string expression)
    {
        _calc.Calculate(expression);
        // After a failed calculation the result text falls back to Error, so one expected string
        // covers both outcomes; for example, "@1 * 1" yields "The date type can not be
        // multiplied.".
        return _calc.ResultString ?? _calc.Error;
    }

    // Date literals: '@' or '#' directly before digits, h:m[:s], y/m/d[_h:m[:s]]; "1/5" stays a division.
    [Theory]
    [InlineData("2024/1/5_10:30", "Date:2024/1/5_10:30")]
    [InlineData("@5+@1/2-@10:30", "Date:@5 Operation:+ Date:@1/2 Operation:- Date:@10:30")]
    [InlineData("#1/5 @5_10:30 10:30:15", "Date:#1/5 Date:@5_10:30 Date:10:30:15")]
    [InlineData("1/5 @ 5 # 5_x", "Value:1 Operation:/ Value:5 Other:@ Value:5 Other:# Value:5 Id:_x")]
    public void Scanner_DateTokens(string expression, string expected)
    {
        // Each token prints as Kind:text; "@ 5" splits into Other:@ and Value:5 because the prefix
        // must touch the digits.
        Assert.Equal(expected, string.Join(" ", _calc.SeparateToken(expression)));
    }

    [Fact]
    public void Calculate_DateLiteral()
    {
        Assert.Equal(new DateTime(2024, 1, 5, 10, 30, 0), _calc.Calculate("2024/1/5_10:30"));
    }

    [Fact]
    public void NumberStoredOverDate_IsNumber()
    {
        var value = new SCValue(new DateTime(2024, 1, 5));
        // Storing a long over a value that held a date makes it a number again, so Decimal reads
        // 5.
        value.Value = 5L;
        Assert.Equal(5m, value.Decimal);
    }

    [Fact]
    public void ImpossibleDate_IsAnError()
    {
        // Month 13 still scans as a date literal, but it cannot become a DateTime, so Calculate
        // returns null and sets Error.
        Assert.Null(_calc.Calculate("2024/13/40"));
        Assert.Equal("A date value convert error.", _calc.Error);
    }

    [Fact]
    public void DatePlusSpan_Results()
    {
        Assert.Equal(new DateTime(2024, 1, 8), _calc.Calculate("2024/1/5 + @3"));
        Assert.Equal(new DateTime(2024, 1, 8), _calc.ResultDateTime);
        Assert.Equal(new DateTime(2024, 1, 8), _calc.ResultDate.Date);
        // The sum is midnight, so the printed form has no time part.
        Assert.Equal("2024/1/8", _calc.ResultString);
    }

    [Fact]
    public void DateMinusDate_IsSpan()
    {
        // The difference is 3 days and 10.5 hours, printed as the span "@3_10:30"; a span is not a
        // full date, so ResultDateTime stays null.
        Assert.Equal("@3_10:30", Calc("2024/1/8_10:30 - 2024/1/5"));
        Assert.False(_calc.ResultDate.IsFullDate);
        Assert.Null(_calc.ResultDateTime);
    }

    [Fact]
    public void SpanPlusMinusSpan()
    {
        // Months stay their own field: 1 month 2 days plus 3 days is @1/5, and taking away 10:30
        // borrows a day to give @1/4_13:30.
        Assert.Equal("@1/4_13:30", Calc("@1/2 + @3 - @10:30"));
    }

    [Fact]
    public void SpanFromNow()
    {
        var before = DateTime.Now.AddDays(3);
        // With this flag a lone span is added to the current time and a DateTime comes back; the
        // bounds taken before and after the call bracket it.
        var result = (DateTime)_calc.Calculate("@3", fromNowWhenDateIsSpan: true);
        var after = DateTime.Now.AddDays(3);
        Assert.InRange(result, before, after);
        Assert.InRange(_calc.ResultDateTime.Value, before, after.AddSeconds(1));
        // The printed result is parsed back through SDate and allowed one second of slack on
        // either side.
        Assert.InRange(new SDate(_calc.ResultString).Date, before.AddSeconds(-1), after.AddSeconds(1));
    }

    // Each operator: the left operand picks the path; a number beside a date is ticks.
    [Theory]
    [InlineData("2024/1/30 + @1/1", "2024/3/1")]
    [InlineData("@3 + 2024/1/5", "2024/1/8")]
    [InlineData("2024/1/5 - @10:30", "2024/1/4_13:30")]
    [InlineData("2024/1/5 - 2024/1/8", "@-3")]
    [InlineData("-@1_2:00", "@-1_2:00")]
    [InlineData("2024/1/5 + 864000000000", "2024/1/6")]
    [InlineData("@1 * 1", "The date type can not be multiplied.")]
    [InlineData("9999/12/31 + @1", "A date value convert error.")]
    [InlineData("2024/1/5 + 2024/1/5", "A date value convert error.")]
    [InlineData("-2024/1/5", "A date value convert error.")]
    public void Operators(string expression, string expected)
    {
        // 864000000000 ticks is one day (10,000,000 ticks a second times 86,400 seconds).
        // 9999/12/31 plus a day passes DateTime's maximum. Adding two dates or negating a date
        // gives the same convert error.
        Assert.Equal(expected, Calc(expression));
    }

    // Full date against span: '@' leaves absent fields out, '#' and no prefix fill them from today;
    // what ResultString prints reads back the same.
    [Theory]
    [InlineData("@5", "@5")]
    [InlineData("@1/2_3:04:05", "@1/2_3:04:05")]
    [InlineData("@40:00", "@1_16:00")]
    [InlineData("2024/1/5_10:30:15", "2024/1/5_10:30:15")]
    public void PrintedFormReadsBack(string expression, string expected)
    {
        // Each printed form is fed back in and must print unchanged; "@40:00" normalises 40 hours
        // to 1 day 16 hours.
        Assert.Equal(expected, Calc(expression));
        Assert.Equal(expected, Calc(expected));
    }

    [Fact]
    public void PartialDateFilledFromToday()
    {
        var today = DateTime.Today;
        // "#1/5" takes its year from today, a bare "10:30" is today at that time, and "@1/5" stays
        // an SDate span.
        Assert.Equal(new DateTime(today.Year, 1, 5), _calc.Calculate("#1/5"));
        Assert.Equal(today.AddHours(10).AddMinutes(30), _calc.Calculate("10:30"));
        Assert.IsType<SDate>(_calc.Calculate("@1/5"));
    }

    [Theory]
    [InlineData(SDate.LocationType.YMD, "2024/1/2")]
    [InlineData(SDate.LocationType.MDY, "1/2/2024")]
    public void LocationOrder(SDate.LocationType location, string text)
    {
        // Location controls whether two-part and three-part dates read year-first or month-first,
        // both when parsing and when printing.
        CalcMain.Location = location;
        try
        {
            Assert.Equal(new DateTime(2024, 1, 2), _calc.Calculate(text));
            Assert.Equal(text, _calc.ResultString);
        }
        finally
        {
            // This is restored in finally so a failed assert cannot leave MDY order for later
            // tests.
            CalcMain.Location = SDate.LocationType.YMD;
        }
    }
}
