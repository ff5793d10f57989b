using QUT.Gppg;
namespace CsCalcNoDateLib;
/// <summary>
/// Turns the calculator's text into the parser's tokens. White space is skipped; a number's token
/// carries its SCValue and text, a name's token its text.
/// </summary>
internal class Scanner : AbstractScanner<ValueType, LexLocation>
{
    private string _source = string.Empty;
    private int _position;

    public CalcMain Main { get; set; }
    public Parser Parser { get; set; }

    /// <summary>
    /// Scans source from offset on.
    /// </summary>
    public void SetSource( string source , int offset )
    {
        _source = source;
        _position = offset;
    }

    /// <summary>
    /// Scans the lines as one text, joined by line breaks.
    /// </summary>
    public void SetSource( List<string> lines )
    {
        SetSource( string.Join( "\n" , lines ) , 0 );
    }

    /// <summary>
    /// Returns the next token, EOF at the end (and after it). Digits with an optional fraction are a
    /// VALUE; '_' alone is UD, '_' followed by name characters a UID (the whole text is the function
    /// name); other names are IDs; a character that starts no token is UNKNOWN.
    /// </summary>
    public override int yylex()
    {
        yylval = new ValueType();
        while ( _position < _source.Length && char.IsWhiteSpace( _source[ _position ] ) )
            _position++;
        if ( _position >= _source.Length )
            return ( int )Tokens.EOF;

        var start = _position;
        var c = _source[ _position++ ];
        if ( IsDigit( c ) )
        {
            SkipDigits();
            if ( Peek( 0 ) == '.' && IsDigit( Peek( 1 ) ) )
            {
                _position++;
                SkipDigits();
            }
            yylval.str = _source.Substring( start , _position - start );
            yylval.v = new SCValue( yylval.str );
            return ( int )Tokens.VALUE;
        }
        if ( char.IsLetter( c ) || c == '_' )
        {
            while ( char.IsLetterOrDigit( Peek( 0 ) ) || Peek( 0 ) == '_' )
                _position++;
            if ( _position - start == 1 && c == '_' )
                return ( int )Tokens.UD;
            yylval.str = _source.Substring( start , _position - start );
            return ( int )( c == '_' ? Tokens.UID : Tokens.ID );
        }
        switch ( c )
        {
            case '@': return ( int )Tokens.AT;
            case ';': return ( int )Tokens.END;
            case '=': return ( int )Tokens.ASSIGN;
            case '+': return ( int )Tokens.PL;
            case '-': return ( int )Tokens.MI;
            case '*': return ( int )Tokens.MUL;
            case '/': return ( int )Tokens.DIV;
            case '%': return ( int )Tokens.MOD;
            case '~': return ( int )Tokens.BNOT;
            case '^': return ( int )Tokens.XOR;
            case '&': return ( int )Tokens.AND;
            case '|': return ( int )Tokens.OR;
            case '(': return ( int )Tokens.AL;
            case ')': return ( int )Tokens.AR;
            case ',': return ( int )Tokens.COMMA;
            case '`': return ( int )Tokens.EXP;
            case '!': return ( int )Tokens.NOT;
            case '<':
            case '>':
                if ( Peek( 0 ) == c )
                {
                    _position++;
                    return ( int )( c == '<' ? Tokens.SHL : Tokens.SHR );
                }
                break;
        }
        yylval.str = c.ToString();
        return ( int )Tokens.UNKNOWN;
    }

    private static bool IsDigit( char c )
    {
        return c >= '0' && c <= '9';
    }

    /// <summary>
    /// The character offset places ahead, or '\0' past the end.
    /// </summary>
    private char Peek( int offset )
    {
        return _position + offset < _source.Length ? _source[ _position + offset ] : '\0';
    }

    private void SkipDigits()
    {
        while ( IsDigit( Peek( 0 ) ) )
            _position++;
    }
}
