// Stands in for the runtime of the Gardens Point Parser Generator (GPPG 1.5.x, namespace QUT.Gppg), which the
// generated Parser.cs files of CsCalcLib, CsCalcNoDateLib and SxBinary derive from. Written from what those
// parsers call: a table-driven LALR(1) shift-reduce driver with GPPG-style error recovery. It is linked as a source
// file into each of those projects; each project keeps its own QUT/Gppg/IMerge.cs, which this file uses.
// 005 adds two customisations: LexLocation.FilePath (kept by Merge) and ShiftReduceParser.FilePath.
using System;
using System.Collections.Generic;

namespace QUT.Gppg
{
    /// <summary>
    /// A source span: first line/column to last line/column, and the file it comes from.
    /// </summary>
    public class LexLocation : IMerge<LexLocation>
    {
        public string FilePath { get; private set; }
        public int StartLine { get; private set; }
        public int StartColumn { get; private set; }
        public int EndLine { get; private set; }
        public int EndColumn { get; private set; }

        public LexLocation()
        {
        }

        public LexLocation(string filePath, int sl, int sc, int el, int ec)
        {
            FilePath = filePath;
            StartLine = sl;
            StartColumn = sc;
            EndLine = el;
            EndColumn = ec;
        }

        /// <summary>
        /// The span from the start of this one to the end of last, in this one's file.
        /// </summary>
        public LexLocation Merge(LexLocation last)
        {
            return new LexLocation(FilePath, StartLine, StartColumn, last.EndLine, last.EndColumn);
        }
    }

    /// <summary>
    /// What the parser reads tokens from. yylex returns the next token number and leaves the token's
    /// semantic value in yylval (and its span in yylloc) for the parser to push.
    /// </summary>
    public abstract class AbstractScanner<TValue, TSpan> where TSpan : IMerge<TSpan>
    {
        public TValue yylval;

        public virtual TSpan yylloc { get; set; }

        public abstract int yylex();

        /// <summary>
        /// Called by the parser on a syntax error, before recovery. By default the message is dropped.
        /// </summary>
        public virtual void yyerror(string format, params object[] args)
        {
        }
    }

    /// <summary>
    /// One LALR state: the action for each lookahead terminal (shift &gt; 0, reduce &lt; 0), or a default
    /// reduction that reads no lookahead, and the goto for each nonterminal.
    /// </summary>
    public class State
    {
        public int number;
        internal Dictionary<int, int> ParserTable;
        internal Dictionary<int, int> Goto;
        internal int defaultAction;

        public State(int[] actions, int[] gotos) : this(actions)
        {
            Goto = ToTable(gotos);
        }

        public State(int[] actions)
        {
            ParserTable = ToTable(actions);
        }

        public State(int defaultAction)
        {
            this.defaultAction = defaultAction;
        }

        public State(int defaultAction, int[] gotos) : this(defaultAction)
        {
            Goto = ToTable(gotos);
        }

        static Dictionary<int, int> ToTable(int[] pairs)
        {
            var table = new Dictionary<int, int>();
            for (int i = 0; i < pairs.Length; i += 2)
                table.Add(pairs[i], pairs[i + 1]);
            return table;
        }
    }

    /// <summary>
    /// A production: its left-hand nonterminal and its right-hand symbols.
    /// </summary>
    public class Rule
    {
        internal int LeftHandSide;
        internal int[] RightHandSide;

        public Rule(int lhs, int[] rhs)
        {
            LeftHandSide = lhs;
            RightHandSide = rhs;
        }
    }

    /// <summary>
    /// A stack that can also be read by position from the bottom: this[Depth - 1] is the top.
    /// </summary>
    public class PushdownPrefixState<T>
    {
        readonly List<T> items = new List<T>();

        public T this[int index]
        {
            get { return items[index]; }
        }

        public int Depth
        {
            get { return items.Count; }
        }

        internal void Push(T value)
        {
            items.Add(value);
        }

        internal void Pop(int count)
        {
            items.RemoveRange(items.Count - count, count);
        }

        internal T Top()
        {
            return items[items.Count - 1];
        }
    }

    public abstract class ShiftReduceParser<TValue, TSpan> where TSpan : IMerge<TSpan>, new()
    {
        sealed class AbortException : Exception
        {
        }

        protected ShiftReduceParser(AbstractScanner<TValue, TSpan> scanner)
        {
            Scanner = scanner;
        }

        protected AbstractScanner<TValue, TSpan> Scanner { get; set; }

        /// <summary>
        /// $$ of the rule being reduced. It holds $1 (or the default value for an empty rule) when the
        /// action starts.
        /// </summary>
        protected TValue CurrentSemanticValue;

        protected PushdownPrefixState<TValue> ValueStack = new PushdownPrefixState<TValue>();
        protected PushdownPrefixState<TSpan> LocationStack = new PushdownPrefixState<TSpan>();

        /// <summary>
        /// The file being parsed. 005's parser overrides it; the base knows no file.
        /// </summary>
        internal virtual string FilePath
        {
            get { return null; }
        }

        PushdownPrefixState<State> stateStack;
        State[] states;
        Rule[] rules;
        int errorToken;
        int eofToken;
        State current;
        int nextToken;
        bool recovering;
        // Tokens shifted since the last error token was shifted; -1 before any error.
        int tokensSinceError;

        protected abstract void Initialize();
        protected abstract void DoAction(int actionNumber);
        protected abstract string TerminalToString(int terminal);

