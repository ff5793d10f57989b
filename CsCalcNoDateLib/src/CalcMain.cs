/*
 * Front end of an expression calculator: it keeps a table of named variables, runs the parser over
 * an expression and exposes the value left in Result in several numeric and string forms.
 * Calculate calls Parse, which clears Result and the error, wraps the text and runs a fresh
 * Parser. The run counts as successful only if it leaves Result set and no error recorded.
 * Variables are either set by the program or created by assignment; only the latter can be
 * overwritten or removed through the assignment path, which the two callbacks can veto and
 * observe. SeparateToken uses the scanner alone to split text into tokens without evaluating it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CsCalcNoDateLib
{
    public class CalcMain
    {
        /// <summary>
        /// Static, so it is shared by every instance; it makes Initialize register the default
        /// function type only on the first construction in the process.
        /// </summary>
        protected static bool s_isInitialized;

        /// <summary>
        /// One lexical unit produced by SeparateToken: its category plus the text it stands for.
        /// </summary>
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
            /// This is the reverse of ToSerialString: the numeric TokenType, then ":", then the
            /// text. Everything after the first colon is read back as the text.
            /// </summary>
            public Token(string serialString)
            {
                // Splitting into at most two parts keeps later colons in the text, e.g. "2:a:b"
                // gives type 2 (Operation) and text "a:b". With no colon, parts has one element
                // and parts[1] throws IndexOutOfRangeException.
                var parts = serialString.Split(':', 2);
                this.type = (TokenType)Int32.Parse(parts[0]);
                this.token = parts[1];
            }

            public string ToSerialString()
            {
                // Uses the enum's ordinal, so an Operation token "+" becomes "2:+"; this is the
                // form the string constructor reads back.
                return ((int)type).ToString() + ":" + token;
            }

            public override string ToString()
            {
                // Uses the enum name, e.g. "Operation:+", so this output cannot be fed to the
                // serial constructor, whose Int32.Parse needs the numeric form.
                return this.type.ToString() + ':' + this.token;
            }
        }


        protected Parser _parser;
        protected string _error;

        protected bool _fromNowWhenDateIsSpan = false;

        /// <summary>
        /// Keyed by id and holds program-set and assigned variables together. The Variables setter
        /// can replace the whole table.
        /// </summary>
        protected Dictionary<string, IValue> _variables = new Dictionary<string, IValue>();

        /// <summary>
        /// One variable entry: either a stored value or a callback that is evaluated on every read.
        /// </summary>
        public class IValue
        {
            internal string Id { get; private set; }
            internal SCValue Value { get; private set; }
            internal bool IsSetByProgram { get; private set; }
            internal Func<string, object> Action { get; private set; }

            internal IValue(string id, object value, bool isSetByProgram)
            {
                this.Id = id;
                // A value that is already an SCValue is stored as is; anything else is wrapped by
                // the SCValue constructor.
                if (value is SCValue)
                {
                    this.Value = (SCValue)value;
                }
                else
                {
                    this.Value = new SCValue(value);
                }
                this.IsSetByProgram = isSetByProgram;
            }

            /// <summary>
            /// Callback variables are always marked as set by the program, so assignment can never
            /// overwrite or remove them. Their Value stays null.
            /// </summary>
            internal IValue(string id, Func<string, object> action)
            {
                this.Id = id;
                this.Action = action;
                this.IsSetByProgram = true;
            }

            internal SCValue ActualValue
            {
                get
                {
                    // The callback receives the variable's own id and is invoked on each read, so
                    // its result is never cached.
                    if (this.Action != null)
                    {
                        object value = this.Action.Invoke(this.Id);
                        SCValue scValue = SystemFunctions.Function.ConvertReturnValue(value);
                        // A null from ConvertReturnValue means the callback's return type could
                        // not be converted, and the read fails with InvalidOperationException.
                        if (scValue == null)
                        {
                            throw new InvalidOperationException($"The '{this.Id}' variable's action return value type '{value.GetType().FullName}' is illegal.");
                        }
                        return scValue;
                    }
                    return this.Value;
                }
            }
        }

        /// <summary>
        /// PI and e are added as program-set decimals after the one-time function registration.
        /// Both names are then taken, so adding them again through a program-set overload throws.
        /// </summary>
        public CalcMain()
        {
            Initialize();
            AddVariable("PI", 3.1415926535897932384626433832795029M);
            AddVariable("e", 2.7182818284590452353602874713526625M);
        }

        public object UserObject { get; set; }

        /// <summary>
        /// Assigning a new dictionary also discards PI and e unless the new table holds them.
        /// </summary>
        public Dictionary<string, IValue> Variables { get { return _variables; } set { _variables = value; } }
        public bool EnableAssignVariables { get; set; }

        /// <summary>
        /// Called before an assignment or a removal through the assignment path; returning false
        /// cancels the change. For a removal the value passed is null.
        /// </summary>
        public Func<string, object, bool> OnAssigningVariables { get; set; }
        /// <summary>
        /// Called only after the table has changed, with null as the value for a removal.
        /// </summary>
        public Action<string, object> OnAssignedVariables { get; set; }

        /// <summary>
        /// Counts only entries created by assignment, not those added by the program.
        /// </summary>
        public int AssignedVariableCount
        {
            get
            {
                return _variables.Where(v => !v.Value.IsSetByProgram).Count();
            }
        }

        /// <summary>
        /// Each get builds a new enumerator over a snapshot of the assigned entries.
        /// </summary>
        public IEnumerable<KeyValuePair<string, SCValue>> AssignedVariables
        {
            get
            {
                return new IVariablesEnumerator(_variables, true);
            }
        }

        /// <summary>
        /// The function list is static, so it is the same list for every instance.
        /// </summary>
        public List<SystemFunctions.Function> Functions { get { return SystemFunctions.Functions; } }
        public string Error { get { return _error; } }


        /// <summary>
        /// Registers globally, so the function becomes visible to every instance.
        /// </summary>
        public static void AddCallbackFunction(string name, Func<string, SCValue[], SCValue> function)
        {
            SystemFunctions.AddCallbackFunction(name, function);
        }

        public static void RemoveallCallbackFunctions()
        {
            SystemFunctions.RemoveallCallbackFunctions();
        }

        public static void AddFunctions(Type type)
        {
            SystemFunctions.AddFunctions(type);
        }

        /// <summary>
        /// The int is widened to long before it is stored, so int and long variables are held the
        /// same way.
        /// </summary>
        public void AddVariable(string id, int v)
        {
            _variables.Add(id, new IValue(id, (long)v, true));
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the id already exists; this holds for every
        /// program-set overload below.
        /// </summary>
        public void AddVariable(string id, long v)
        {
            _variables.Add(id, new IValue(id, v, true));
        }

        public void AddVariable(string id, double v)
        {
            _variables.Add(id, new IValue(id, v, true));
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
        /// Only a non-program string may replace an existing entry, and it replaces it whatever its
        /// kind. Calling AddVariable("x", "1", false) twice leaves the second value; with true, the
        /// second call throws.
        /// </summary>
        public void AddVariable(string id, string v, bool isSetByProgram = true)
        {
            var value = new IValue(id, v, isSetByProgram);
            if (isSetByProgram == true)
            {
                _variables.Add(id, value);
            }
            else
            {
                if (_variables.ContainsKey(id))
                {
                    _variables[id] = value;
                }
                else
                {
                    _variables.Add(id, value);
                }
            }
        }

        public void AddVariable(string id, Func<string, object> action)
        {
            _variables.Add(id, new IValue(id, action));
        }

        /// <summary>
        /// Removes program-set and assigned entries alike, unlike RemoveVariableByAssigning; it
        /// returns false only for an unknown id.
        /// </summary>
        public bool RemoveVariable(string id)
        {
            if (_variables.ContainsKey(id))
            {
                _variables.Remove(id);
                return true;
            }
            return false;
        }

        public void RemoveAllVariablesByAssigned()
        {
            // The matching keys are copied into a list first because removing from a Dictionary
            // while enumerating it throws.
            foreach (var id in (from v in _variables where v.Value.IsSetByProgram == false select v.Key).ToList())
            {
                _variables.Remove(id);
            }
        }

        /// <summary>
        /// Returns null on failure, and Error then holds the message.
        /// </summary>
        public object Calculate(string expression)
        {
            if (Parse(expression) == true)
            {
                return Result.Value;
            }
            return null;
        }
        /// <summary>
        /// Runs only the scanner and evaluates nothing. The scanner is given a Parser and this
        /// instance, and it reads from position 0.
        /// </summary>
        public Token[] SeparateToken(string expression)
        {
            var scanner = new Scanner();
            scanner.Main = this;
            scanner.Parser = new Parser(this);
            scanner.SetSource(expression, 0);
            List<Token> ret = new List<Token>();
            bool isEnd = false;
            // The loop stops at the first code that none of the cases map, including end of input,
            // and that code adds no token.
            while(isEnd == false)
            {
                switch(scanner.yylex())
                {
                    case (int)Tokens.VALUE:
                        // Values and identifiers keep the scanned text from yylval; ID and UID
                        // both map to Id.
                        ret.Add( new Token(TokenType.Value, scanner.yylval.str) );
                        break;
                    case (int)Tokens.ID:
                    case (int)Tokens.UID:
                        ret.Add(new Token(TokenType.Id, scanner.yylval.str) );
                        break;
                    case (int)Tokens.PL:
                        ret.Add(new Token(TokenType.Operation, "+"));
                        break;
                    case (int)Tokens.MI:
                        ret.Add(new Token(TokenType.Operation, "-"));
                        break;
                    case (int)Tokens.MUL:
                        ret.Add(new Token(TokenType.Operation, "*"));
                        break;
                    case (int)Tokens.DIV:
                        ret.Add(new Token(TokenType.Operation, "/"));
                        break;
                    case (int)Tokens.MOD:
                        ret.Add(new Token(TokenType.Operation, "%"));
                        break;
                    case (int)Tokens.BNOT:
                        ret.Add(new Token(TokenType.Operation, "~"));
                        break;
                    case (int)Tokens.XOR:
                        ret.Add(new Token(TokenType.Operation, "^"));
                        break;
                    case (int)Tokens.SHL:
                        ret.Add(new Token(TokenType.Operation, "<<"));
                        break;
                    case (int)Tokens.SHR:
                        ret.Add(new Token(TokenType.Operation, ">>"));
                        break;
                    case (int)Tokens.AND:
                        ret.Add(new Token(TokenType.Operation, "&"));
                        break;
                    case (int)Tokens.OR:
                        ret.Add(new Token(TokenType.Operation, "|"));
                        break;
                    // The exponent operator is reported as a backtick.
                    case (int)Tokens.EXP:
                        ret.Add(new Token(TokenType.Operation, "`"));
                        break;
                    case (int)Tokens.NOT:
                        ret.Add(new Token(TokenType.Operation, "!"));
                        break;
                    case (int)Tokens.AL:
                        ret.Add(new Token(TokenType.Other, "("));
                        break;
                    case (int)Tokens.AR:
                        ret.Add(new Token(TokenType.Other, ")"));
                        break;
                    case (int)Tokens.COMMA:
                        ret.Add(new Token(TokenType.Other, ","));
                        break;
                    case (int)Tokens.UD:
                        ret.Add(new Token(TokenType.Other, "_"));
                        break;
                    case (int)Tokens.AT:
                        ret.Add(new Token(TokenType.Other, "@"));
                        break;
                    case (int)Tokens.ASSIGN:
                        ret.Add(new Token(TokenType.Other, "="));
                        break;
                    case (int)Tokens.UNKNOWN:
                        // Unknown input keeps its scanned text, so a caller can show exactly what
                        // failed to match.
                        ret.Add(new Token(TokenType.Unknown, scanner.yylval.str) );
                        break;
                    default:
                        isEnd = true;
                        break;
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Takes a snapshot array at construction, so later changes to the table do not affect it.
        /// GetEnumerator returns the same object, so a second pass over one instance yields nothing
        /// until Reset sets the index back to 0.
        /// </summary>
        internal class IVariablesEnumerator : IEnumerator<KeyValuePair<string, SCValue>>, IEnumerable<KeyValuePair<string, SCValue>>
        {
            private IValue[] _variables;
            private int _index;
            private KeyValuePair<string, SCValue> _current;

            public IVariablesEnumerator(Dictionary<string, IValue> variables, bool assignedOnly)
            {
                if(assignedOnly == true)
                {
                    _variables = variables.Select(v => v.Value).Where(v => v.IsSetByProgram == false).ToArray();
                }
                else
                {
                    _variables = variables.Select(v => v.Value).ToArray();
                }
            }

            public KeyValuePair<string, SCValue> Current
            {
                get
                {
                    return _current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return _current;
                }
            }

            public void Dispose()
            {
            }

            public IEnumerator<KeyValuePair<string, SCValue>> GetEnumerator()
            {
                return this;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this;
            }

            public bool MoveNext()
            {
                if(_index < _variables.Length)
                {
                    var variable = _variables[_index++];
                    // Reads the stored Value, not ActualValue, so no callbacks are invoked while
                    // enumerating.
                    _current = new KeyValuePair<string, SCValue>(variable.Id, variable.Value);
                    return true;
                }
                return false;
            }

            public void Reset()
            {
                _index = 0;
            }
        }

        /// <summary>
        /// Parse sets this to null before every run, so a failed run never leaves an earlier result
        /// in place.
        /// </summary>
        public SCValue Result { get; set; }

        /// <summary>
        /// Has a single member, Decimal.
        /// </summary>
        public enum Types
        {
            Decimal,
        }

        public Types? ResultType
        {
            get
            {
                // Null if no successful calculation has set Result.
                return Result?.Type;
            }
        }

        public long? ResultLong
        {
            get
            {
                if (Result == null)
                {
                    return null;
                }
                else
                {
                    return Result.Long;
                }
            }
        }

        public ulong? ResultULong
        {
            get
            {
                if (Result == null)
                {
                    return null;
                }
                else
                {
                    return Result.ULong;
                }
            }
        }

        public double? ResultDouble
        {
            get
            {
                if (Result == null)
                {
                    return null;
                }
                else
                {
                    // Converted from the decimal form, so the double may lose precision.
                    return (double?)Result.Decimal;
                }
            }
        }

        public decimal? ResultDecimal
        {
            get
            {
                if (Result == null)
                {
                    return null;
                }
                else
                {
                    return Result.Decimal;
                }
            }
        }

        public string ResultString
        {
            get
            {
                if (Result == null)
                {
                    return null;
                }
                else
                {
                    return Result.String;
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id; for a callback variable it runs the callback, which can
        /// throw.
        /// </summary>
        internal SCValue GetVariable(string id)
        {
            if (_variables.ContainsKey(id) == true)
            {
                return _variables[id].ActualValue;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Holds only the last message; a later call overwrites an earlier one.
        /// </summary>
        internal void OutError(string error)
        {
            _error = error;
        }

        protected bool Parse(string expression)
        {
            Result = null;
            _error = null;
            try
            {
                _parser = new Parser(this);
                // The expression is wrapped as "@ " + text + ";" and passed as the only line of
                // input.
                _parser.Run(new List<string>() { "@ " + expression + ";" });
            }
            catch(ArgumentOutOfRangeException)
            {
                // This catch must come before the general one, or it could never be reached; the
                // out-of-range exception is reported as a date conversion error.
                OutError($"A date value convert error.");
            }
            catch(Exception ex)
            {
                OutError($"A parse exception '{ex.Message}' is occurred.");
            }
            // Failure if the run set no Result or recorded an error, even when it did set a
            // Result.
            if (Result == null || _error != null)
            {
                return false;
            }
            return true;
        }

        protected static void Initialize()
        {
            if(s_isInitialized == false)
            {
                // Registers the functions of CsCalcLibTest.DefaultGlobalFunctions into the static
                // registry.
                AddFunctions(typeof(CsCalcLibTest.DefaultGlobalFunctions));
                s_isInitialized = true;
            }
        }

        /// <summary>
        /// Returns false when the id belongs to a program-set variable or when OnAssigningVariables
        /// vetoes the change; otherwise it stores the value as assigned and notifies.
        /// </summary>
        internal bool AddVariableByAssigning(string id, SCValue value)
        {
            if (_variables.ContainsKey(id))
            {
                //既に同じ名前の変数が定義されている場合。
                if (_variables[id].IsSetByProgram == false)
                {
                    //変数に代入する。
                    if(OnAssigningVariables != null && OnAssigningVariables.Invoke(id, value.Value) == false)
                    {
                        return false;
                    }
                    // A new entry replaces the old one, and OnAssignedVariables runs only after
                    // the store.
                    _variables[id] = new IValue(id, value, false);
                    OnAssignedVariables?.Invoke(id, value.Value);
                    return true;
                }
                else
                {
                    //代入失敗。
                    return false;
                }
            }
            else
            {
                //変数を新しく作り、代入する。
                if (OnAssigningVariables != null && OnAssigningVariables.Invoke(id, value.Value) == false)
                {
                    return false;
                }
                // A new name is always created as an assigned variable, so a later assignment to
                // it is allowed.
                _variables.Add(id, new IValue(id, value, false));
                OnAssignedVariables?.Invoke(id, value.Value);
                return true;
            }
        }

        /// <summary>
        /// Returns false for an unknown id, a program-set variable or a veto; the null value passed
        /// to both callbacks marks a removal.
        /// </summary>
        internal bool RemoveVariableByAssigning(string id)
        {
            if (_variables.ContainsKey(id))
            {
                //既に同じ名前の変数が定義されている場合。
                if (_variables[id].IsSetByProgram == false)
                {
                    if (OnAssigningVariables != null && OnAssigningVariables.Invoke(id, null!) == false)
                    {
                        return false;
                    }
                    //変数を削除する。
                    _variables.Remove(id);
                    OnAssignedVariables?.Invoke(id, null!);
                    return true;
                }
                else
                {
                    //削除失敗。
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The ordinals are written by ToSerialString, so reordering or inserting members changes
        /// how stored serial strings are read back.
        /// </summary>
        public enum TokenType
        {
            Value,
            Id,
            Operation,
            Other,
            Unknown
        }
    }
}
