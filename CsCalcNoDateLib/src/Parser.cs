using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using QUT.Gppg;
using System.Globalization;

namespace CsCalcNoDateLib
{
[GeneratedCode("Gardens Point Parser Generator", "1.5.2")]
public class Parser: ShiftReduceParser<ValueType, LexLocation>
{
  #region User code

private static Dictionary<int, string> aliases;
#pragma warning disable 162
    private static Rule[] rules = new Rule[33];
    private static State[] states = new State[55];
    private static string[] nonTerms = new string[] {
      "root", "val", "expr", "assign", "postid", "args", "$accept"};

    static Parser() {
      states[0] = new State(new int[]{8,3,2,53},new int[]{-1,1});
      states[1] = new State(new int[]{3,2});
      states[2] = new State(-1);
      states[3] = new State(new int[]{4,33,5,50,13,40,17,42,23,44},new int[]{-3,4,-4,48,-2,32});
      states[4] = new State(new int[]{10,5,14,7,15,9,16,11,12,13,13,15,18,17,19,19,20,21,21,23,22,25,28,27,29,29,5,30,6,31},new int[]{-5,6});
      states[5] = new State(-2);
      states[6] = new State(-10);
      states[7] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,8,-2,32});
      states[8] = new State(new int[]{14,-20,15,-20,16,-20,12,-20,13,-20,18,-20,19,-20,20,-20,21,-20,22,-20,28,27,29,29,5,30,6,31,10,-20,24,-20,30,-20},new int[]{-5,6});
      states[9] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,10,-2,32});
      states[10] = new State(new int[]{14,-21,15,-21,16,-21,12,-21,13,-21,18,-21,19,-21,20,-21,21,-21,22,-21,28,27,29,29,5,30,6,31,10,-21,24,-21,30,-21},new int[]{-5,6});
      states[11] = new State(new int[]{4,33,5,34,13,-12,17,42,23,44,10,-12,14,-12,15,-12,16,-12,12,-12,18,-12,19,-12,20,-12,21,-12,22,-12,28,-12,29,-12,6,-12,24,-12,30,-12},new int[]{-3,12,-2,32});
      states[12] = new State(new int[]{14,-22,15,-22,16,-22,12,-22,13,-22,18,-22,19,-22,20,-22,21,-22,22,-22,28,27,29,29,5,30,6,31,10,-22,24,-22,30,-22},new int[]{-5,6});
      states[13] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,14,-2,32});
      states[14] = new State(new int[]{14,7,15,9,16,11,12,-23,13,-23,18,-23,19,-23,20,-23,21,-23,22,-23,28,27,29,29,5,30,6,31,10,-23,24,-23,30,-23},new int[]{-5,6});
      states[15] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,16,-2,32});
      states[16] = new State(new int[]{14,7,15,9,16,11,12,-24,13,-24,18,-24,19,-24,20,-24,21,-24,22,-24,28,27,29,29,5,30,6,31,10,-24,24,-24,30,-24},new int[]{-5,6});
      states[17] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,18,-2,32});
      states[18] = new State(new int[]{14,7,15,9,16,11,12,13,13,15,18,-25,19,19,20,21,21,-25,22,-25,28,27,29,29,5,30,6,31,10,-25,24,-25,30,-25},new int[]{-5,6});
      states[19] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,20,-2,32});
      states[20] = new State(new int[]{14,7,15,9,16,11,12,13,13,15,18,-26,19,-26,20,-26,21,-26,22,-26,28,27,29,29,5,30,6,31,10,-26,24,-26,30,-26},new int[]{-5,6});
      states[21] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,22,-2,32});
      states[22] = new State(new int[]{14,7,15,9,16,11,12,13,13,15,18,-27,19,-27,20,-27,21,-27,22,-27,28,27,29,29,5,30,6,31,10,-27,24,-27,30,-27},new int[]{-5,6});
      states[23] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,24,-2,32});
      states[24] = new State(new int[]{14,7,15,9,16,11,12,13,13,15,18,-28,19,19,20,21,21,-28,22,-28,28,27,29,29,5,30,6,31,10,-28,24,-28,30,-28},new int[]{-5,6});
      states[25] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,26,-2,32});
      states[26] = new State(new int[]{14,7,15,9,16,11,12,13,13,15,18,-29,19,19,20,21,21,-29,22,-29,28,27,29,29,5,30,6,31,10,-29,24,-29,30,-29},new int[]{-5,6});
      states[27] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,28,-2,32});
      states[28] = new State(new int[]{14,-30,15,-30,16,-30,12,-30,13,-30,18,-30,19,-30,20,-30,21,-30,22,-30,28,-30,29,29,5,30,6,31,10,-30,24,-30,30,-30},new int[]{-5,6});
      states[29] = new State(-31);
      states[30] = new State(-13);
      states[31] = new State(-14);
      states[32] = new State(-17);
      states[33] = new State(-8);
      states[34] = new State(new int[]{23,35,14,-9,15,-9,16,-9,12,-9,13,-9,18,-9,19,-9,20,-9,21,-9,22,-9,28,-9,29,-9,5,-9,6,-9,10,-9,24,-9,30,-9});
      states[35] = new State(new int[]{4,33,5,34,13,40,17,42,23,44,24,-5,30,-5},new int[]{-6,36,-3,47,-2,32});
      states[36] = new State(new int[]{24,37,30,38});
      states[37] = new State(-11);
      states[38] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,39,-2,32});
      states[39] = new State(new int[]{14,7,15,9,16,11,12,13,13,15,18,17,19,19,20,21,21,23,22,25,28,27,29,29,5,30,6,31,24,-7,30,-7},new int[]{-5,6});
      states[40] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,41,-2,32});
      states[41] = new State(new int[]{14,-18,15,-18,16,-18,12,-18,13,-18,18,-18,19,-18,20,-18,21,-18,22,-18,28,27,29,29,5,30,6,31,10,-18,24,-18,30,-18},new int[]{-5,6});
      states[42] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,43,-2,32});
      states[43] = new State(new int[]{14,-19,15,-19,16,-19,12,-19,13,-19,18,-19,19,-19,20,-19,21,-19,22,-19,28,27,29,29,5,30,6,31,10,-19,24,-19,30,-19},new int[]{-5,6});
      states[44] = new State(new int[]{4,33,5,34,13,40,17,42,23,44},new int[]{-3,45,-2,32});
      states[45] = new State(new int[]{24,46,14,7,15,9,16,11,12,13,13,15,18,17,19,19,20,21,21,23,22,25,28,27,29,29,5,30,6,31},new int[]{-5,6});
      states[46] = new State(-32);
      states[47] = new State(new int[]{14,7,15,9,16,11,12,13,13,15,18,17,19,19,20,21,21,23,22,25,28,27,29,29,5,30,6,31,24,-6,30,-6},new int[]{-5,6});
      states[48] = new State(new int[]{10,49});
      states[49] = new State(-3);
      states[50] = new State(new int[]{23,35,9,51,10,-9,14,-9,15,-9,16,-9,12,-9,13,-9,18,-9,19,-9,20,-9,21,-9,22,-9,28,-9,29,-9,5,-9,6,-9});
      states[51] = new State(new int[]{4,33,5,34,13,40,17,42,23,44,10,-15},new int[]{-3,52,-2,32});
      states[52] = new State(new int[]{14,7,15,9,16,11,12,13,13,15,18,17,19,19,20,21,21,23,22,25,28,27,29,29,5,30,6,31,10,-16},new int[]{-5,6});
      states[53] = new State(new int[]{10,54});
      states[54] = new State(-4);

      for (int sNo = 0; sNo < states.Length; sNo++) states[sNo].number = sNo;

      rules[1] = new Rule(-7, new int[]{-1,3});
      rules[2] = new Rule(-1, new int[]{8,-3,10});
      rules[3] = new Rule(-1, new int[]{8,-4,10});
      rules[4] = new Rule(-1, new int[]{2,10});
      rules[5] = new Rule(-6, new int[]{});
      rules[6] = new Rule(-6, new int[]{-3});
      rules[7] = new Rule(-6, new int[]{-6,30,-3});
      rules[8] = new Rule(-2, new int[]{4});
      rules[9] = new Rule(-2, new int[]{5});
      rules[10] = new Rule(-2, new int[]{-3,-5});
      rules[11] = new Rule(-2, new int[]{5,23,-6,24});
      rules[12] = new Rule(-2, new int[]{-3,16});
      rules[13] = new Rule(-5, new int[]{5});
      rules[14] = new Rule(-5, new int[]{6});
      rules[15] = new Rule(-4, new int[]{5,9});
      rules[16] = new Rule(-4, new int[]{5,9,-3});
      rules[17] = new Rule(-3, new int[]{-2});
      rules[18] = new Rule(-3, new int[]{13,-3});
      rules[19] = new Rule(-3, new int[]{17,-3});
      rules[20] = new Rule(-3, new int[]{-3,14,-3});
      rules[21] = new Rule(-3, new int[]{-3,15,-3});
      rules[22] = new Rule(-3, new int[]{-3,16,-3});
      rules[23] = new Rule(-3, new int[]{-3,12,-3});
      rules[24] = new Rule(-3, new int[]{-3,13,-3});
      rules[25] = new Rule(-3, new int[]{-3,18,-3});
      rules[26] = new Rule(-3, new int[]{-3,19,-3});
      rules[27] = new Rule(-3, new int[]{-3,20,-3});
      rules[28] = new Rule(-3, new int[]{-3,21,-3});
      rules[29] = new Rule(-3, new int[]{-3,22,-3});
      rules[30] = new Rule(-3, new int[]{-3,28,-3});
      rules[31] = new Rule(-3, new int[]{-3,29});
      rules[32] = new Rule(-3, new int[]{23,-3,24});
    }

    protected override void Initialize() {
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
{
				main.Result = ValueStack[ValueStack.Depth-2].v;
			}
        break;
        case 3: // root -> '@', assign, ';'
{
				main.Result = ValueStack[ValueStack.Depth-2].v;
			}
        break;
        case 4: // root -> error, ';'
{
				main.OutError("A syntax error has been occurred.");
				YYAbort();
			}
        break;
        case 5: // args -> /* empty */
{
				CurrentSemanticValue.args = new List<SCValue>();
			}
        break;
        case 6: // args -> expr
{
				CurrentSemanticValue.args = new List<SCValue>();
				CurrentSemanticValue.args.Add(ValueStack[ValueStack.Depth-1].v);
			}
        break;
        case 7: // args -> args, ',', expr
{
				ValueStack[ValueStack.Depth-3].args.Add(ValueStack[ValueStack.Depth-1].v);
				CurrentSemanticValue.args = ValueStack[ValueStack.Depth-3].args;
			}
        break;
        case 8: // val -> number
{
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-1].v;
			}
        break;
        case 9: // val -> id
{
				try {
					CurrentSemanticValue.v = main.GetVariable(ValueStack[ValueStack.Depth-1].str);
				}
				catch(InvalidOperationException ex) {
					main.OutError(ex.Message);
					YYAbort();
				}
				if (CurrentSemanticValue.v == null) {
					SystemFunctions.Function func = SystemFunctions.GetFunction("__" + ValueStack[ValueStack.Depth-1].str, 0);
					if (func != null) {
						CurrentSemanticValue.v = func.Call(main);
						if (CurrentSemanticValue.v == null) YYAbort();
					}
					else {
						main.OutError("No variable named '" + ValueStack[ValueStack.Depth-1].str + "' is found.");
						YYAbort();
					}
				}
			}
        break;
        case 10: // val -> expr, postid
{
				string name = ValueStack[ValueStack.Depth-1].str.ToLower();
				SystemFunctions.Function func = SystemFunctions.GetFunction(name, 1);
				if (func != null) {
					CurrentSemanticValue.v = func.Call(main, ValueStack[ValueStack.Depth-2].v);
					if (CurrentSemanticValue.v == null) YYAbort();
				}
				else {
					main.OutError("No function named '" + name + "' is found.");
					YYAbort();
				}
			}
        break;
        case 11: // val -> id, '(', args, ')'
{
				SystemFunctions.Function func = SystemFunctions.GetFunction(ValueStack[ValueStack.Depth-4].str, ValueStack[ValueStack.Depth-2].args.Count);
				if (func == null) {
					CurrentSemanticValue.v = null;
					main.OutError("No function named '" + ValueStack[ValueStack.Depth-4].str + "' is found.");
					YYAbort();
				}
				else {
					CurrentSemanticValue.v = func.Call(main, ValueStack[ValueStack.Depth-2].args.ToArray());
					if (CurrentSemanticValue.v == null) YYAbort();
				}
			}
        break;
        case 12: // val -> expr, '%'
{
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-2].v * new SCValue(0.01);
			}
        break;
        case 13: // postid -> id
{
				CurrentSemanticValue.str = "_" + ValueStack[ValueStack.Depth-1].str;
			}
        break;
        case 14: // postid -> uid
{
				CurrentSemanticValue.str = ValueStack[ValueStack.Depth-1].str;
			}
        break;
        case 15: // assign -> id, '='
{
				if (!main.EnableAssignVariables) {
					CurrentSemanticValue.v = null;
					main.OutError("Unsupported syntax error.");
					YYAbort();
				}
				CurrentSemanticValue.v = new SCValue(0.0);
				if (!main.RemoveVariableByAssigning(ValueStack[ValueStack.Depth-2].str)) {
					CurrentSemanticValue.v = null;
					main.OutError("Failure to set the variable named '" + ValueStack[ValueStack.Depth-2].str + "'.");
					YYAbort();
				}
			}
        break;
        case 16: // assign -> id, '=', expr
{
				if (!main.EnableAssignVariables) {
					CurrentSemanticValue.v = null;
					main.OutError("Unsupported syntax error.");
					YYAbort();
				}
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-1].v;
				if (!main.AddVariableByAssigning(ValueStack[ValueStack.Depth-3].str, ValueStack[ValueStack.Depth-1].v)) {
					CurrentSemanticValue.v = null;
					main.OutError("Failure to set the variable named '" + ValueStack[ValueStack.Depth-3].str + "'.");
					YYAbort();
				}
			}
        break;
        case 17: // expr -> val
{
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-1].v;
			}
        break;
        case 18: // expr -> '-', expr
{
				CurrentSemanticValue.v = new SCValue(- ValueStack[ValueStack.Depth-1].v.Decimal);
			}
        break;
        case 19: // expr -> '~', expr
{
				CurrentSemanticValue.v = new SCValue(~ ValueStack[ValueStack.Depth-1].v.Long);
			}
        break;
        case 20: // expr -> expr, '*', expr
{
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v * ValueStack[ValueStack.Depth-1].v;
			}
        break;
        case 21: // expr -> expr, '/', expr
{
				if (ValueStack[ValueStack.Depth-1].v.Decimal == 0) {
					CurrentSemanticValue.v = null;
					main.OutError("Devid by zero.");
					YYAbort();
				}
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v / ValueStack[ValueStack.Depth-1].v;
			}
        break;
        case 22: // expr -> expr, '%', expr
{
				if (ValueStack[ValueStack.Depth-1].v.Decimal == 0) {
					CurrentSemanticValue.v = null;
					main.OutError("Devid by zero.");
					YYAbort();
				}
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v % ValueStack[ValueStack.Depth-1].v;
			}
        break;
        case 23: // expr -> expr, '+', expr
{
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v + ValueStack[ValueStack.Depth-1].v;
			}
        break;
        case 24: // expr -> expr, '-', expr
{
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-3].v - ValueStack[ValueStack.Depth-1].v;
			}
        break;
        case 25: // expr -> expr, '^', expr
{
                long leftValue = ValueStack[ValueStack.Depth - 3].v.Long;
                long rightValue = ValueStack[ValueStack.Depth - 1].v.Long;
                CurrentSemanticValue.v = new SCValue(leftValue ^ rightValue);
            }
        break;
        case 26: // expr -> expr, '<<', expr
{
                long leftValue = ValueStack[ValueStack.Depth - 3].v.Long;
                int shift = (int)ValueStack[ValueStack.Depth - 1].v.Long;
                CurrentSemanticValue.v = new SCValue(leftValue << shift);
            }
        break;
        case 27: // expr -> expr, '>>', expr
{
                long leftValue = ValueStack[ValueStack.Depth - 3].v.Long;
                int shift = (int)ValueStack[ValueStack.Depth - 1].v.Long;
                CurrentSemanticValue.v = new SCValue(leftValue >> shift);
            }
        break;
        case 28: // expr -> expr, '&', expr
{
                long leftValue = ValueStack[ValueStack.Depth - 3].v.Long;
                long rightValue = ValueStack[ValueStack.Depth - 1].v.Long;
                CurrentSemanticValue.v = new SCValue(leftValue & rightValue);
            }
        break;
        case 29: // expr -> expr, '|', expr
{
                long leftValue = ValueStack[ValueStack.Depth - 3].v.Long;
                long rightValue = ValueStack[ValueStack.Depth - 1].v.Long;
                CurrentSemanticValue.v = new SCValue(leftValue | rightValue);
            }
        break;
        case 30: // expr -> expr, '`', expr
{
				decimal leftValue = ValueStack[ValueStack.Depth-3].v.Decimal;
				decimal rightValue = ValueStack[ValueStack.Depth-1].v.Decimal;

				CurrentSemanticValue.v = new SCValue(DecimalMath.DecimalEx.Pow(leftValue, rightValue));
			}
        break;
        case 31: // expr -> expr, '!'
{
                int n = (int)ValueStack[ValueStack.Depth - 2].v.Long;
                CurrentSemanticValue.v = new SCValue(CsCalcLibTest.DefaultGlobalFunctions.fact(n));
            }
        break;
        case 32: // expr -> '(', expr, ')'
{
				CurrentSemanticValue.v = ValueStack[ValueStack.Depth-2].v;
			}
        break;
      }
    }

    protected override string TerminalToString(int terminal) {
      if (aliases != null && aliases.ContainsKey(terminal))
          return aliases[terminal];
      else if (((Tokens)terminal).ToString() != terminal.ToString(CultureInfo.InvariantCulture))
          return ((Tokens)terminal).ToString();
      else
          return CharToString((char)terminal);
    }

#line default

  #endregion

  /// <summary>
  /// スキャナー
  /// </summary>
  internal Scanner scanner;

  /// <summary>
  /// メインフォーム
  /// </summary>
  CalcMain main;

  /// <summary>
  /// コンストラクタ
  /// </summary>
  /// <param name="main">メインフォーム</param>
  internal Parser(CalcMain main) : base(null)
  {
    this.main = main;
  }

  /// <summary>
  /// 構文解析実行関数
  /// </summary>
  /// <param name="lines">解析行リスト</param>
  /// <returns>構文解析成否を返す</returns>
  internal bool Run(List<string> lines)
  {
    scanner = new Scanner();
    scanner.Main = main;
    scanner.Parser = this;
    scanner.SetSource(lines);
    Scanner = scanner;
    return Parse();
  }
}
}
