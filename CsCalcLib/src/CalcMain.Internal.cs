/*
 * Holds the calculator's per-instance state and the internal hooks the parser calls back into:
 * variable lookup, error reporting, and adding, replacing or removing user variables. Parse wraps
 * the expression, runs a fresh Parser bound to this instance, and reports success only when the
 * run left a Result and recorded no error. Variables set by the program are protected, so the
 * assignment paths refuse to replace or remove them. Each permitted change is first offered to
 * OnAssigningVariables for veto and then announced through OnAssignedVariables.
 */
using System.Collections.Generic;

#pragma warning disable 1591
namespace CsCalcLib
{
  public partial class CalcMain
  {
    /// <summary>
    /// Static, so the default global functions are registered once per process, on the first
    /// constructor call, and every later instance reuses them.
    /// </summary>
    protected static bool s_isInitialized = false;
    protected Parser _parser;
    protected Dictionary<string, IValue> _variables = new Dictionary<string, IValue>();
    protected string _error = null;
    protected bool _fromNowWhenDateIsSpan = false;

    /// <summary>
    /// Returns null for an unknown id. For a callback variable, reading ActualValue runs the
    /// callback and can throw InvalidOperationException when its return value cannot be converted.
    /// </summary>
    internal SCValue GetVariable(string id)
    {
      if (_variables.ContainsKey(id))
      {
        return _variables[id].ActualValue;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Only the latest message is kept; a second call overwrites the first.
    /// </summary>
    internal void OutError(string error)
    {
      _error = error;
    }
    protected bool Parse(string expression)
    {
      // Both are cleared first so a Result or message left by an earlier expression cannot make
      // this run look successful or failed.
      Result = null;
      _error = null;

      try
      {
        _parser = new Parser(this);
        // The expression is wrapped, so for "1+2" the parser receives "@ 1+2;".
        _parser.Run(new List<string> { "@ " + expression + ";" });
      }
      catch (System.ArgumentOutOfRangeException)
      {
        // This catch must stay ahead of the general one, which would otherwise take
        // ArgumentOutOfRangeException and report it as a parse exception.
        OutError("A date value convert error.");
      }
      catch (System.Exception ex)
      {
        OutError("A parse exception '" + ex.Message + "' is occurred.");
      }
      // A run fails if it throws, reports an error through OutError, or never sets Result.
      if (Result == null || _error != null)
      {
        return false;
      }
      return true;
    }
    protected static void Initialize()
    {
      if (s_isInitialized == false)
      {
        AddFunctions(typeof(CsCalcLibTest.DefaultGlobalFunctions));
        s_isInitialized = true;
      }
    }

    /// <summary>
    /// Example: assigning PI, which the constructor set, returns false and leaves it unchanged.
    /// Assigning x when x is absent or was itself assigned stores the value and notifies, unless
    /// OnAssigningVariables returns false; then the old state stays and OnAssignedVariables is not
    /// called.
    /// </summary>
    internal bool AddVariableByAssigning(string id, SCValue value)
    {
      if (_variables.ContainsKey(id))
      {
        if (_variables[id].IsSetByProgram == false)
        {
          if ((OnAssigningVariables != null) && OnAssigningVariables(id, value.Value) == false)
            return false; // can not replace

          _variables[id] = new IValue(id, value, false);
          OnAssignedVariables?.Invoke(id, value.Value);
          return true;
        }

        return false; // can not replace
      }

      if ((OnAssigningVariables != null) && OnAssigningVariables(id, value.Value) == false)
        return false; // can not add

      _variables.Add(id, new IValue(id, value, false));
      OnAssignedVariables?.Invoke(id, value.Value);
      return true;
    }

    internal bool RemoveVariableByAssigning(string id)
    {
      if (_variables.ContainsKey(id))
      {
        if (_variables[id].IsSetByProgram == false)
        {
          // The veto callback receives null as the value to signal a removal.
          if ((OnAssigningVariables != null) && OnAssigningVariables(id, null) == false)
            return false; // can not remove

          _variables.Remove(id);
          OnAssignedVariables?.Invoke(id, null);
          return true;
        }

        return false; // can not remove
      }
      else
      {
        return false; // can not remove
      }
    }
  }
}
#pragma warning restore 1591
