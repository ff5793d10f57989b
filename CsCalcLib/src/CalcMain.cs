/*
 * Defines the value model behind the calculator. IValue stores a variable either as a fixed
 * SCValue or as a callback evaluated on each read, together with whether the program created it
 * rather than an assignment. IVariablesEnumerator copies the dictionary's entries into an array
 * and acts as its own enumerable. Token and TokenType describe the pieces SeparateToken returns,
 * with a compact "type:token" serial form that uses the enum's integer value.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using System.Linq;

namespace CsCalcLib
{
  public partial class CalcMain
  {
    public enum Types
    {
      Decimal,
      Date,
    }

    public class IValue
    {
      internal string Id { get; private set; }
      internal SCValue Value { get; private set; } = null;
      internal System.Func<string, object> Action { get; private set; } = null;
      internal bool IsSetByProgram { get; private set; }

      internal IValue(string id, object value, bool isSetByProgram)
      {
        Id = id;
        // A value that is already an SCValue is stored as is; anything else is wrapped in a new
        // SCValue.
        if (value is SCValue) Value = (SCValue)value;
        else Value = new SCValue(value);
        IsSetByProgram = isSetByProgram;
      }
      internal IValue(string id, System.Func<string, object> action)
      {
        Id = id;
        Action = action;
        // Callback variables are always program-set, so assignment can neither replace nor remove
        // them.
        IsSetByProgram = true;
      }
      internal SCValue ActualValue
      {
        get
        {
          // A callback runs on every read, so two reads can differ. Its return value goes through
          // the same conversion used for function return values, and a result that cannot be
          // converted throws InvalidOperationException naming the variable.
          if (Action != null)
          {
            object value = Action(Id);

            SCValue scValue = SystemFunctions.Function.ConvertReturnValue(value);
            if (scValue == null) throw new System.InvalidOperationException($"The '{Id}' variable's action return value type '{value.GetType().FullName}' is illegal.");

            return scValue;
          }
          else
            return Value;
        }
      }
    }

    internal class IVariablesEnumerator : IEnumerator<KeyValuePair<string, SCValue>>, IEnumerable<KeyValuePair<string, SCValue>>
    {
      private IValue[] _variables;
      private int _index;
      private KeyValuePair<string, SCValue> _current;

      public IVariablesEnumerator(Dictionary<string, IValue> variables,
            bool assignedOnly)
      {
        if (assignedOnly)
        {
          // The array is built once here, so later changes to the dictionary are not seen through
          // this instance.
          _variables = variables.Select(v => v.Value).Where(v => v.IsSetByProgram == false).ToArray();
        }
        else
        {
          _variables = variables.Select(v => v.Value).ToArray();
        }
      }

      public KeyValuePair<string, SCValue> Current => _current;

      object System.Collections.IEnumerator.Current => _current;

      public void Dispose()
      {
      }

      public IEnumerator<KeyValuePair<string, SCValue>> GetEnumerator()
      {
        return this;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return this;
      }

      public bool MoveNext()
      {
        if (_index < _variables.Length)
        {
          IValue variable = _variables[_index++];
          // Yields the stored Value, not ActualValue, so no callback runs during enumeration.
          _current = new KeyValuePair<string, SCValue>(variable.Id, variable.Value);
          return true;
        }
        else
        {
          return false;
        }
      }

      public void Reset()
      {
        // Rewinds to the first element of the snapshot.
        _index = 0;
      }
    }

    public enum TokenType
    {
      Value,
      Date,
      Id,
      Operation,
      Other,
      Unknown
    }

    public struct Token
    {
      public TokenType type;
      public string token;

      public Token(TokenType type, string token)
      {
        this.type = type;
        this.token = token;
      }
      /// <summary>
      /// Expects "type:token" as written by ToSerialString; the token is all after the first colon.
      /// </summary>
      public Token(string serialString)
      {
        string[] parts = serialString.Split(':', 2);
        // Example: "2:a:b" gives Id with token "a:b". A non-numeric prefix makes int.Parse throw
        // FormatException, and a string without a colon throws IndexOutOfRangeException on
        // parts[1].
        this.type = (TokenType)int.Parse(parts[0]);
        this.token = parts[1];
      }
      public string ToSerialString()
      {
        // Example: an Operation token "<<" serializes as "3:<<", because Operation is the fourth
        // enum member, counting from 0.
        return ((int)type).ToString() + ":" + token;
      }
      public override string ToString()
      {
        // Uses the enum name, as in "Operation:<<", so the string constructor, which expects the
        // number, cannot parse this form.
        return type.ToString() + ":" + token;
      }
    }
  }
}
#pragma warning restore 1591
