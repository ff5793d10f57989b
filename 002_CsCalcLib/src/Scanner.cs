namespace CsCalcLib;

using System.Collections.Generic;

/// <summary>
/// The arguments follow the usual (buffer, offset, count) pattern for block reads.
/// </summary>
public delegate int BlockReader(char[] block, int index, int number);

public enum Tokens
{
	/// <summary>
	/// These numbers must stay in step with the parser's token numbering.
	/// </summary>
	error = 2,
	EOF = 3,
	VALUE = 4,
	DATE = 5,
	ID = 6,
	UID = 7,
	STRING = 8,
	AT = 9,
	SHARP = 10,
	ASSIGN = 11,
	END = 12,
	UNKNOWN = 13,
	PL = 14,
	MI = 15,
	MUL = 16,
	DIV = 17,
	MOD = 18,
	BNOT = 19,
	XOR = 20,
	SHL = 21,
	SHR = 22,
	AND = 23,
	OR = 24,
	AL = 25,
	AR = 26,
	BL = 27,
	BR = 28,
	UD = 29,
	EXP = 30,
	NOT = 31,
	COMMA = 32,
	HV_BNOT = 33,
	HV_MI = 34,
	HV_PL = 35,
	HV_NPN = 36,
	HV_FUNC = 37,
	HV_POST_PERCENT = 38,
	HV_POST_FUNC = 39
}

[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable")]
public struct ValueType
{
	internal SCValue v;
	internal string str;
	internal List<SCValue> args;
}
