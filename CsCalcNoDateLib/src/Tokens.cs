/*
 * Lists the token kinds, numbered 2 to 37 and starting with error and EOF. Code that stores or
 * compares these numbers relies on them staying as written.
 */
namespace CsCalcNoDateLib;
public enum Tokens
{
    error = 2 ,
    EOF = 3 ,
    VALUE = 4 ,
    ID = 5 ,
    UID = 6 ,
    STRING = 7 ,
    AT = 8 ,
    ASSIGN = 9 ,
    END = 10 ,
    UNKNOWN = 11 ,
    PL = 12 ,
    MI = 13 ,
    MUL = 14 ,
    DIV = 15 ,
    MOD = 16 ,
    BNOT = 17 ,
    XOR = 18 ,
    SHL = 19 ,
    SHR = 20 ,
    AND = 21 ,
    OR = 22 ,
    AL = 23 ,
    AR = 24 ,
    BL = 25 ,
    BR = 26 ,
    UD = 27 ,
    EXP = 28 ,
    NOT = 29 ,
    COMMA = 30 ,
    HV_BNOT = 31 ,
    HV_MI = 32 ,
    HV_PL = 33 ,
    HV_NPN = 34 ,
    HV_FUNC = 35 ,
    HV_POST_PERCENT = 36 ,
    HV_POST_FUNC = 37
}