        protected void InitSpecialTokens(int err, int end)
        {
            errorToken = err;
            eofToken = end;
        }

        protected void InitStates(State[] states)
        {
            this.states = states;
        }

        protected void InitRules(Rule[] rules)
        {
            this.rules = rules;
        }

        protected void InitNonTerminals(string[] names)
        {
            // The names are only used for reports about nonterminals, which this runtime does not make.
        }

        /// <summary>
        /// Leaves the running action; Parse then returns false.
        /// </summary>
        protected static void YYAbort()
        {
            throw new AbortException();
        }

        /// <summary>
        /// Ends error-recovery mode, so the next syntax error is reported again.
        /// </summary>
        protected void yyerrok()
        {
            recovering = false;
        }

        /// <summary>
        /// A character as a quoted literal for messages, with control characters escaped.
        /// </summary>
        protected static string CharToString(char input)
        {
            switch (input)
            {
                case '\a': return @"'\a'";
                case '\b': return @"'\b'";
                case '\f': return @"'\f'";
                case '\n': return @"'\n'";
                case '\r': return @"'\r'";
                case '\t': return @"'\t'";
                case '\v': return @"'\v'";
                case '\0': return @"'\0'";
                case '\'': return @"'\''";
                case '\\': return @"'\\'";
            }
            if (char.IsControl(input))
                return string.Format("'\\u{0:X4}'", (int)input);
            return "'" + input + "'";
        }

        /// <summary>
        /// Runs the parser over the scanner's tokens. Returns true when the input is accepted, false when an
        /// action calls YYAbort or error recovery reaches the end of input. Other exceptions from the actions
        /// or the scanner pass through.
        /// </summary>
        public bool Parse()
        {
            Initialize();
            stateStack = new PushdownPrefixState<State>();
            ValueStack = new PushdownPrefixState<TValue>();
            LocationStack = new PushdownPrefixState<TSpan>();
            current = states[0];
            nextToken = 0;
            recovering = false;
            tokensSinceError = -1;
            stateStack.Push(current);
            ValueStack.Push(CurrentSemanticValue);
            LocationStack.Push(Scanner.yylloc);
            try
            {
                while (true)
                {
                    int action = current.defaultAction;
                    if (current.ParserTable != null)
                    {
                        if (nextToken == 0)
                            nextToken = Scanner.yylex();
                        if (!current.ParserTable.TryGetValue(nextToken, out action))
                            action = 0;
                    }
                    if (action > 0)
                        Shift(action);
                    else if (action == -1)
                        return true;
                    else if (action < 0)
                        Reduce(-action);
                    else if (!Recover())
                        return false;
                }
            }
            catch (AbortException)
            {
                return false;
            }
        }

        void Shift(int stateNumber)
        {
            current = states[stateNumber];
            stateStack.Push(current);
            ValueStack.Push(Scanner.yylval);
            LocationStack.Push(Scanner.yylloc);
            if (tokensSinceError >= 0)
            {
                tokensSinceError++;
                // Three good tokens after an error end recovery mode.
                if (tokensSinceError > 3)
                    recovering = false;
            }
            if (nextToken != eofToken)
                nextToken = 0;
        }

        void Reduce(int ruleNumber)
        {
            Rule rule = rules[ruleNumber];
            int length = rule.RightHandSide.Length;
            TSpan span;
            if (length == 0)
            {
                CurrentSemanticValue = default(TValue);
                span = default(TSpan);
            }
            else
            {
                CurrentSemanticValue = ValueStack[ValueStack.Depth - length];
                TSpan first = LocationStack[LocationStack.Depth - length];
                TSpan last = LocationStack[LocationStack.Depth - 1];
                span = first == null ? last : last == null ? first : first.Merge(last);
            }

            DoAction(ruleNumber);

            stateStack.Pop(length);
            ValueStack.Pop(length);
            LocationStack.Pop(length);
            current = states[stateStack.Top().Goto[rule.LeftHandSide]];
            stateStack.Push(current);
            ValueStack.Push(CurrentSemanticValue);
            LocationStack.Push(span);
        }

        /// <summary>
        /// Reports the error (unless already recovering), pops back to a state that shifts the error token,
        /// shifts it, then discards input until a token that state can take. False when that runs into the end
        /// of input or no state takes the error token.
        /// </summary>
        bool Recover()
        {
            if (tokensSinceError == 0)
            {
                // An error again before any token was taken after the last one: drop the offending token so
                // recovery cannot loop on it.
                if (nextToken == eofToken)
                    return false;
                nextToken = 0;
            }
            else if (!recovering)
            {
                Scanner.yyerror("Syntax error, unexpected {0}", TerminalToString(nextToken));
            }

            int shiftTo;
            while (current.ParserTable == null || !current.ParserTable.TryGetValue(errorToken, out shiftTo) || shiftTo <= 0)
            {
                stateStack.Pop(1);
                ValueStack.Pop(1);
                LocationStack.Pop(1);
                if (stateStack.Depth == 0)
                    return false;
                current = stateStack.Top();
            }

            int lookahead = nextToken;
            nextToken = errorToken;
            Shift(shiftTo);
            nextToken = lookahead;
            recovering = true;
            tokensSinceError = 0;

            if (current.ParserTable == null)
                return true;
            while (true)
            {
                if (nextToken == 0)
                    nextToken = Scanner.yylex();
                if (current.ParserTable.TryGetValue(nextToken, out int action) && action != 0)
                    return true;
                if (nextToken == eofToken)
                    return false;
                nextToken = 0;
            }
        }
    }
}
