// Evaluates each expression given on the command line and prints its result or the calculator's error.
// By default it uses CsCalcNoDateLib; with --dates it uses CsCalcLib, the calculator with dates.
//   dotnet run --project examples/Calc -- "1+2*3" "2`10" "5!"
//   dotnet run --project examples/Calc -- --dates "2024/1/5 + @3"
Func<string, string> evaluate;
if (args.Contains("--dates"))
{
    var calc = new CsCalcLib.CalcMain();
    evaluate = expression => calc.Calculate(expression) != null ? calc.ResultString : "error: " + calc.Error;
}
else
{
    var calc = new CsCalcNoDateLib.CalcMain();
    evaluate = expression => calc.Calculate(expression) != null ? calc.ResultString : "error: " + calc.Error;
}

foreach (var expression in args.Where(a => a != "--dates"))
    Console.WriteLine($"{expression} = {evaluate(expression)}");
