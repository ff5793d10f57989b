/*
 * Public face of the calculator: options, callbacks, variable management, evaluation and
 * tokenizing. The constructor registers the default global functions once, then seeds PI and e as
 * program-set variables. Calculate stores the span option, runs Parse, and turns the stored Result
 * into a plain object, converting date spans into full dates only when asked; failures give null
 * with the message in Error. SeparateToken only scans, mapping the scanner's token codes to Token
 * values without evaluating anything. Function registration and location settings are static and
 * forward to shared state, so they affect every instance.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using System.Linq;

namespace CsCalcLib
{
  public partial class CalcMain
  {
    // about UserObject
    public object UserObject { get; set; } = null;

    // about options
    public bool SpecialMulDivChar { get; set; } = false;
    public bool EnableAssignVariables { get; set; } = false;
    /// <summary>
    /// Called before a user variable is added, replaced or removed, with null as the value for a
    /// removal; returning false cancels the change.
    /// </summary>
    public System.Func<string, object, bool> OnAssigningVariables { get; set; } = null;
    /// <summary>
    /// Called after the change has been made, with the same arguments the veto callback received.
    /// </summary>
    public System.Action<string, object> OnAssignedVariables { get; set; } = null;

    // about next result value for the calculate function
    public SCValue Result { get; set; } = null;

    public CalcMain()
    {
      Initialize();

      // Both are program-set, so assignments cannot replace or remove them; adding either id again
      // through AddVariable throws, because Dictionary.Add rejects duplicate keys.
      AddVariable("PI", 3.1415926535897932384626433832795029M);
      AddVariable("e", 2.7182818284590452353602874713526625M);
    }

    public Dictionary<string, IValue> Variables
    {
      get { return _variables; }
      // The setter replaces the whole dictionary, including PI, e and any callback variables, and
      // this object then reads and modifies the caller's dictionary directly.
      set { _variables = value; }
    }

    // about assiged variables
    public int AssignedVariableCount
    {
      // Counts only entries not set by the program: those added by assignment or with
      // isSetByProgram false.
      get { return _variables.Where(v => v.Value.IsSetByProgram == false).Count(); }
    }
    /// <summary>
    /// Each read builds a new enumerator over a snapshot of the assigned variables taken at that
    /// moment.
    /// </summary>
    public IEnumerable<KeyValuePair<string, SCValue>> AssignedVariables => new IVariablesEnumerator(_variables, true);

    // about functions
    public static void AddCallbackFunction(string name, System.Func<string, SCValue[], SCValue> function)
    {
      SystemFunctions.AddCallbackFunction(name, function);
    }
    public static void RemoveallCallbackFunctions()
    {
      SystemFunctions.RemoveallCallbackFunctions();
    }

    /// <summary>
    /// Reads a static member of SystemFunctions, so the result does not depend on this instance.
    /// </summary>
    public List<SystemFunctions.Function> Functions => SystemFunctions.Functions;

    // about location info
    public static cssys.SDate.LocationType Location { get => cssys.SDate.Location; set => cssys.SDate.Location = value; }
    /// <summary>
    /// Like Location, this forwards to static state in cssys.SDate, so setting it affects every
    /// calculator instance.
    /// </summary>
    public static string LocationString { get => cssys.SDate.LocationString; set => cssys.SDate.LocationString = value; }

    // error string
    public string Error => _error;

    // add function add variables
    public static void AddFunctions(System.Type type)
    {
      SystemFunctions.AddFunctions(type);
    }
    public void AddVariable(string id, int v)
    {
      // Each typed overload uses Dictionary.Add, so an id that already exists throws
      // ArgumentException; int values are widened to long first.
      _variables.Add(id, new IValue(id, (long)v, true));
    }
    public void AddVariable(string id, long v)
    {
      _variables.Add(id, new IValue(id, v, true));
    }
    public void AddVariable(string id, double v)
    {
      _variables.Add(id, new IValue(id, v, true));
    }
    public void AddVariable(string id, cssys.SDate v)
    {
      _variables.Add(id, new IValue(id, v, true));
    }
    public void AddVariable(string id, System.DateTime v)
    {
      // A DateTime is wrapped in an SDate before it is stored.
      _variables.Add(id, new IValue(id, new cssys.SDate(v), true));
    }
    public void AddVariable(string id, SCValue v, bool isSetByProgram = true)
    {
      _variables.Add(id, new IValue(id, v, isSetByProgram));
    }
    public void AddVariable(string id, object v)
    {
      _variables.Add(id, new IValue(id, v, true));
    }
    /// <summary>
    /// Unlike the other overloads, isSetByProgram false overwrites any existing entry, including a
    /// program-set one, instead of throwing.
    /// </summary>
    public void AddVariable(string id, string v, bool isSetByProgram = true)
    {
      var value = new IValue(id, v, isSetByProgram);
      if (isSetByProgram) _variables.Add(id, value);
      else
      {
        if (_variables.ContainsKey(id)) _variables[id] = value;
        else _variables.Add(id, value);
      }
    }
    public void AddVariable(string id, System.Func<string, object> action)
    {
      // The callback is stored unevaluated and runs on each read of the variable; the entry is
      // always program-set.
      _variables.Add(id, new IValue(id, action));
    }

    /// <summary>
    /// Removes program-set and assigned variables alike; returns false only when the id is absent.
    /// </summary>
    public bool RemoveVariable(string id)
    {
      if (_variables.ContainsKey(id))
      {
        _variables.Remove(id);
        return true;
      }
      else
        return false;
    }
    public void RemoveAllVariablesByAssigned()
    {
      // The ids are collected into a list first, because removing entries from a Dictionary while
      // enumerating it invalidates the enumeration.
      var ids = _variables.Where(v => v.Value.IsSetByProgram == false).Select(v => v.Key).ToList();
      foreach(string id in ids)
        _variables.Remove(id);
    }

    // Calculate
    public object Calculate(string expression, bool fromNowWhenDateIsSpan = false)
    {
      // Stored so that ResultDateTime and ResultString later apply the same span handling as this
      // call.
      _fromNowWhenDateIsSpan = fromNowWhenDateIsSpan;

      if (Parse(expression))
      {
        if (Result.Type == Types.Date)
        {
          // A date that is only a span is added to a new cssys.SDate and returned as its Date when
          // fromNowWhenDateIsSpan is set; otherwise the raw span value is returned.
          if (Result.Date.IsFullDate == false)
          {
            if (fromNowWhenDateIsSpan)
            {
              try
              {
                return (new cssys.SDate() + Result.Date).Date;
              }
              catch (System.Exception)
              {
                OutError("A date value convert error.");
                return null;
              }
            }
            else
            {
              return Result.Value; // same to Result.Date.Span
            }
          }
          else
          {
            try
            {
              // Converting a full date can throw; the failure becomes null plus a message in
              // Error.
              return Result.Date.Date;
            }
            catch (System.Exception)
            {
              OutError("A date value convert error.");
              return null;
            }
          }
        }
        else
          return Result.Value;
      }

      // Parse failed, and Error holds the reason.
      return null;
    }

    /// <summary>
    /// Scans the raw expression without the wrapping that Parse adds, and nothing is evaluated or
    /// assigned.
    /// </summary>
    public Token[] SeparateToken(string expression)
    {
      var scanner = new Scanner();
      scanner.Main = this;
      scanner.Parser = new Parser(this);

      scanner.SetSource(expression, 0);

      var ret = new List<Token>();

      bool isEnd = false;
      // Any scanner code not listed below ends the loop and adds no token.
      while (isEnd == false)
      {
        var yylex = (Tokens)scanner.yylex();
        switch (yylex)
        {
          case Tokens.VALUE:
            ret.Add(new Token(TokenType.Value, scanner.yylval.str));
            break;
          case Tokens.DATE:
            ret.Add(new Token(TokenType.Date, scanner.yylval.str));
            break;
          // Both identifier kinds become TokenType.Id.
          case Tokens.ID:
          case Tokens.UID:
            ret.Add(new Token(TokenType.Id, scanner.yylval.str));
            break;
          case Tokens.PL: // +
            ret.Add(new Token(TokenType.Operation, "+"));
            break;
          case Tokens.MI: // -
            ret.Add(new Token(TokenType.Operation, "-"));
            break;
          case Tokens.MUL: // *
            // With SpecialMulDivChar set, * and / are reported as other single characters instead
            // of the ASCII operators.
            ret.Add(new Token(TokenType.Operation, SpecialMulDivChar ? (char)34 + "" : "*"));
            break;
          case Tokens.DIV: // /
            ret.Add(new Token(TokenType.Operation, SpecialMulDivChar ? (char)39 + "" : "/"));
            break;
          case Tokens.MOD: // %
            ret.Add(new Token(TokenType.Operation, "%"));
            break;
          case Tokens.BNOT: // ~
            ret.Add(new Token(TokenType.Operation, "~"));
            break;
          case Tokens.XOR: // ^
            ret.Add(new Token(TokenType.Operation, "^"));
            break;
          case Tokens.SHL: // <<
            ret.Add(new Token(TokenType.Operation, "<<"));
            break;
          case Tokens.SHR: // >>
            ret.Add(new Token(TokenType.Operation, ">>"));
            break;
          case Tokens.AND: // &
            ret.Add(new Token(TokenType.Operation, "&"));
            break;
          case Tokens.OR: // |
            ret.Add(new Token(TokenType.Operation, "|"));
            break;
          case Tokens.EXP: // `
            ret.Add(new Token(TokenType.Operation, "`"));
            break;
          case Tokens.NOT: // !
            ret.Add(new Token(TokenType.Operation, "!"));
            break;
          case Tokens.AL: // (
            ret.Add(new Token(TokenType.Other, "("));
            break;
          case Tokens.AR: // )
            ret.Add(new Token(TokenType.Other, ")"));
            break;
          case Tokens.COMMA: // ,
            ret.Add(new Token(TokenType.Other, ","));
            break;
          case Tokens.UD: // _
            ret.Add(new Token(TokenType.Other, "_"));
            break;
          case Tokens.AT: // @
            ret.Add(new Token(TokenType.Other, "@"));
            break;
          case Tokens.SHARP: // #
            ret.Add(new Token(TokenType.Other, "#"));
            break;
          case Tokens.ASSIGN: // =
            ret.Add(new Token(TokenType.Other, "="));
            break;
          case Tokens.UNKNOWN:
            // Unrecognized input keeps its scanned text, so callers can still show it.
            ret.Add(new Token(TokenType.Unknown, scanner.yylval.str));
            break;
          default:
            isEnd = true;
            break;
        }
      }

      return ret.ToArray();
    }
  }
}
#pragma warning restore 1591
