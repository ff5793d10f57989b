using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Globalization;
using QUT.Gppg;
using static SxBinary.SBinaryEdit;
using scbscript;

namespace SxBinary
{
[GeneratedCodeAttribute("Gardens Point Parser Generator","1.5.2")]
public class Parser: ShiftReduceParser<ValueType, LexLocation>
{
#pragma warning disable 162
    private static Dictionary<int, string> aliases;
    private static Rule[] rules = new Rule[80];
    private static State[] states = new State[162];

    private static string[] nonTerms = new string[] {
		"root",
		"type",
		"stringtype",
		"struct",
		"struct0",
		"structitem",
		"val",
		"expr",
		"encodings",
		"$accept",
		"structs",
		"typedef",
		"Anon@1",
		"structctx",
	};

    static Parser()
    {
      states[0] = new State(new int[]{2,160,34,-4,36,-4,3,-4},new int[]{-1,1,-11,3});
      states[1] = new State(new int[]{3,2});
      states[2] = new State(-1);
      states[3] = new State(new int[]{34,54,36,156,3,-2},new int[]{-4,4,-12,5,-5,6});
      states[4] = new State(-5);
      states[5] = new State(-6);
      states[6] = new State(new int[]{63,7,59,8});
      states[7] = new State(-9);
      states[8] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,9,-7,42});
      states[9] = new State(new int[]{60,10,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[10] = new State(new int[]{63,11});
      states[11] = new State(-10);
      states[12] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,13,-7,42});
      states[13] = new State(-65);
      states[14] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,15,-7,42});
      states[15] = new State(-66);
      states[16] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,17,-7,42});
      states[17] = new State(-67);
      states[18] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,19,-7,42});
      states[19] = new State(new int[]{42,12,43,14,44,16,40,-68,41,-68,45,-68,46,-68,47,-68,48,-68,49,-68,50,-68,51,-68,52,-68,53,-68,60,-68,54,-68,56,-68,63,-68});
      states[20] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,21,-7,42});
      states[21] = new State(new int[]{42,12,43,14,44,16,40,-69,41,-69,45,-69,46,-69,47,-69,48,-69,49,-69,50,-69,51,-69,52,-69,53,-69,60,-69,54,-69,56,-69,63,-69});
      states[22] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,23,-7,42});
      states[23] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,-70,46,-70,47,26,48,28,49,30,50,32,51,34,52,36,53,-70,60,-70,54,-70,56,-70,63,-70});
      states[24] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,25,-7,42});
      states[25] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,-71,46,-71,47,26,48,28,49,30,50,32,51,34,52,36,53,-71,60,-71,54,-71,56,-71,63,-71});
      states[26] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,27,-7,42});
      states[27] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,-72,46,-72,47,-72,48,-72,49,-72,50,-72,51,-72,52,-72,53,-72,60,-72,54,-72,56,-72,63,-72});
      states[28] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,29,-7,42});
      states[29] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,-73,46,-73,47,-73,48,-73,49,-73,50,-73,51,-73,52,-73,53,-73,60,-73,54,-73,56,-73,63,-73});
      states[30] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,31,-7,42});
      states[31] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,-74,46,-74,47,-74,48,-74,49,-74,50,-74,51,-74,52,-74,53,-74,60,-74,54,-74,56,-74,63,-74});
      states[32] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,33,-7,42});
      states[33] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,-75,46,-75,47,-75,48,-75,49,-75,50,-75,51,-75,52,-75,53,-75,60,-75,54,-75,56,-75,63,-75});
      states[34] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,35,-7,42});
      states[35] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,-76,46,-76,47,-76,48,-76,49,-76,50,-76,51,-76,52,-76,53,-76,60,-76,54,-76,56,-76,63,-76});
      states[36] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,37,-7,42});
      states[37] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,-77,46,-77,47,-77,48,-77,49,-77,50,-77,51,-77,52,-77,53,-77,60,-77,54,-77,56,-77,63,-77});
      states[38] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,39,-7,42});
      states[39] = new State(new int[]{54,40,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[40] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,41,-7,42});
      states[41] = new State(new int[]{42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38,60,-78,54,-78,56,-78,63,-78});
      states[42] = new State(-63);
      states[43] = new State(-60);
      states[44] = new State(-61);
      states[45] = new State(new int[]{55,46});
      states[46] = new State(new int[]{5,47});
      states[47] = new State(new int[]{56,48});
      states[48] = new State(-62);
      states[49] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,50,-7,42});
      states[50] = new State(-64);
      states[51] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,52,-7,42});
      states[52] = new State(new int[]{56,53,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[53] = new State(-79);
      states[54] = new State(new int[]{5,55});
      states[55] = new State(-11,new int[]{-13,56});
      states[56] = new State(new int[]{57,57});
      states[57] = new State(new int[]{7,102,8,103,9,104,10,105,11,106,12,107,13,108,14,109,15,110,16,111,17,112,38,127,6,131,37,132,34,54,22,139,18,142,19,145,20,148,21,151,2,154},new int[]{-14,58,-6,137,-2,83,-4,138,-5,6});
      states[58] = new State(new int[]{58,59,22,62,18,71,19,74,20,77,21,80,7,102,8,103,9,104,10,105,11,106,12,107,13,108,14,109,15,110,16,111,17,112,38,127,6,131,37,132,34,54},new int[]{-6,60,-4,61,-2,83,-5,6});
      states[59] = new State(-12);
      states[60] = new State(-20);
      states[61] = new State(-21);
      states[62] = new State(new int[]{23,65,24,66,25,67,26,68,27,69,28,70},new int[]{-9,63});
      states[63] = new State(new int[]{63,64});
      states[64] = new State(-22);
      states[65] = new State(-54);
      states[66] = new State(-55);
      states[67] = new State(-56);
      states[68] = new State(-57);
      states[69] = new State(-58);
      states[70] = new State(-59);
      states[71] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,72,-7,42});
      states[72] = new State(new int[]{63,73,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[73] = new State(-23);
      states[74] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,75,-7,42});
      states[75] = new State(new int[]{63,76,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[76] = new State(-24);
      states[77] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,78,-7,42});
      states[78] = new State(new int[]{63,79,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[79] = new State(-25);
      states[80] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,81,-7,42});
      states[81] = new State(new int[]{63,82,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[82] = new State(-26);
      states[83] = new State(new int[]{5,84,62,93});
      states[84] = new State(new int[]{63,85,59,86,54,90});
      states[85] = new State(-28);
      states[86] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,87,-7,42});
      states[87] = new State(new int[]{60,88,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[88] = new State(new int[]{63,89});
      states[89] = new State(-29);
      states[90] = new State(new int[]{4,91});
      states[91] = new State(new int[]{63,92});
      states[92] = new State(-30);
      states[93] = new State(new int[]{63,94,59,95,54,99});
      states[94] = new State(-31);
      states[95] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,96,-7,42});
      states[96] = new State(new int[]{60,97,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[97] = new State(new int[]{63,98});
      states[98] = new State(-32);
      states[99] = new State(new int[]{4,100});
      states[100] = new State(new int[]{63,101});
      states[101] = new State(-33);
      states[102] = new State(-35);
      states[103] = new State(-36);
      states[104] = new State(-37);
      states[105] = new State(-38);
      states[106] = new State(-39);
      states[107] = new State(-40);
      states[108] = new State(-41);
      states[109] = new State(-42);
      states[110] = new State(-43);
      states[111] = new State(-44);
      states[112] = new State(new int[]{55,113});
      states[113] = new State(new int[]{31,119,32,120,33,121,29,122,30,123},new int[]{-3,114});
      states[114] = new State(new int[]{56,115,54,116});
      states[115] = new State(-45);
      states[116] = new State(new int[]{23,65,24,66,25,67,26,68,27,69,28,70},new int[]{-9,117});
      states[117] = new State(new int[]{56,118});
      states[118] = new State(-46);
      states[119] = new State(-49);
      states[120] = new State(-50);
      states[121] = new State(-51);
      states[122] = new State(-52);
      states[123] = new State(new int[]{55,124});
      states[124] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,125,-7,42});
      states[125] = new State(new int[]{56,126,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[126] = new State(-53);
      states[127] = new State(new int[]{55,128});
      states[128] = new State(new int[]{5,129});
      states[129] = new State(new int[]{56,130});
      states[130] = new State(-47);
      states[131] = new State(-48);
      states[132] = new State(new int[]{55,133});
      states[133] = new State(new int[]{5,134});
      states[134] = new State(new int[]{56,135});
      states[135] = new State(new int[]{63,136});
      states[136] = new State(-34);
      states[137] = new State(-13);
      states[138] = new State(-14);
      states[139] = new State(new int[]{23,65,24,66,25,67,26,68,27,69,28,70},new int[]{-9,140});
      states[140] = new State(new int[]{63,141});
      states[141] = new State(-15);
      states[142] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,143,-7,42});
      states[143] = new State(new int[]{63,144,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[144] = new State(-16);
      states[145] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,146,-7,42});
      states[146] = new State(new int[]{63,147,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[147] = new State(-17);
      states[148] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,149,-7,42});
      states[149] = new State(new int[]{63,150,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[150] = new State(-18);
      states[151] = new State(new int[]{4,43,5,44,35,45,41,49,55,51},new int[]{-8,152,-7,42});
      states[152] = new State(new int[]{63,153,42,12,43,14,44,16,40,18,41,20,45,22,46,24,47,26,48,28,49,30,50,32,51,34,52,36,53,38});
      states[153] = new State(-19);
      states[154] = new State(new int[]{63,155});
      states[155] = new State(-27);
      states[156] = new State(new int[]{7,102,8,103,9,104,10,105,11,106,12,107,13,108,14,109,15,110,16,111,17,112,38,127,6,131},new int[]{-2,157});
      states[157] = new State(new int[]{5,158});
      states[158] = new State(new int[]{63,159});
      states[159] = new State(-8);
      states[160] = new State(new int[]{63,161});
      states[161] = new State(new int[]{34,-7,36,-7,3,-3});

      for (int sNo = 0; sNo < states.Length; sNo++) states[sNo].number = sNo;

      rules[1] = new Rule(-10, new int[]{-1,3});
      rules[2] = new Rule(-1, new int[]{-11});
      rules[3] = new Rule(-1, new int[]{2,63});
      rules[4] = new Rule(-11, new int[]{});
      rules[5] = new Rule(-11, new int[]{-11,-4});
      rules[6] = new Rule(-11, new int[]{-11,-12});
      rules[7] = new Rule(-11, new int[]{2,63});
      rules[8] = new Rule(-12, new int[]{36,-2,5,63});
      rules[9] = new Rule(-4, new int[]{-5,63});
      rules[10] = new Rule(-4, new int[]{-5,59,-8,60,63});
      rules[11] = new Rule(-13, new int[]{});
      rules[12] = new Rule(-5, new int[]{34,5,-13,57,-14,58});
      rules[13] = new Rule(-14, new int[]{-6});
      rules[14] = new Rule(-14, new int[]{-4});
      rules[15] = new Rule(-14, new int[]{22,-9,63});
      rules[16] = new Rule(-14, new int[]{18,-8,63});
      rules[17] = new Rule(-14, new int[]{19,-8,63});
      rules[18] = new Rule(-14, new int[]{20,-8,63});
      rules[19] = new Rule(-14, new int[]{21,-8,63});
      rules[20] = new Rule(-14, new int[]{-14,-6});
      rules[21] = new Rule(-14, new int[]{-14,-4});
      rules[22] = new Rule(-14, new int[]{-14,22,-9,63});
      rules[23] = new Rule(-14, new int[]{-14,18,-8,63});
      rules[24] = new Rule(-14, new int[]{-14,19,-8,63});
      rules[25] = new Rule(-14, new int[]{-14,20,-8,63});
      rules[26] = new Rule(-14, new int[]{-14,21,-8,63});
      rules[27] = new Rule(-14, new int[]{2,63});
      rules[28] = new Rule(-6, new int[]{-2,5,63});
      rules[29] = new Rule(-6, new int[]{-2,5,59,-8,60,63});
      rules[30] = new Rule(-6, new int[]{-2,5,54,4,63});
      rules[31] = new Rule(-6, new int[]{-2,62,63});
      rules[32] = new Rule(-6, new int[]{-2,62,59,-8,60,63});
      rules[33] = new Rule(-6, new int[]{-2,62,54,4,63});
      rules[34] = new Rule(-6, new int[]{37,55,5,56,63});
      rules[35] = new Rule(-2, new int[]{7});
      rules[36] = new Rule(-2, new int[]{8});
      rules[37] = new Rule(-2, new int[]{9});
      rules[38] = new Rule(-2, new int[]{10});
      rules[39] = new Rule(-2, new int[]{11});
      rules[40] = new Rule(-2, new int[]{12});
      rules[41] = new Rule(-2, new int[]{13});
      rules[42] = new Rule(-2, new int[]{14});
      rules[43] = new Rule(-2, new int[]{15});
      rules[44] = new Rule(-2, new int[]{16});
      rules[45] = new Rule(-2, new int[]{17,55,-3,56});
      rules[46] = new Rule(-2, new int[]{17,55,-3,54,-9,56});
      rules[47] = new Rule(-2, new int[]{38,55,5,56});
      rules[48] = new Rule(-2, new int[]{6});
      rules[49] = new Rule(-3, new int[]{31});
      rules[50] = new Rule(-3, new int[]{32});
      rules[51] = new Rule(-3, new int[]{33});
      rules[52] = new Rule(-3, new int[]{29});
      rules[53] = new Rule(-3, new int[]{30,55,-8,56});
      rules[54] = new Rule(-9, new int[]{23});
      rules[55] = new Rule(-9, new int[]{24});
      rules[56] = new Rule(-9, new int[]{25});
      rules[57] = new Rule(-9, new int[]{26});
      rules[58] = new Rule(-9, new int[]{27});
      rules[59] = new Rule(-9, new int[]{28});
      rules[60] = new Rule(-7, new int[]{4});
      rules[61] = new Rule(-7, new int[]{5});
      rules[62] = new Rule(-7, new int[]{35,55,5,56});
      rules[63] = new Rule(-8, new int[]{-7});
      rules[64] = new Rule(-8, new int[]{41,-8});
      rules[65] = new Rule(-8, new int[]{-8,42,-8});
      rules[66] = new Rule(-8, new int[]{-8,43,-8});
      rules[67] = new Rule(-8, new int[]{-8,44,-8});
      rules[68] = new Rule(-8, new int[]{-8,40,-8});
      rules[69] = new Rule(-8, new int[]{-8,41,-8});
      rules[70] = new Rule(-8, new int[]{-8,45,-8});
      rules[71] = new Rule(-8, new int[]{-8,46,-8});
      rules[72] = new Rule(-8, new int[]{-8,47,-8});
      rules[73] = new Rule(-8, new int[]{-8,48,-8});
      rules[74] = new Rule(-8, new int[]{-8,49,-8});
      rules[75] = new Rule(-8, new int[]{-8,50,-8});
      rules[76] = new Rule(-8, new int[]{-8,51,-8});
      rules[77] = new Rule(-8, new int[]{-8,52,-8});
      rules[78] = new Rule(-8, new int[]{-8,53,-8,54,-8});
      rules[79] = new Rule(-8, new int[]{55,-8,56});
    }

    protected override void Initialize()
    {
	InitSpecialTokens((int)Tokens.error, (int)Tokens.EOF);
        InitStates(states);
        InitRules(rules);
	InitNonTerminals(nonTerms);
    }

    protected override void DoAction(int action)
    {
	switch (action)
	{
	  case 2: // root -> structs
{}
	    break;
	  case 3: // root -> error, ";"
{ main.Notifies.OutError(LocationStack [LocationStack.Depth-2],"A syntax error has been occurred.");yyerrok(); }
	    break;
	  case 4: // structs -> /* empty */
{}
	    break;
	  case 5: // structs -> structs, struct
{}
	    break;
	  case 6: // structs -> structs, typedef
{}
	    break;
	  case 7: // structs -> error, ";"
{ main.Notifies.OutError(LocationStack [LocationStack.Depth-2],"A syntax error has been occurred.");yyerrok(); }
	    break;
	  case 8: // typedef -> TYPEDEF, type, ID, ";"
{ main.AddType(ValueStack[ValueStack.Depth-2].str,ValueStack[ValueStack.Depth-3].typenode); }
	    break;
	  case 9: // struct -> struct0, ";"
{ CurrentSemanticValue.item = ValueStack[ValueStack.Depth-2].item; }
	    break;
	  case 10: // struct -> struct0, "[", expr, "]", ";"
{ ValueStack[ValueStack.Depth-5].item.ArrayCount = ValueStack[ValueStack.Depth-3].expr; CurrentSemanticValue.item = ValueStack[ValueStack.Depth-5].item; }
	    break;
	  case 11: // Anon@1 -> /* empty */
{
		main.CloseLastBits();
		SBStructure st = new SBStructure(main.Current,LocationStack[LocationStack.Depth-2].FilePath);
		st.Location = LocationStack[LocationStack.Depth-2];
		if(st.CompileScript() > 0)
		{
        		YYAbort();
    		}

		SBItem item = new SBItem(ValueStack[ValueStack.Depth-1].str,st,main.LastItem);
		item.Location = LocationStack[LocationStack.Depth-2];
		if(main.Current == null)
		{
		    if(!main.Add(ValueStack[ValueStack.Depth-1].str,st))
               	    {
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-2],"The structure '"+ValueStack[ValueStack.Depth-1].str+"' is defined redundantly.");
        		YYAbort();
     		    }
		    main.RootStructure = st;
		}
		else
		{
		    if(!main.Current.Add(ValueStack[ValueStack.Depth-1].str,item))
               	    {
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-2],"The variable '"+ValueStack[ValueStack.Depth-1].str+"' is defined redundantly.");
        		YYAbort();
     		    }
		}
		main.PushStruct(st);
		CurrentSemanticValue.item = item;
	    }
	    break;
	  case 12: // struct0 -> STRUCT, ID, Anon@1, "{", structctx, "}"
{
		main.PopStruct();
		CurrentSemanticValue.item = ValueStack[ValueStack.Depth-4].item;
		main.CloseLastBits();
	    }
	    break;
	  case 13: // structctx -> structitem
{
		main.RootStructure.HasItems = true;
	    }
	    break;
	  case 14: // structctx -> struct
{main.LastItem = ValueStack[ValueStack.Depth-1].item;}
	    break;
	  case 15: // structctx -> DEFAULTENCODING, encodings, ";"
{
		main.RootStructure.DefaultEncode = ValueStack[ValueStack.Depth-2].encode;
	    }
	    break;
	  case 16: // structctx -> MAXARRAYCOUNT, expr, ";"
{
		main.RootStructure.MaxBasicArrayCount = ValueStack[ValueStack.Depth-2].expr.Long;
	    }
	    break;
	  case 17: // structctx -> MAXARRAYSHOWCOUNT, expr, ";"
{
		main.RootStructure.MaxDispBasicArrayCount = ValueStack[ValueStack.Depth-2].expr.Long;
	    }
	    break;
	  case 18: // structctx -> MAXSTRUCTARRAYCOUNT, expr, ";"
{
		main.RootStructure.MaxStructureArrayCount = ValueStack[ValueStack.Depth-2].expr.Long;
	    }
	    break;
	  case 19: // structctx -> MAXSTRINGLEN, expr, ";"
{
		main.RootStructure.MaxStringLength = ValueStack[ValueStack.Depth-2].expr.Long;
	    }
	    break;
	  case 20: // structctx -> structctx, structitem
{ main.RootStructure.HasItems = true; }
	    break;
	  case 21: // structctx -> structctx, struct
{ main.LastItem = ValueStack[ValueStack.Depth-1].item; }
	    break;
	  case 22: // structctx -> structctx, DEFAULTENCODING, encodings, ";"
{
		if(main.RootStructure.HasItems)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-3],"The defaultEncoding statement sholud be defined before structure items.");
        		YYAbort();
		}
		main.RootStructure.DefaultEncode = ValueStack[ValueStack.Depth-2].encode;
	    }
	    break;
	  case 23: // structctx -> structctx, MAXARRAYCOUNT, expr, ";"
{
		if(main.RootStructure.HasItems)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-3],"The maxArrayShowCount statement sholud be defined before structure items.");
        		YYAbort();
		}
		main.RootStructure.MaxBasicArrayCount = ValueStack[ValueStack.Depth-2].expr.Long;
	    }
	    break;
	  case 24: // structctx -> structctx, MAXARRAYSHOWCOUNT, expr, ";"
{
		if(main.RootStructure.HasItems)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-3],"The maxArrayShowCount statement sholud be defined before structure items.");
        		YYAbort();
		}
		main.RootStructure.MaxDispBasicArrayCount = ValueStack[ValueStack.Depth-2].expr.Long;
	    }
	    break;
	  case 25: // structctx -> structctx, MAXSTRUCTARRAYCOUNT, expr, ";"
{
		if(main.RootStructure.HasItems)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-3],"The maxStructArrayCount statement sholud be defined before structure items.");
        		YYAbort();
		}
		main.RootStructure.MaxStructureArrayCount = ValueStack[ValueStack.Depth-2].expr.Long;
	    }
	    break;
	  case 26: // structctx -> structctx, MAXSTRINGLEN, expr, ";"
{
		if(main.RootStructure.HasItems)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-3],"The maxStringLength statement sholud be defined before structure items.");
        		YYAbort();
		}
		main.RootStructure.MaxStringLength = ValueStack[ValueStack.Depth-2].expr.Long;
	    }
	    break;
	  case 27: // structctx -> error, ";"
{ main.Notifies.OutError(LocationStack[LocationStack.Depth-2],"A syntax error has been occurred.");main.DeleteRoot();yyerrok(); }
	    break;
	  case 28: // structitem -> type, ID, ";"
{
		main.CloseLastBits();
		SBItem item = main.CreateSBItem(ValueStack[ValueStack.Depth-2].str,ValueStack[ValueStack.Depth-3].typenode,null);
		if(item == null){
			main.Notifies.OutError(LocationStack[LocationStack.Depth-3],"The bit count is overflow.");
        		YYAbort();
		}
		item.Location = LocationStack[LocationStack.Depth-3];
		main.LastItem = item;
		if(!main.Current.Add(ValueStack[ValueStack.Depth-2].str,item))
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-3],"The variable '"+ValueStack[ValueStack.Depth-2].str+"' is defined redundantly.");
        		yyerrok();
		}
		CurrentSemanticValue.item = item;
	    }
	    break;
	  case 29: // structitem -> type, ID, "[", expr, "]", ";"
{
		main.CloseLastBits();
		if(ValueStack[ValueStack.Depth-6].typenode.Type >= SBItem.Types.String8 && ValueStack[ValueStack.Depth-6].typenode.Type <= SBItem.Types.String8 + 3)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-6],"A syntax error has been occurred.");
        		yyerrok();
		}
		SBItem item = main.CreateSBItem(ValueStack[ValueStack.Depth-5].str,ValueStack[ValueStack.Depth-6].typenode,ValueStack[ValueStack.Depth-3].expr);
		if(item == null){
			main.Notifies.OutError(LocationStack[LocationStack.Depth-6],"The bit count is overflow.");
        		YYAbort();
		}
		item.Location = LocationStack[LocationStack.Depth-6];
		main.LastItem = item;
		if(!main.Current.Add(ValueStack[ValueStack.Depth-5].str,item))
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-6],"The variable '"+ValueStack[ValueStack.Depth-5].str+"' is defined redundantly.");
        		yyerrok();
		}
		CurrentSemanticValue.item = item;
	    }
	    break;
	  case 30: // structitem -> type, ID, ":", VALUE, ";"
{
		if(ValueStack[ValueStack.Depth-5].typenode.Type >= SBItem.Types.Float)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-5],"A syntax error has been occurred.");
        		YYAbort();
		}
		TypeNode tn = new TypeNode(SBItem.Types.Bits8 + (int)ValueStack[ValueStack.Depth-5].typenode.Type/2,(int)ValueStack[ValueStack.Depth-2].v);
		SBItem item = main.CreateSBItem(ValueStack[ValueStack.Depth-4].str,tn,null);
		if(item == null){
			main.Notifies.OutError(LocationStack[LocationStack.Depth-5],"The bit count is overflow.");
        		YYAbort();
		}
		item.Location = LocationStack[LocationStack.Depth-5];
		main.LastItem = item;
		if(!main.Current.Add(ValueStack[ValueStack.Depth-4].str,item))
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-5],"The variable '"+ValueStack[ValueStack.Depth-4].str+"' is defined redundantly.");
        		yyerrok();
		}
		CurrentSemanticValue.item = item;
	    }
	    break;
	  case 31: // structitem -> type, "_", ";"
{
		main.CloseLastBits();
		SBItem item = main.CreateSBItem("_",ValueStack[ValueStack.Depth-3].typenode,null);
		if(item == null){
			main.Notifies.OutError(LocationStack[LocationStack.Depth-3],"The bit count is overflow.");
        		YYAbort();
		}
		item.Location = LocationStack[LocationStack.Depth-3];
		main.LastItem = item;
		main.Current.Add("_",item);
		CurrentSemanticValue.item = item;
	    }
	    break;
	  case 32: // structitem -> type, "_", "[", expr, "]", ";"
{
		main.CloseLastBits();
		SBItem item = main.CreateSBItem("_",ValueStack[ValueStack.Depth-6].typenode,ValueStack[ValueStack.Depth-3].expr);
		if(item == null){
			main.Notifies.OutError(LocationStack[LocationStack.Depth-6],"The bit count is overflow.");
        		YYAbort();
		}
		item.Location = LocationStack[LocationStack.Depth-6];
		main.LastItem = item;
		main.Current.Add("_",item);
		CurrentSemanticValue.item = item;
	    }
	    break;
	  case 33: // structitem -> type, "_", ":", VALUE, ";"
{
		if(ValueStack[ValueStack.Depth-5].typenode.Type >= SBItem.Types.Float)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-5],"A syntax error has been occurred.");
        		YYAbort();
		}
		TypeNode ntn = new TypeNode(SBItem.Types.Bits8 + (int)ValueStack[ValueStack.Depth-5].typenode.Type/2,(int)ValueStack[ValueStack.Depth-2].v);
		SBItem nitem = main.CreateSBItem("_",ntn,null);
		if(nitem == null){
			main.Notifies.OutError(LocationStack[LocationStack.Depth-5],"The bit count is overflow.");
        		YYAbort();
		}
		nitem.Location = LocationStack[LocationStack.Depth-5];
		main.LastItem = nitem;
		main.Current.Add("_",nitem);
		CurrentSemanticValue.item = nitem;
	    }
	    break;
	  case 34: // structitem -> SCRIPT, "(", ID, ")", ";"
{
		main.CloseLastBits();
		scbscript.SValue sv = main.RootStructure.SearchFunction(ValueStack[ValueStack.Depth-3].str);
		if(sv == null)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-5],"No script function named '"+ValueStack[ValueStack.Depth-3].str+"' are found.");
			YYAbort();
		}
		SBItem item = new SBItem("_",SBItem.Types.Script,sv,main.LastItem);
		item.Location = LocationStack[LocationStack.Depth-5];
		main.LastItem = item;
		main.Current.Add("_",item);
		CurrentSemanticValue.item = item;
	    }
	    break;
	  case 35: // type -> INT8
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.Int8); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 36: // type -> UINT8
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.UInt8); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 37: // type -> INT16
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.Int16); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 38: // type -> UINT16
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.UInt16); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 39: // type -> INT32
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.Int32); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 40: // type -> UINT32
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.UInt32); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 41: // type -> INT64
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.Int64); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 42: // type -> UINT64
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.UInt64); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 43: // type -> FLOAT
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.Float); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 44: // type -> DOUBLE
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.Double); CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-1]; }
	    break;
	  case 45: // type -> STRING, "(", stringtype, ")"
{ ValueStack[ValueStack.Depth-2].typenode.Encode = main.RootStructure != null ? main.RootStructure.DefaultEncode : Encodings.ASCII; ValueStack[ValueStack.Depth-2].typenode.Location = LocationStack[LocationStack.Depth-4]; CurrentSemanticValue.typenode = ValueStack[ValueStack.Depth-2].typenode; }
	    break;
	  case 46: // type -> STRING, "(", stringtype, ":", encodings, ")"
{ ValueStack[ValueStack.Depth-4].typenode.Encode = ValueStack[ValueStack.Depth-2].encode; ValueStack[ValueStack.Depth-4].typenode.Location = LocationStack[LocationStack.Depth-6]; CurrentSemanticValue.typenode = ValueStack[ValueStack.Depth-4].typenode; }
	    break;
	  case 47: // type -> FUNCTION, "(", ID, ")"
{
		if(main.RootStructure == null)	{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-4],"Illegal typedef.");
        		YYAbort();
		}
		scbscript.SValue sv = main.RootStructure.SearchFunction(ValueStack[ValueStack.Depth-2].str);
		if(sv == null)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-4],"No script function named '"+ValueStack[ValueStack.Depth-2].str+"' are found.");
			YYAbort();
		}
		CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.Function,sv);
		CurrentSemanticValue.typenode.Location = LocationStack[LocationStack.Depth-4];
	    }
	    break;
	  case 48: // type -> TYPE
{ CurrentSemanticValue.typenode = ValueStack[ValueStack.Depth-1].typenode; }
	    break;
	  case 49: // stringtype -> HEAD8
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.String8,(IBValue)null); }
	    break;
	  case 50: // stringtype -> HEAD16
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.String16,(IBValue)null); }
	    break;
	  case 51: // stringtype -> HEAD32
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.String32,(IBValue)null); }
	    break;
	  case 52: // stringtype -> NULL
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.StringNull,(IBValue)null); }
	    break;
	  case 53: // stringtype -> FIX, "(", expr, ")"
{ CurrentSemanticValue.typenode = new TypeNode(SBItem.Types.StringFix,ValueStack[ValueStack.Depth-2].expr); }
	    break;
	  case 54: // encodings -> ASCII
{ CurrentSemanticValue.encode = Encodings.ASCII; }
	    break;
	  case 55: // encodings -> SJIS
{ CurrentSemanticValue.encode = Encodings.SJIS; }
	    break;
	  case 56: // encodings -> EUC
{ CurrentSemanticValue.encode = Encodings.EUC; }
	    break;
	  case 57: // encodings -> JIS
{ CurrentSemanticValue.encode = Encodings.JIS; }
	    break;
	  case 58: // encodings -> UTF8
{ CurrentSemanticValue.encode = Encodings.UTF8; }
	    break;
	  case 59: // encodings -> UNICODE
{ CurrentSemanticValue.encode = Encodings.Unicode; }
	    break;
	  case 60: // val -> VALUE
{
		CurrentSemanticValue.expr = new SBValue(ValueStack[ValueStack.Depth-1].v);
	    }
	    break;
	  case 61: // val -> ID
{
		if(main.Current == null)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-1],"No variables named '"+ValueStack[ValueStack.Depth-1].str+"' are found.");
        		main.DeleteRoot();
        		YYAbort();
		}
		CurrentSemanticValue.expr = main.Current.SearchItem(ValueStack[ValueStack.Depth-1].str);
		if(CurrentSemanticValue.expr == null)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-1],"No variables named '"+ValueStack[ValueStack.Depth-1].str+"' are found.");
        		main.DeleteRoot();
        		YYAbort();
		}
	    }
	    break;
	  case 62: // val -> SIZEOF, "(", ID, ")"
{
		if(main.Current == null)
		{
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-4],"No variables named '"+ValueStack[ValueStack.Depth-2].str+"' are found.");
        		main.DeleteRoot();
        		YYAbort();
		}
		SBItem sitem = main.Current.SearchItem(ValueStack[ValueStack.Depth-2].str);
		if(sitem == null)
		{
			CurrentSemanticValue.expr = null;
        		main.Notifies.OutError(LocationStack[LocationStack.Depth-4],"No variables named '"+ValueStack[ValueStack.Depth-2].str+"' are found.");
        		main.DeleteRoot();
        		YYAbort();
		}
		else
		{
        		Expression expr = new Expression(Expression.Type.Sizeof,sitem,null,null);
        		expr.Location = LocationStack[LocationStack.Depth-4];
			CurrentSemanticValue.expr = expr;
		}
	    }
	    break;
	  case 63: // expr -> val
{
		CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-1].expr;
	    }
	    break;
	  case 64: // expr -> MI, expr
{
		Expression expr = new Expression(Expression.Type.TMI,ValueStack[ValueStack.Depth-1].expr,null,null);
		expr.Location = LocationStack[LocationStack.Depth-2];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 65: // expr -> expr, MUL, expr
{
        	Expression expr = new Expression(Expression.Type.MUL,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 66: // expr -> expr, DIV, expr
{
        	Expression expr = new Expression(Expression.Type.DIV,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 67: // expr -> expr, MOD, expr
{
        	Expression expr = new Expression(Expression.Type.MOD,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 68: // expr -> expr, PL, expr
{
        	Expression expr = new Expression(Expression.Type.PL,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 69: // expr -> expr, MI, expr
{
        	Expression expr = new Expression(Expression.Type.MI,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 70: // expr -> expr, AND2, expr
{
        	Expression expr = new Expression(Expression.Type.AND2,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 71: // expr -> expr, OR2, expr
{
        	Expression expr = new Expression(Expression.Type.OR2,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 72: // expr -> expr, GT, expr
{
        	Expression expr = new Expression(Expression.Type.GT,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 73: // expr -> expr, GE, expr
{
        	Expression expr = new Expression(Expression.Type.GE,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 74: // expr -> expr, LT, expr
{
        	Expression expr = new Expression(Expression.Type.LT,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 75: // expr -> expr, LE, expr
{
        	Expression expr = new Expression(Expression.Type.LE,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 76: // expr -> expr, EQ, expr
{
        	Expression expr = new Expression(Expression.Type.EQ,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 77: // expr -> expr, NE, expr
{
        	Expression expr = new Expression(Expression.Type.NE,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr,null);
        	expr.Location = LocationStack[LocationStack.Depth-3];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 78: // expr -> expr, QUESTION, expr, ":", expr
{
        	Expression expr = new Expression(Expression.Type.Ternary,ValueStack[ValueStack.Depth-5].expr,ValueStack[ValueStack.Depth-3].expr,ValueStack[ValueStack.Depth-1].expr);
        	expr.Location = LocationStack[LocationStack.Depth-5];
		CurrentSemanticValue.expr = expr;
	    }
	    break;
	  case 79: // expr -> "(", expr, ")"
{CurrentSemanticValue.expr = ValueStack[ValueStack.Depth-2].expr;}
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


#pragma warning restore 162

    // lets gen parser known the error reporter instance;

    internal Parser(SBStructures main) : base(null)
    {
    	this.main = main;
    }
    
    internal bool Run(List<string> lines)
    {
    	scanner = new Scanner();
    	scanner.Main = main;
    	scanner.Parser = this;
    	scanner.SetSource(lines);
    	this.Scanner = scanner;
    	return Parse(); 
    }

    internal override string FilePath
    {
	get{return main.CurrentFilePath;}
    }
    
    private SBStructures main;
    internal Scanner scanner;

}
}
