using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUT.Gppg;

namespace CsCalcLib
{
  [System.CodeDom.Compiler.GeneratedCodeAttribute("Gardens Point Parser Generator", "1.5.2")]
  public class Parser: ShiftReduceParser<ValueType, LexLocation>
  {
    private static Dictionary<int, string> aliases;
    private static Rule[] rules = new Rule[34];
    private static State[] states = new State[56];
    private static string[] nonTerms = new string[] {"root", "val", "expr", "assign", "postid", 
      "args", "$accept", };

    static Parser()
    {
      states[0] = new State(new int[]{9,3,2,54},new int[]{-1,1});
      states[1] = new State(new int[]{3,2});
      states[2] = new State(-1);
      states[3] = new State(new int[]{4,33,5,34,6,51,15,41,19,43,25,45},new int[]{-3,4,-4,49,-2,32});
      states[4] = new State(new int[]{12,5,16,7,17,9,18,11,14,13,15,15,20,17,21,19,22,21,23,23,24,25,30,27,31,29,6,30,7,31},new int[]{-5,6});
      states[5] = new State(-2);
      states[6] = new State(-11);
      states[7] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,8,-2,32});
      states[8] = new State(new int[]{16,-21,17,-21,18,-21,14,-21,15,-21,20,-21,21,-21,22,-21,23,-21,24,-21,30,27,31,29,6,30,7,31,12,-21,26,-21,32,-21},new int[]{-5,6});
      states[9] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,10,-2,32});
      states[10] = new State(new int[]{16,-22,17,-22,18,-22,14,-22,15,-22,20,-22,21,-22,22,-22,23,-22,24,-22,30,27,31,29,6,30,7,31,12,-22,26,-22,32,-22},new int[]{-5,6});
      states[11] = new State(new int[]{4,33,5,34,6,35,15,-13,19,43,25,45,12,-13,16,-13,17,-13,18,-13,14,-13,20,-13,21,-13,22,-13,23,-13,24,-13,30,-13,31,-13,7,-13,26,-13,32,-13},new int[]{-3,12,-2,32});
      states[12] = new State(new int[]{16,-23,17,-23,18,-23,14,-23,15,-23,20,-23,21,-23,22,-23,23,-23,24,-23,30,27,31,29,6,30,7,31,12,-23,26,-23,32,-23},new int[]{-5,6});
      states[13] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,14,-2,32});
      states[14] = new State(new int[]{16,7,17,9,18,11,14,-24,15,-24,20,-24,21,-24,22,-24,23,-24,24,-24,30,27,31,29,6,30,7,31,12,-24,26,-24,32,-24},new int[]{-5,6});
      states[15] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,16,-2,32});
      states[16] = new State(new int[]{16,7,17,9,18,11,14,-25,15,-25,20,-25,21,-25,22,-25,23,-25,24,-25,30,27,31,29,6,30,7,31,12,-25,26,-25,32,-25},new int[]{-5,6});
      states[17] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,18,-2,32});
      states[18] = new State(new int[]{16,7,17,9,18,11,14,13,15,15,20,-26,21,19,22,21,23,-26,24,-26,30,27,31,29,6,30,7,31,12,-26,26,-26,32,-26},new int[]{-5,6});
      states[19] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,20,-2,32});
      states[20] = new State(new int[]{16,7,17,9,18,11,14,13,15,15,20,-27,21,-27,22,-27,23,-27,24,-27,30,27,31,29,6,30,7,31,12,-27,26,-27,32,-27},new int[]{-5,6});
      states[21] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,22,-2,32});
      states[22] = new State(new int[]{16,7,17,9,18,11,14,13,15,15,20,-28,21,-28,22,-28,23,-28,24,-28,30,27,31,29,6,30,7,31,12,-28,26,-28,32,-28},new int[]{-5,6});
      states[23] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,24,-2,32});
      states[24] = new State(new int[]{16,7,17,9,18,11,14,13,15,15,20,-29,21,19,22,21,23,-29,24,-29,30,27,31,29,6,30,7,31,12,-29,26,-29,32,-29},new int[]{-5,6});
      states[25] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,26,-2,32});
      states[26] = new State(new int[]{16,7,17,9,18,11,14,13,15,15,20,-30,21,19,22,21,23,-30,24,-30,30,27,31,29,6,30,7,31,12,-30,26,-30,32,-30},new int[]{-5,6});
      states[27] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,28,-2,32});
      states[28] = new State(new int[]{16,-31,17,-31,18,-31,14,-31,15,-31,20,-31,21,-31,22,-31,23,-31,24,-31,30,-31,31,29,6,30,7,31,12,-31,26,-31,32,-31},new int[]{-5,6});
      states[29] = new State(-32);
      states[30] = new State(-14);
      states[31] = new State(-15);
      states[32] = new State(-18);
      states[33] = new State(-8);
      states[34] = new State(-9);
      states[35] = new State(new int[]{25,36,16,-10,17,-10,18,-10,14,-10,15,-10,20,-10,21,-10,22,-10,23,-10,24,-10,30,-10,31,-10,6,-10,7,-10,12,-10,26,-10,32,-10});
      states[36] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45,26,-5,32,-5},new int[]{-6,37,-3,48,-2,32});
      states[37] = new State(new int[]{26,38,32,39});
      states[38] = new State(-12);
      states[39] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,40,-2,32});
      states[40] = new State(new int[]{16,7,17,9,18,11,14,13,15,15,20,17,21,19,22,21,23,23,24,25,30,27,31,29,6,30,7,31,26,-7,32,-7},new int[]{-5,6});
      states[41] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,42,-2,32});
      states[42] = new State(new int[]{16,-19,17,-19,18,-19,14,-19,15,-19,20,-19,21,-19,22,-19,23,-19,24,-19,30,27,31,29,6,30,7,31,12,-19,26,-19,32,-19},new int[]{-5,6});
      states[43] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,44,-2,32});
      states[44] = new State(new int[]{16,-20,17,-20,18,-20,14,-20,15,-20,20,-20,21,-20,22,-20,23,-20,24,-20,30,27,31,29,6,30,7,31,12,-20,26,-20,32,-20},new int[]{-5,6});
      states[45] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45},new int[]{-3,46,-2,32});
      states[46] = new State(new int[]{26,47,16,7,17,9,18,11,14,13,15,15,20,17,21,19,22,21,23,23,24,25,30,27,31,29,6,30,7,31},new int[]{-5,6});
      states[47] = new State(-33);
      states[48] = new State(new int[]{16,7,17,9,18,11,14,13,15,15,20,17,21,19,22,21,23,23,24,25,30,27,31,29,6,30,7,31,26,-6,32,-6},new int[]{-5,6});
      states[49] = new State(new int[]{12,50});
      states[50] = new State(-3);
      states[51] = new State(new int[]{25,36,11,52,12,-10,16,-10,17,-10,18,-10,14,-10,15,-10,20,-10,21,-10,22,-10,23,-10,24,-10,30,-10,31,-10,6,-10,7,-10});
      states[52] = new State(new int[]{4,33,5,34,6,35,15,41,19,43,25,45,12,-16},new int[]{-3,53,-2,32});
      states[53] = new State(new int[]{16,7,17,9,18,11,14,13,15,15,20,17,21,19,22,21,23,23,24,25,30,27,31,29,6,30,7,31,12,-17},new int[]{-5,6});
      states[54] = new State(new int[]{12,55});
      states[55] = new State(-4);

      for (int sNo = 0; sNo < states.Length; sNo++) states[sNo].number = sNo;
      
      rules[1] = new Rule(-7, new int[]{-1,3});
      rules[2] = new Rule(-1, new int[]{9,-3,12});
      rules[3] = new Rule(-1, new int[]{9,-4,12});
      rules[4] = new Rule(-1, new int[]{2,12});
      rules[5] = new Rule(-6, new int[]{});
      rules[6] = new Rule(-6, new int[]{-3});
      rules[7] = new Rule(-6, new int[]{-6,32,-3});
      rules[8] = new Rule(-2, new int[]{4});
      rules[9] = new Rule(-2, new int[]{5});
      rules[10] = new Rule(-2, new int[]{6});
      rules[11] = new Rule(-2, new int[]{-3,-5});
      rules[12] = new Rule(-2, new int[]{6,25,-6,26});
      rules[13] = new Rule(-2, new int[]{-3,18});
      rules[14] = new Rule(-5, new int[]{6});
      rules[15] = new Rule(-5, new int[]{7});
      rules[16] = new Rule(-4, new int[]{6,11});
      rules[17] = new Rule(-4, new int[]{6,11,-3});
      rules[18] = new Rule(-3, new int[]{-2});
      rules[19] = new Rule(-3, new int[]{15,-3});
      rules[20] = new Rule(-3, new int[]{19,-3});
      rules[21] = new Rule(-3, new int[]{-3,16,-3});
      rules[22] = new Rule(-3, new int[]{-3,17,-3});
      rules[23] = new Rule(-3, new int[]{-3,18,-3});
      rules[24] = new Rule(-3, new int[]{-3,14,-3});
      rules[25] = new Rule(-3, new int[]{-3,15,-3});
      rules[26] = new Rule(-3, new int[]{-3,20,-3});
      rules[27] = new Rule(-3, new int[]{-3,21,-3});
      rules[28] = new Rule(-3, new int[]{-3,22,-3});
      rules[29] = new Rule(-3, new int[]{-3,23,-3});
      rules[30] = new Rule(-3, new int[]{-3,24,-3});
      rules[31] = new Rule(-3, new int[]{-3,30,-3});
      rules[32] = new Rule(-3, new int[]{-3,31});
      rules[33] = new Rule(-3, new int[]{25,-3,26});
    }

    protected override void Initialize()
    {
      this.InitSpecialTokens((int)Tokens.error, (int)Tokens.EOF);
      this.InitStates(states);
      this.InitRules(rules);
      this.InitNonTerminals(nonTerms);
    }

    protected override void DoAction(int action)
    {
      switch (action)
      {
        case 2: // root -> '@', expr, ';'
{ main.Result = ValueStack[ValueStack.Depth-2].v; }
          break;
        case 3: // root -> '@', assign, ';'
{ main.Result = ValueStack[ValueStack.Depth-2].v; }
          break;
        case 4: // root -> error, ';'
{ 
          main.OutError("A syntax error has been occurred.");
		  YYAbort();
  }
          break;
        case 5: // args -> /* empty */
{ CurrentSemanticValue.args = new List<SCValue>(); }
          break;
        case 6: // args -> expr
{ CurrentSemanticValue.args = new List<SCValue>(); CurrentSemanticValue.args.Add(ValueStack[ValueStack.Depth-1].v); }
          break;
        case 7: // args -> args, ',', expr
{
	ValueStack[ValueStack.Depth-3].args.Add(ValueStack[ValueStack.Depth-1].v);
	CurrentSemanticValue.args = ValueStack[ValueStack.Depth-3].args;
}
          break;
        case 8: // val -> number
{ CurrentSemanticValue.v = ValueStack[ValueStack.Depth-1].v; }
          break;
        case 9: // val -> date
{ CurrentSemanticValue.v = ValueStack[ValueStack.Depth-1].v; }
          break;
        case 10: // val -> id
{
		try
		{
			CurrentSemanticValue.v = main.GetVariable(ValueStack[ValueStack.Depth-1].str);
		}
		catch (InvalidOperationException ex)
		{
			main.OutError(ex.Message);
			YYAbort();
		}

		if (CurrentSemanticValue.v == null)
		{
            SystemFunctions.Function func = SystemFunctions.GetFunction("__" + ValueStack[ValueStack.Depth-1].str, 0);
			if (func != null)
			{
				CurrentSemanticValue.v = func.Call(main, new SCValue[]{});
				if (CurrentSemanticValue.v == null)
				{
					YYAbort();
				}
			}
			else
			{
				main.OutError("No variable named '" + ValueStack[ValueStack.Depth-1].str + "' is found.");
	            YYAbort();
			}
		}
}
          break;
        case 11: // val -> expr, postid
{
	string name = ValueStack[ValueStack.Depth-1].str.ToLower();
	SystemFunctions.Function func = SystemFunctions.GetFunction(name, 1);
	if (func != null)
	{
		CurrentSemanticValue.v = func.Call(main, new SCValue[]{ValueStack[ValueStack.Depth-2].v});
		if (CurrentSemanticValue.v == null)
		{
			YYAbort();
		}
	}
	else
	{
		main.OutError("No function named '" + name + "' is found.");
	    YYAbort();
	}
}
          break;
        case 12: // val -> id, '(', args, ')'
{
	SystemFunctions.Function func = SystemFunctions.GetFunction(ValueStack[ValueStack.Depth-4].str, ValueStack[ValueStack.Depth-2].args.Count);
	if (func == null)
	{
		CurrentSemanticValue.v = null;
		main.OutError("No function named '" + ValueStack[ValueStack.Depth-4].str + "' is found.");
		YYAbort();
	}
	else
	{
		CurrentSemanticValue.v = func.Call(main, ValueStack[ValueStack.Depth-2].args.ToArray());
		if (CurrentSemanticValue.v == null)
		{
			YYAbort();
		}
	}
}
          break;
        case 13: // val -> expr, '%'
{
	CurrentSemanticValue.v = ValueStack[ValueStack.Depth-2].v * new SCValue(0.01);
}
          break;
        case 14: // postid -> id
{
	CurrentSemanticValue.str = "_" + ValueStack[ValueStack.Depth-1].str;
}
          break;
        case 15: // postid -> uid
{
	CurrentSemanticValue.str = ValueStack[ValueStack.Depth-1].str;
}
          break;
        case 16: // assign -> id, '='
{
	if (!main.EnableAssignVariables)
	{
		CurrentSemanticValue.v = null;
		main.OutError("Unsupported syntax error.");
        YYAbort();
	}
	else
	{
		CurrentSemanticValue.v = new SCValue(0.0);

		if (!main.RemoveVariableByAssigning(ValueStack[ValueStack.Depth-2].str))
		{
			CurrentSemanticValue.v = null;
			main.OutError("Failure to set the variable named '" + ValueStack[ValueStack.Depth-2].str + "'.");
			YYAbort();
		}
	}
}
          break;
        case 17: // assign -> id, '=', expr
{
	if (!main.EnableAssignVariables)
	{
		CurrentSemanticValue.v = null;
		main.OutError("Unsupported syntax error.");
        YYAbort();
	}
	else
	{
		CurrentSemanticValue.v = ValueStack[ValueStack.Depth-1].v;

		if (!main.AddVariableByAssigning(ValueStack[ValueStack.Depth-3].str, ValueStack[ValueStack.Depth-1].v))
		{
			CurrentSemanticValue.v = null;
			main.OutError("Failure to set the variable named '" + ValueStack[ValueStack.Depth-3].str + "'.");
			YYAbort();
		}
	}
}
          break;
        case 18: // expr -> val
{ CurrentSemanticValue.v = ValueStack[ValueStack.Depth-1].v; }
          break;
        case 19: // expr -> '-', expr
{
	if (ValueStack[ValueStack.Depth-1].v.Type == CalcMain.Types.Date)
	{
		CurrentSemanticValue.v = new SCValue(-ValueStack[ValueStack.Depth-1].v.Date);
	}
	else
	{
		CurrentSemanticValue.v = new SCValue(-ValueStack[ValueStack.Depth-1].v.Decimal);
	}
}
          break;
        case 20: // expr -> '~', expr
{
	if (ValueStack[ValueStack.Depth-1].v.Type == CalcMain.Types.Date)
	{
		main.OutError("The date type can not be operated with '~'.");
		YYAbort();
	}
	CurrentSemanticValue.v = new SCValue(~ValueStack[ValueStack.Depth-1].v.Long);
}
          break;
        case 21: // expr -> expr, '*', expr
{
	CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v * ValueStack[ValueStack.Depth-1].v;
	
	if (CurrentSemanticValue.v == null)
	{
		main.OutError("The date type can not be multiplied.");
		YYAbort();
	}
}
          break;
        case 22: // expr -> expr, '/', expr
{
	if (ValueStack[ValueStack.Depth-1].v.Decimal == 0)
	{
		CurrentSemanticValue.v = null;
		main.OutError("Devid by zero.");
		YYAbort();
	}
	else
	{
		CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v / ValueStack[ValueStack.Depth-1].v;
		
		if (CurrentSemanticValue.v == null)
		{
			main.OutError("The date type can not be divided.");
			YYAbort();
		}
	}
}
          break;
        case 23: // expr -> expr, '%', expr
{
	if (ValueStack[ValueStack.Depth-1].v.Decimal == 0)
	{
		CurrentSemanticValue.v = null;
		main.OutError("Devid by zero.");
		YYAbort();
	}
	else
	{
		CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v % ValueStack[ValueStack.Depth-1].v;
		
		if (CurrentSemanticValue.v == null)
		{
			main.OutError("The date type can not be divided.");
			YYAbort();
		}
	}
}
          break;
        case 24: // expr -> expr, '+', expr
{
	CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v + ValueStack[ValueStack.Depth-1].v;
}
          break;
        case 25: // expr -> expr, '-', expr
{
	CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v - ValueStack[ValueStack.Depth-1].v;
}
          break;
        case 26: // expr -> expr, '^', expr
{
	if (ValueStack[ValueStack.Depth-3].v.Type == CalcMain.Types.Date)
	{
		main.OutError("The date type can not be operated with '^'.");
		YYAbort();
	}

	long leftValue = ValueStack[ValueStack.Depth-3].v.Long;
	long rightValue = ValueStack[ValueStack.Depth-1].v.Long;
	CurrentSemanticValue.v = new SCValue(leftValue ^ rightValue);
}
          break;
        case 27: // expr -> expr, '<<', expr
{
	if (ValueStack[ValueStack.Depth-3].v.Type == CalcMain.Types.Date)
	{
		main.OutError("The date type can not be operated with '<<'.");
		YYAbort();
	}

	long leftValue = ValueStack[ValueStack.Depth-3].v.Long;
	int shift = (int)ValueStack[ValueStack.Depth-1].v.Long;
	CurrentSemanticValue.v = new SCValue(leftValue << shift);
}
          break;
        case 28: // expr -> expr, '>>', expr
{
	if (ValueStack[ValueStack.Depth-3].v.Type == CalcMain.Types.Date)
	{
		main.OutError("The date type can not be operated with '>>'.");
		YYAbort();
	}

	long leftValue = ValueStack[ValueStack.Depth-3].v.Long;
	int shift = (int)ValueStack[ValueStack.Depth-1].v.Long;
	CurrentSemanticValue.v = new SCValue(leftValue >> shift);
}
          break;
        case 29: // expr -> expr, '&', expr
{
	if (ValueStack[ValueStack.Depth-3].v.Type == CalcMain.Types.Date)
	{
		main.OutError("The date type can not be operated with '&'.");
		YYAbort();
	}

	long leftValue = ValueStack[ValueStack.Depth-3].v.Long;
	long rightValue = ValueStack[ValueStack.Depth-1].v.Long;
	CurrentSemanticValue.v = new SCValue(leftValue & rightValue);
}
          break;
        case 30: // expr -> expr, '|', expr
{
	if (ValueStack[ValueStack.Depth-3].v.Type == CalcMain.Types.Date)
	{
		main.OutError("The date type can not be operated with '|'.");
		YYAbort();
	}

	long leftValue = ValueStack[ValueStack.Depth-3].v.Long;
	long rightValue = ValueStack[ValueStack.Depth-1].v.Long;
	CurrentSemanticValue.v = new SCValue(leftValue | rightValue);
}
          break;
        case 31: // expr -> expr, '`', expr
{
	if (ValueStack[ValueStack.Depth-3].v.Type == CalcMain.Types.Date)
	{
		main.OutError("The date type can not be operated with '`'.");
		YYAbort();
	}

	decimal leftValue = ValueStack[ValueStack.Depth-3].v.Decimal;
	decimal rightValue = ValueStack[ValueStack.Depth-1].v.Decimal;
	CurrentSemanticValue.v = new SCValue(DecimalMath.DecimalEx.Pow(leftValue, rightValue));
}
          break;
        case 32: // expr -> expr, '!'
{
	if (ValueStack[ValueStack.Depth-2].v.Type == CalcMain.Types.Date)
	{
		main.OutError("The date type can not be operated with '''.");
		YYAbort();
	}

	int n = (int)ValueStack[ValueStack.Depth-2].v.Long;
	CurrentSemanticValue.v = new SCValue(CsCalcLibTest.DefaultGlobalFunctions.fact(n));
}
          break;
        case 33: // expr -> '(', expr, ')'
{ CurrentSemanticValue.v = ValueStack[ValueStack.Depth-2].v; }
          break;
      }
    }

    protected override string TerminalToString(int terminal)
    {
      if (aliases != null && aliases.ContainsKey(terminal))
        return aliases[terminal];
      else if (((Tokens)terminal).ToString() != terminal.ToString(CultureInfo.InvariantCulture))
        return ((Tokens)terminal).ToString();
      else
        return CharToString((char)terminal);
    }

    #line 1 "calc.y"
    internal Parser(CalcMain main):base(null)
    {
        this.main = main;
    }

    CalcMain main;
    internal Scanner scanner;

    internal bool Run(List<string> lines)
    {
        scanner = new Scanner();
        scanner.Main = main;
        scanner.Parser = this;
        scanner.SetSource(lines);
        this.Scanner = scanner;
        return (this.Parse());
    }
    #line default
  }
}
