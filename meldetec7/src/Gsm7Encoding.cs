/*
 * Converts text between Unicode characters and 7-bit character codes through fixed lookup tables,
 * and packs those codes into bytes or unpacks them again. DecodeGsmString and EncodeGsmString pick
 * a primary and an extension table from the alphabet number via SetTablePair. The escape character
 * 0x1B switches to the extension table for the single character that follows it. PackSeptets
 * stores each character's low 7 bits back to back in a buffer sized by GetPackedLength, and
 * UnpackSeptets reads them back; EncodeGsm7Bytes and DecodeGsm7Bytes wrap these two with hex
 * conversion from BinaryTextConverter. The static constructor builds the tables once and every
 * call shares them, so any write to a table changes all later conversions.
 */
#nullable enable
internal static class Gsm7Encoding
{
	/// <summary>
	/// Primary table for alphabet 16, with the 7-bit code as index and the character as value. It
	/// has 128 entries, so decoding turns codes of 128 and above into "?". Index 0 holds '@', which
	/// is why EncodeGsmString accepts a code of 0 only for this alphabet.
	/// </summary>
	internal static readonly char[] GsmDefaultTable;

	/// <summary>
	/// Extension table paired with GsmDefaultTable and read only for the character after an escape.
	/// A handful of indices hold a real character and the rest hold a space.
	/// </summary>
	internal static readonly char[] GsmExtensionTable;

	/// <summary>
	/// Primary table for alphabet 32, with 256 entries. Indices 32–126 and 161–255 hold the
	/// character with that same code point, 10 and 13 hold line feed and carriage return, and every
	/// other entry is '\0'.
	/// </summary>
	internal static readonly char[] Latin1Table;

	/// <summary>
	/// Extension table for alphabet 32. Its contents match GsmExtensionTable entry for entry, but
	/// it is a separate array.
	/// </summary>
	internal static readonly char[] Latin1ExtensionTable;

	/// <summary>
	/// Primary table for alphabet 64, with 256 entries. Indices 10, 13, 32–90, 95 and 97–122 hold
	/// the same-code-point character, a set of accented letters sits between 180 and 222, and the
	/// remaining entries are '\0'.
	/// </summary>
	internal static readonly char[] AsciiTable;

	/// <summary>
	/// Extension table for alphabet 64. Only indices 91–94, 101 and 123–126 are filled; every other
	/// entry is '\0'.
	/// </summary>
	internal static readonly char[] NationalTable;

	/// <summary>
	/// Runs once before first use and fills all six tables. The local array is reused, but each
	/// table gets a fresh allocation that is assigned to its field before the variable moves on, so
	/// no two fields share storage.
	/// </summary>
	static Gsm7Encoding()
	{
		char[] array = new char[128];
		array[0] = '@';
		array[1] = '£';
		array[2] = '$';
		array[3] = '¥';
		array[4] = 'è';
		array[5] = 'é';
		array[6] = 'ù';
		array[7] = 'ì';
		array[8] = 'ò';
		array[9] = 'Ç';
		array[10] = '\n';
		array[11] = 'Ø';
		array[12] = 'ø';
		array[13] = '\r';
		array[14] = 'Å';
		array[15] = 'å';
		array[16] = 'Δ';
		array[17] = '_';
		array[18] = 'Φ';
		array[19] = 'Γ';
		array[20] = 'Λ';
		array[21] = 'Ω';
		array[22] = 'Π';
		array[23] = 'Ψ';
		array[24] = 'Σ';
		array[25] = 'Θ';
		array[26] = 'Ξ';
		array[27] = ' ';
		array[28] = 'Æ';
		array[29] = 'æ';
		array[30] = 'ß';
		array[31] = 'É';
		array[32] = ' ';
		array[33] = '!';
		array[34] = '"';
		array[35] = '#';
		array[36] = '¤';
		array[37] = '%';
		array[38] = '&';
		array[39] = '\'';
		array[40] = '(';
		array[41] = ')';
		array[42] = '*';
		array[43] = '+';
		array[44] = ',';
		array[45] = '-';
		array[46] = '.';
		array[47] = '/';
		array[48] = '0';
		array[49] = '1';
		array[50] = '2';
		array[51] = '3';
		array[52] = '4';
		array[53] = '5';
		array[54] = '6';
		array[55] = '7';
		array[56] = '8';
		array[57] = '9';
		array[58] = ':';
		array[59] = ';';
		array[60] = '<';
		array[61] = '=';
		array[62] = '>';
		array[63] = '?';
		array[64] = '¡';
		array[65] = 'A';
		array[66] = 'B';
		array[67] = 'C';
		array[68] = 'D';
		array[69] = 'E';
		array[70] = 'F';
		array[71] = 'G';
		array[72] = 'H';
		array[73] = 'I';
		array[74] = 'J';
		array[75] = 'K';
		array[76] = 'L';
		array[77] = 'M';
		array[78] = 'N';
		array[79] = 'O';
		array[80] = 'P';
		array[81] = 'Q';
		array[82] = 'R';
		array[83] = 'S';
		array[84] = 'T';
		array[85] = 'U';
		array[86] = 'V';
		array[87] = 'W';
		array[88] = 'X';
		array[89] = 'Y';
		array[90] = 'Z';
		array[91] = 'Ä';
		array[92] = 'Ö';
		array[93] = 'Ñ';
		array[94] = 'Ü';
		array[95] = '§';
		array[96] = '¿';
		array[97] = 'a';
		array[98] = 'b';
		array[99] = 'c';
		array[100] = 'd';
		array[101] = 'e';
		array[102] = 'f';
		array[103] = 'g';
		array[104] = 'h';
		array[105] = 'i';
		array[106] = 'j';
		array[107] = 'k';
		array[108] = 'l';
		array[109] = 'm';
		array[110] = 'n';
		array[111] = 'o';
		array[112] = 'p';
		array[113] = 'q';
		array[114] = 'r';
		array[115] = 's';
		array[116] = 't';
		array[117] = 'u';
		array[118] = 'v';
		array[119] = 'w';
		array[120] = 'x';
		array[121] = 'y';
		array[122] = 'z';
		array[123] = 'ä';
		array[124] = 'ö';
		array[125] = 'ñ';
		array[126] = 'ü';
		array[127] = 'à';
		GsmDefaultTable = array;
		// A new 128-entry array is allocated here so GsmDefaultTable keeps its contents while the
		// extension table is filled.
		array = new char[128];
		array[0] = ' ';
		array[1] = ' ';
		array[2] = ' ';
		array[3] = ' ';
		array[4] = ' ';
		array[5] = ' ';
		array[6] = ' ';
		array[7] = ' ';
		array[8] = ' ';
		array[9] = ' ';
		array[10] = ' ';
		array[11] = ' ';
		array[12] = ' ';
		array[13] = ' ';
		array[14] = ' ';
		array[15] = ' ';
		array[16] = ' ';
		array[17] = ' ';
		array[18] = ' ';
		array[19] = ' ';
		array[20] = '^';
		array[21] = ' ';
		array[22] = ' ';
		array[23] = ' ';
		array[24] = ' ';
		array[25] = ' ';
		array[26] = ' ';
		array[27] = ' ';
		array[28] = ' ';
		array[29] = ' ';
		array[30] = ' ';
		array[31] = ' ';
		array[32] = ' ';
		array[33] = ' ';
		array[34] = ' ';
		array[35] = ' ';
		array[36] = ' ';
		array[37] = ' ';
		array[38] = ' ';
		array[39] = ' ';
		array[40] = '{';
		array[41] = '}';
		array[42] = ' ';
		array[43] = ' ';
		array[44] = ' ';
		array[45] = ' ';
		array[46] = ' ';
		array[47] = '\\';
		array[48] = ' ';
		array[49] = ' ';
		array[50] = ' ';
		array[51] = ' ';
		array[52] = ' ';
		array[53] = ' ';
		array[54] = ' ';
		array[55] = ' ';
		array[56] = ' ';
		array[57] = ' ';
		array[58] = ' ';
		array[59] = ' ';
		array[60] = '[';
		array[61] = '~';
		array[62] = ']';
		array[63] = ' ';
		array[64] = '|';
		array[65] = ' ';
		array[66] = ' ';
		array[67] = ' ';
		array[68] = ' ';
		array[69] = ' ';
		array[70] = ' ';
		array[71] = ' ';
		array[72] = ' ';
		array[73] = ' ';
		array[74] = ' ';
		array[75] = ' ';
		array[76] = ' ';
		array[77] = ' ';
		array[78] = ' ';
		array[79] = ' ';
		array[80] = ' ';
		array[81] = ' ';
		array[82] = ' ';
		array[83] = ' ';
		array[84] = ' ';
		array[85] = ' ';
		array[86] = ' ';
		array[87] = ' ';
		array[88] = ' ';
		array[89] = ' ';
		array[90] = ' ';
		array[91] = ' ';
		array[92] = ' ';
		array[93] = ' ';
		array[94] = ' ';
		array[95] = ' ';
		array[96] = ' ';
		array[97] = ' ';
		array[98] = ' ';
		array[99] = ' ';
		array[100] = ' ';
		array[101] = '€';
		array[102] = ' ';
		array[103] = ' ';
		array[104] = ' ';
		array[105] = ' ';
		array[106] = ' ';
		array[107] = ' ';
		array[108] = ' ';
		array[109] = ' ';
		array[110] = ' ';
		array[111] = ' ';
		array[112] = ' ';
		array[113] = ' ';
		array[114] = ' ';
		array[115] = ' ';
		array[116] = ' ';
		array[117] = ' ';
		array[118] = ' ';
		array[119] = ' ';
		array[120] = ' ';
		array[121] = ' ';
		array[122] = ' ';
		array[123] = ' ';
		array[124] = ' ';
		array[125] = ' ';
		array[126] = ' ';
		array[127] = ' ';
		GsmExtensionTable = array;
		// Latin1Table is 256 entries long, unlike the 128-entry GSM tables, so decoding accepts
		// codes up to 255 for alphabet 32.
		array = new char[256];
		array[0] = '\0';
		array[1] = '\0';
		array[2] = '\0';
		array[3] = '\0';
		array[4] = '\0';
		array[5] = '\0';
		array[6] = '\0';
		array[7] = '\0';
		array[8] = '\0';
		array[9] = '\0';
		array[10] = '\n';
		array[11] = '\0';
		array[12] = '\0';
		array[13] = '\r';
		array[14] = '\0';
		array[15] = '\0';
		array[16] = '\0';
		array[17] = '\0';
		array[18] = '\0';
		array[19] = '\0';
		array[20] = '\0';
		array[21] = '\0';
		array[22] = '\0';
		array[23] = '\0';
		array[24] = '\0';
		array[25] = '\0';
		array[26] = '\0';
		array[27] = '\0';
		array[28] = '\0';
		array[29] = '\0';
		array[30] = '\0';
		array[31] = '\0';
		array[32] = ' ';
		array[33] = '!';
		array[34] = '"';
		array[35] = '#';
		array[36] = '$';
		array[37] = '%';
		array[38] = '&';
		array[39] = '\'';
		array[40] = '(';
		array[41] = ')';
		array[42] = '*';
		array[43] = '+';
		array[44] = ',';
		array[45] = '-';
		array[46] = '.';
		array[47] = '/';
		array[48] = '0';
		array[49] = '1';
		array[50] = '2';
		array[51] = '3';
		array[52] = '4';
		array[53] = '5';
		array[54] = '6';
		array[55] = '7';
		array[56] = '8';
		array[57] = '9';
		array[58] = ':';
		array[59] = ';';
		array[60] = '<';
		array[61] = '=';
		array[62] = '>';
		array[63] = '?';
		array[64] = '@';
		array[65] = 'A';
		array[66] = 'B';
		array[67] = 'C';
		array[68] = 'D';
		array[69] = 'E';
		array[70] = 'F';
		array[71] = 'G';
		array[72] = 'H';
		array[73] = 'I';
		array[74] = 'J';
		array[75] = 'K';
		array[76] = 'L';
		array[77] = 'M';
		array[78] = 'N';
		array[79] = 'O';
		array[80] = 'P';
		array[81] = 'Q';
		array[82] = 'R';
		array[83] = 'S';
		array[84] = 'T';
		array[85] = 'U';
		array[86] = 'V';
		array[87] = 'W';
		array[88] = 'X';
		array[89] = 'Y';
		array[90] = 'Z';
		array[91] = '[';
		array[92] = '\\';
		array[93] = ']';
		array[94] = '^';
		array[95] = '_';
		array[96] = '`';
		array[97] = 'a';
		array[98] = 'b';
		array[99] = 'c';
		array[100] = 'd';
		array[101] = 'e';
		array[102] = 'f';
		array[103] = 'g';
		array[104] = 'h';
		array[105] = 'i';
		array[106] = 'j';
		array[107] = 'k';
		array[108] = 'l';
		array[109] = 'm';
		array[110] = 'n';
		array[111] = 'o';
		array[112] = 'p';
		array[113] = 'q';
		array[114] = 'r';
		array[115] = 's';
		array[116] = 't';
		array[117] = 'u';
		array[118] = 'v';
		array[119] = 'w';
		array[120] = 'x';
		array[121] = 'y';
		array[122] = 'z';
		array[123] = '{';
		array[124] = '|';
		array[125] = '}';
		array[126] = '~';
		array[127] = '\0';
		array[128] = '\0';
		array[129] = '\0';
		array[130] = '\0';
		array[131] = '\0';
		array[132] = '\0';
		array[133] = '\0';
		array[134] = '\0';
		array[135] = '\0';
		array[136] = '\0';
		array[137] = '\0';
		array[138] = '\0';
		array[139] = '\0';
		array[140] = '\0';
		array[141] = '\0';
		array[142] = '\0';
		array[143] = '\0';
		array[144] = '\0';
		array[145] = '\0';
		array[146] = '\0';
		array[147] = '\0';
		array[148] = '\0';
		array[149] = '\0';
		array[150] = '\0';
		array[151] = '\0';
		array[152] = '\0';
		array[153] = '\0';
		array[154] = '\0';
		array[155] = '\0';
		array[156] = '\0';
		array[157] = '\0';
		array[158] = '\0';
		array[159] = '\0';
		array[160] = '\0';
		array[161] = '¡';
		array[162] = '¢';
		array[163] = '£';
		array[164] = '¤';
		array[165] = '¥';
		array[166] = '¦';
		array[167] = '§';
		array[168] = '¨';
		array[169] = '©';
		array[170] = 'ª';
		array[171] = '«';
		array[172] = '¬';
		array[173] = '\u00AD';
		array[174] = '®';
		array[175] = '¯';
		array[176] = '°';
		array[177] = '±';
		array[178] = '²';
		array[179] = '³';
		array[180] = '´';
		array[181] = 'µ';
		array[182] = '¶';
		array[183] = '·';
		array[184] = '¸';
		array[185] = '¹';
		array[186] = 'º';
		array[187] = '»';
		array[188] = '¼';
		array[189] = '½';
		array[190] = '¾';
		array[191] = '¿';
		array[192] = 'À';
		array[193] = 'Á';
		array[194] = 'Â';
		array[195] = 'Ã';
		array[196] = 'Ä';
		array[197] = 'Å';
		array[198] = 'Æ';
		array[199] = 'Ç';
		array[200] = 'È';
		array[201] = 'É';
		array[202] = 'Ê';
		array[203] = 'Ë';
		array[204] = 'Ì';
		array[205] = 'Í';
		array[206] = 'Î';
		array[207] = 'Ï';
		array[208] = 'Ð';
		array[209] = 'Ñ';
		array[210] = 'Ò';
		array[211] = 'Ó';
		array[212] = 'Ô';
		array[213] = 'Õ';
		array[214] = 'Ö';
		array[215] = '×';
		array[216] = 'Ø';
		array[217] = 'Ù';
		array[218] = 'Ú';
		array[219] = 'Û';
		array[220] = 'Ü';
		array[221] = 'Ý';
		array[222] = 'Þ';
		array[223] = 'ß';
		array[224] = 'à';
		array[225] = 'á';
		array[226] = 'â';
		array[227] = 'ã';
		array[228] = 'ä';
		array[229] = 'å';
		array[230] = 'æ';
		array[231] = 'ç';
		array[232] = 'è';
		array[233] = 'é';
		array[234] = 'ê';
		array[235] = 'ë';
		array[236] = 'ì';
		array[237] = 'í';
		array[238] = 'î';
		array[239] = 'ï';
		array[240] = 'ð';
		array[241] = 'ñ';
		array[242] = 'ò';
		array[243] = 'ó';
		array[244] = 'ô';
		array[245] = 'õ';
		array[246] = 'ö';
		array[247] = '÷';
		array[248] = 'ø';
		array[249] = 'ù';
		array[250] = 'ú';
		array[251] = 'û';
		array[252] = 'ü';
		array[253] = 'ý';
		array[254] = 'þ';
		array[255] = 'ÿ';
		Latin1Table = array;
		array = new char[128];
		array[0] = ' ';
		array[1] = ' ';
		array[2] = ' ';
		array[3] = ' ';
		array[4] = ' ';
		array[5] = ' ';
		array[6] = ' ';
		array[7] = ' ';
		array[8] = ' ';
		array[9] = ' ';
		array[10] = ' ';
		array[11] = ' ';
		array[12] = ' ';
		array[13] = ' ';
		array[14] = ' ';
		array[15] = ' ';
		array[16] = ' ';
		array[17] = ' ';
		array[18] = ' ';
		array[19] = ' ';
		array[20] = '^';
		array[21] = ' ';
		array[22] = ' ';
		array[23] = ' ';
		array[24] = ' ';
		array[25] = ' ';
		array[26] = ' ';
		array[27] = ' ';
		array[28] = ' ';
		array[29] = ' ';
		array[30] = ' ';
		array[31] = ' ';
		array[32] = ' ';
		array[33] = ' ';
		array[34] = ' ';
		array[35] = ' ';
		array[36] = ' ';
		array[37] = ' ';
		array[38] = ' ';
		array[39] = ' ';
		array[40] = '{';
		array[41] = '}';
		array[42] = ' ';
		array[43] = ' ';
		array[44] = ' ';
		array[45] = ' ';
		array[46] = ' ';
		array[47] = '\\';
		array[48] = ' ';
		array[49] = ' ';
		array[50] = ' ';
		array[51] = ' ';
		array[52] = ' ';
		array[53] = ' ';
		array[54] = ' ';
		array[55] = ' ';
		array[56] = ' ';
		array[57] = ' ';
		array[58] = ' ';
		array[59] = ' ';
		array[60] = '[';
		array[61] = '~';
		array[62] = ']';
		array[63] = ' ';
		array[64] = '|';
		array[65] = ' ';
		array[66] = ' ';
		array[67] = ' ';
		array[68] = ' ';
		array[69] = ' ';
		array[70] = ' ';
		array[71] = ' ';
		array[72] = ' ';
		array[73] = ' ';
		array[74] = ' ';
		array[75] = ' ';
		array[76] = ' ';
		array[77] = ' ';
		array[78] = ' ';
		array[79] = ' ';
		array[80] = ' ';
		array[81] = ' ';
		array[82] = ' ';
		array[83] = ' ';
		array[84] = ' ';
		array[85] = ' ';
		array[86] = ' ';
		array[87] = ' ';
		array[88] = ' ';
		array[89] = ' ';
		array[90] = ' ';
		array[91] = ' ';
		array[92] = ' ';
		array[93] = ' ';
		array[94] = ' ';
		array[95] = ' ';
		array[96] = ' ';
		array[97] = ' ';
		array[98] = ' ';
		array[99] = ' ';
		array[100] = ' ';
		array[101] = '€';
		array[102] = ' ';
		array[103] = ' ';
		array[104] = ' ';
		array[105] = ' ';
		array[106] = ' ';
		array[107] = ' ';
		array[108] = ' ';
		array[109] = ' ';
		array[110] = ' ';
		array[111] = ' ';
		array[112] = ' ';
		array[113] = ' ';
		array[114] = ' ';
		array[115] = ' ';
		array[116] = ' ';
		array[117] = ' ';
		array[118] = ' ';
		array[119] = ' ';
		array[120] = ' ';
		array[121] = ' ';
		array[122] = ' ';
		array[123] = ' ';
		array[124] = ' ';
		array[125] = ' ';
		array[126] = ' ';
		array[127] = ' ';
		Latin1ExtensionTable = array;
		array = new char[256];
		array[0] = '\0';
		array[1] = '\0';
		array[2] = '\0';
		array[3] = '\0';
		array[4] = '\0';
		array[5] = '\0';
		array[6] = '\0';
		array[7] = '\0';
		array[8] = '\0';
		array[9] = '\0';
		array[10] = '\n';
		array[11] = '\0';
		array[12] = '\0';
		array[13] = '\r';
		array[14] = '\0';
		array[15] = '\0';
		array[16] = '\0';
		array[17] = '\0';
		array[18] = '\0';
		array[19] = '\0';
		array[20] = '\0';
		array[21] = '\0';
		array[22] = '\0';
		array[23] = '\0';
		array[24] = '\0';
		array[25] = '\0';
		array[26] = '\0';
		array[27] = '\0';
		array[28] = '\0';
		array[29] = '\0';
		array[30] = '\0';
		array[31] = '\0';
		array[32] = ' ';
		array[33] = '!';
		array[34] = '"';
		array[35] = '#';
		array[36] = '$';
		array[37] = '%';
		array[38] = '&';
		array[39] = '\'';
		array[40] = '(';
		array[41] = ')';
		array[42] = '*';
		array[43] = '+';
		array[44] = ',';
		array[45] = '-';
		array[46] = '.';
		array[47] = '/';
		array[48] = '0';
		array[49] = '1';
		array[50] = '2';
		array[51] = '3';
		array[52] = '4';
		array[53] = '5';
		array[54] = '6';
		array[55] = '7';
		array[56] = '8';
		array[57] = '9';
		array[58] = ':';
		array[59] = ';';
		array[60] = '<';
		array[61] = '=';
		array[62] = '>';
		array[63] = '?';
		array[64] = '@';
		array[65] = 'A';
		array[66] = 'B';
		array[67] = 'C';
		array[68] = 'D';
		array[69] = 'E';
		array[70] = 'F';
		array[71] = 'G';
		array[72] = 'H';
		array[73] = 'I';
		array[74] = 'J';
		array[75] = 'K';
		array[76] = 'L';
		array[77] = 'M';
		array[78] = 'N';
		array[79] = 'O';
		array[80] = 'P';
		array[81] = 'Q';
		array[82] = 'R';
		array[83] = 'S';
		array[84] = 'T';
		array[85] = 'U';
		array[86] = 'V';
		array[87] = 'W';
		array[88] = 'X';
		array[89] = 'Y';
		array[90] = 'Z';
		array[91] = '\0';
		array[92] = '\0';
		array[93] = '\0';
		array[94] = '\0';
		array[95] = '_';
		array[96] = '\0';
		array[97] = 'a';
		array[98] = 'b';
		array[99] = 'c';
		array[100] = 'd';
		array[101] = 'e';
		array[102] = 'f';
		array[103] = 'g';
		array[104] = 'h';
		array[105] = 'i';
		array[106] = 'j';
		array[107] = 'k';
		array[108] = 'l';
		array[109] = 'm';
		array[110] = 'n';
		array[111] = 'o';
		array[112] = 'p';
		array[113] = 'q';
		array[114] = 'r';
		array[115] = 's';
		array[116] = 't';
		array[117] = 'u';
		array[118] = 'v';
		array[119] = 'w';
		array[120] = 'x';
		array[121] = 'y';
		array[122] = 'z';
		array[123] = '\0';
		array[124] = '\0';
		array[125] = '\0';
		array[126] = '\0';
		array[127] = '\0';
		array[128] = '\0';
		array[129] = '\0';
		array[130] = '\0';
		array[131] = '\0';
		array[132] = '\0';
		array[133] = '\0';
		array[134] = '\0';
		array[135] = '\0';
		array[136] = '\0';
		array[137] = '\0';
		array[138] = '\0';
		array[139] = '\0';
		array[140] = '\0';
		array[141] = '\0';
		array[142] = '\0';
		array[143] = '\0';
		array[144] = '\0';
		array[145] = '\0';
		array[146] = '\0';
		array[147] = '\0';
		array[148] = '\0';
		array[149] = '\0';
		array[150] = '\0';
		array[151] = '\0';
		array[152] = '\0';
		array[153] = '\0';
		array[154] = '\0';
		array[155] = '\0';
		array[156] = '\0';
		array[157] = '\0';
		array[158] = '\0';
		array[159] = '\0';
		array[160] = '\0';
		array[161] = '\0';
		array[162] = '\0';
		array[163] = '\0';
		array[164] = '\0';
		array[165] = '\0';
		array[166] = '\0';
		array[167] = '\0';
		array[168] = '\0';
		array[169] = '\0';
		array[170] = '\0';
		array[171] = '\0';
		array[172] = '\0';
		array[173] = '\0';
		array[174] = '\0';
		array[175] = '\0';
		array[176] = '\0';
		array[177] = '\0';
		array[178] = '\0';
		array[179] = '\0';
		array[180] = 'Ç';
		array[181] = '\0';
		array[182] = 'Ñ';
		array[183] = 'ñ';
		array[184] = '¡';
		array[185] = '¿';
		array[186] = '¤';
		array[187] = '£';
		array[188] = '¥';
		array[189] = '§';
		array[190] = '\0';
		array[191] = '\0';
		array[192] = '\0';
		array[193] = '\0';
		array[194] = '\0';
		array[195] = '\0';
		array[196] = '\0';
		array[197] = 'é';
		array[198] = '\0';
		array[199] = '\0';
		array[200] = 'à';
		array[201] = 'è';
		array[202] = 'ò';
		array[203] = 'ù';
		array[204] = 'ä';
		array[205] = '\0';
		array[206] = 'ö';
		array[207] = 'ü';
		array[208] = 'Å';
		array[209] = '\0';
		array[210] = 'Ø';
		array[211] = 'Æ';
		array[212] = 'å';
		array[213] = '\0';
		array[214] = 'ø';
		array[215] = 'æ';
		array[216] = 'Ä';
		array[217] = 'ì';
		array[218] = 'Ö';
		array[219] = 'Ü';
		array[220] = 'É';
		array[221] = '\0';
		array[222] = 'ß';
		array[223] = '\0';
		array[224] = '\0';
		array[225] = '\0';
		array[226] = '\0';
		array[227] = '\0';
		array[228] = '\0';
		array[229] = '\0';
		array[230] = '\0';
		array[231] = '\0';
		array[232] = '\0';
		array[233] = '\0';
		array[234] = '\0';
		array[235] = '\0';
		array[236] = '\0';
		array[237] = '\0';
		array[238] = '\0';
		array[239] = '\0';
		array[240] = '\0';
		array[241] = '\0';
		array[242] = '\0';
		array[243] = '\0';
		array[244] = '\0';
		array[245] = '\0';
		array[246] = '\0';
		array[247] = '\0';
		array[248] = '\0';
		array[249] = '\0';
		array[250] = '\0';
		array[251] = '\0';
		array[252] = '\0';
		array[253] = '\0';
		array[254] = '\0';
		array[255] = '\0';
		AsciiTable = array;
		array = new char[256];
		array[0] = '\0';
		array[1] = '\0';
		array[2] = '\0';
		array[3] = '\0';
		array[4] = '\0';
		array[5] = '\0';
		array[6] = '\0';
		array[7] = '\0';
		array[8] = '\0';
		array[9] = '\0';
		array[10] = '\0';
		array[11] = '\0';
		array[12] = '\0';
		array[13] = '\0';
		array[14] = '\0';
		array[15] = '\0';
		array[16] = '\0';
		array[17] = '\0';
		array[18] = '\0';
		array[19] = '\0';
		array[20] = '\0';
		array[21] = '\0';
		array[22] = '\0';
		array[23] = '\0';
		array[24] = '\0';
		array[25] = '\0';
		array[26] = '\0';
		array[27] = '\0';
		array[28] = '\0';
		array[29] = '\0';
		array[30] = '\0';
		array[31] = '\0';
		array[32] = '\0';
		array[33] = '\0';
		array[34] = '\0';
		array[35] = '\0';
		array[36] = '\0';
		array[37] = '\0';
		array[38] = '\0';
		array[39] = '\0';
		array[40] = '\0';
		array[41] = '\0';
		array[42] = '\0';
		array[43] = '\0';
		array[44] = '\0';
		array[45] = '\0';
		array[46] = '\0';
		array[47] = '\0';
		array[48] = '\0';
		array[49] = '\0';
		array[50] = '\0';
		array[51] = '\0';
		array[52] = '\0';
		array[53] = '\0';
		array[54] = '\0';
		array[55] = '\0';
		array[56] = '\0';
		array[57] = '\0';
		array[58] = '\0';
		array[59] = '\0';
		array[60] = '\0';
		array[61] = '\0';
		array[62] = '\0';
		array[63] = '\0';
		array[64] = '\0';
		array[65] = '\0';
		array[66] = '\0';
		array[67] = '\0';
		array[68] = '\0';
		array[69] = '\0';
		array[70] = '\0';
		array[71] = '\0';
		array[72] = '\0';
		array[73] = '\0';
		array[74] = '\0';
		array[75] = '\0';
		array[76] = '\0';
		array[77] = '\0';
		array[78] = '\0';
		array[79] = '\0';
		array[80] = '\0';
		array[81] = '\0';
		array[82] = '\0';
		array[83] = '\0';
		array[84] = '\0';
		array[85] = '\0';
		array[86] = '\0';
		array[87] = '\0';
		array[88] = '\0';
		array[89] = '\0';
		array[90] = '\0';
		array[91] = '[';
		array[92] = '\\';
		array[93] = ']';
		array[94] = '^';
		array[95] = '\0';
		array[96] = '\0';
		array[97] = '\0';
		array[98] = '\0';
		array[99] = '\0';
		array[100] = '\0';
		array[101] = '€';
		array[102] = '\0';
		array[103] = '\0';
		array[104] = '\0';
		array[105] = '\0';
		array[106] = '\0';
		array[107] = '\0';
		array[108] = '\0';
		array[109] = '\0';
		array[110] = '\0';
		array[111] = '\0';
		array[112] = '\0';
		array[113] = '\0';
		array[114] = '\0';
		array[115] = '\0';
		array[116] = '\0';
		array[117] = '\0';
		array[118] = '\0';
		array[119] = '\0';
		array[120] = '\0';
		array[121] = '\0';
		array[122] = '\0';
		array[123] = '{';
		array[124] = '|';
		array[125] = '}';
		array[126] = '~';
		array[127] = '\0';
		array[128] = '\0';
		array[129] = '\0';
		array[130] = '\0';
		array[131] = '\0';
		array[132] = '\0';
		array[133] = '\0';
		array[134] = '\0';
		array[135] = '\0';
		array[136] = '\0';
		array[137] = '\0';
		array[138] = '\0';
		array[139] = '\0';
		array[140] = '\0';
		array[141] = '\0';
		array[142] = '\0';
		array[143] = '\0';
		array[144] = '\0';
		array[145] = '\0';
		array[146] = '\0';
		array[147] = '\0';
		array[148] = '\0';
		array[149] = '\0';
		array[150] = '\0';
		array[151] = '\0';
		array[152] = '\0';
		array[153] = '\0';
		array[154] = '\0';
		array[155] = '\0';
		array[156] = '\0';
		array[157] = '\0';
		array[158] = '\0';
		array[159] = '\0';
		array[160] = '\0';
		array[161] = '\0';
		array[162] = '\0';
		array[163] = '\0';
		array[164] = '\0';
		array[165] = '\0';
		array[166] = '\0';
		array[167] = '\0';
		array[168] = '\0';
		array[169] = '\0';
		array[170] = '\0';
		array[171] = '\0';
		array[172] = '\0';
		array[173] = '\0';
		array[174] = '\0';
		array[175] = '\0';
		array[176] = '\0';
		array[177] = '\0';
		array[178] = '\0';
		array[179] = '\0';
		array[180] = '\0';
		array[181] = '\0';
		array[182] = '\0';
		array[183] = '\0';
		array[184] = '\0';
		array[185] = '\0';
		array[186] = '\0';
		array[187] = '\0';
		array[188] = '\0';
		array[189] = '\0';
		array[190] = '\0';
		array[191] = '\0';
		array[192] = '\0';
		array[193] = '\0';
		array[194] = '\0';
		array[195] = '\0';
		array[196] = '\0';
		array[197] = '\0';
		array[198] = '\0';
		array[199] = '\0';
		array[200] = '\0';
		array[201] = '\0';
		array[202] = '\0';
		array[203] = '\0';
		array[204] = '\0';
		array[205] = '\0';
		array[206] = '\0';
		array[207] = '\0';
		array[208] = '\0';
		array[209] = '\0';
		array[210] = '\0';
		array[211] = '\0';
		array[212] = '\0';
		array[213] = '\0';
		array[214] = '\0';
		array[215] = '\0';
		array[216] = '\0';
		array[217] = '\0';
		array[218] = '\0';
		array[219] = '\0';
		array[220] = '\0';
		array[221] = '\0';
		array[222] = '\0';
		array[223] = '\0';
		array[224] = '\0';
		array[225] = '\0';
		array[226] = '\0';
		array[227] = '\0';
		array[228] = '\0';
		array[229] = '\0';
		array[230] = '\0';
		array[231] = '\0';
		array[232] = '\0';
		array[233] = '\0';
		array[234] = '\0';
		array[235] = '\0';
		array[236] = '\0';
		array[237] = '\0';
		array[238] = '\0';
		array[239] = '\0';
		array[240] = '\0';
		array[241] = '\0';
		array[242] = '\0';
		array[243] = '\0';
		array[244] = '\0';
		array[245] = '\0';
		array[246] = '\0';
		array[247] = '\0';
		array[248] = '\0';
		array[249] = '\0';
		array[250] = '\0';
		array[251] = '\0';
		array[252] = '\0';
		array[253] = '\0';
		array[254] = '\0';
		array[255] = '\0';
		NationalTable = array;
	}

	/// <summary>
	/// Puts the primary table in slot 0 and the extension table in slot 1, allocating the two-slot
	/// array when it is null. The slot number is the tableIndex that the decode and encode loops
	/// use: 0 normally, 1 after an escape. It always returns true, and the callers ignore the
	/// result.
	/// </summary>
	private static bool SetTablePair(ref char[][]? tables, char[] primary, char[] extension)
	{
		if (tables == null)
		{
			tables = new char[2][];
		}
		tables[0] = primary;
		tables[1] = extension;
		return true;
	}

	/// <summary>
	/// Reads each character of text as a code and replaces it with the character at that index of
	/// the selected table. Escapes only change which table the next character is read from.
	/// </summary>
	public static string DecodeGsmString(string? text, int alphabet, GsmOptions options)
	{
		char[][]? tables = null;
		switch (alphabet)
		{
		case 16:
			SetTablePair(ref tables, GsmDefaultTable, GsmExtensionTable);
			break;
		case 32:
			SetTablePair(ref tables, Latin1Table, Latin1ExtensionTable);
			break;
		case 64:
			SetTablePair(ref tables, AsciiTable, NationalTable);
			break;
		}
		int maxEscapes;
		// maxEscapes caps how far tableIndex can rise. GsmOptions.None gives 0, so every character
		// is read from the primary table; Extended and any other value give 1.
		switch (options)
		{
		case GsmOptions.None:
			maxEscapes = 0;
			break;
		case GsmOptions.Extended:
			maxEscapes = 1;
			break;
		default:
			maxEscapes = 1;
			break;
		}
		int tableIndex = 0;
		string result = string.Empty;
		int length;
		if (text != null)
		{
			length = text.Length;
		}
		else
		{
			length = 0;
		}
		// position counts from 1, and length is raised by one so that the do-while stops right
		// after the last character. Null or empty text skips the loop and returns an empty string.
		int position = 1;
		if (position <= length)
		{
			length++;
			do
			{
				char c = text![position - 1];
				// An escape with room left only raises tableIndex and adds nothing to the output.
				// An escape arriving when tableIndex already equals maxEscapes is skipped
				// entirely. With None every escape vanishes; with Extended, a second escape in a
				// row is dropped and the extension table stays selected.
				if (c == '\u001b' && tableIndex < maxEscapes)
				{
					tableIndex++;
				}
				else if (!(c == '\u001b' && tableIndex == maxEscapes))
				{
					// Codes past the table's end become "?" instead of raising an index error. For
					// example, with alphabet 16, 'È' (code 200) is past the 128-entry table and
					// yields "?".
					if ((ushort)c < tables![tableIndex].Length)
					{
						result += tables[tableIndex][c].ToString();
					}
					else
					{
						result += "?";
					}
					// After every non-escape character the primary table is selected again, so one
					// escape affects exactly one following character.
					if (tableIndex > 0)
					{
						tableIndex = 0;
					}
				}
				position++;
			}
			while (position != length);
		}
		return result;
	}

	/// <summary>
	/// For each character, looks up its index in the primary table and then, if allowed, in the
	/// extension table. It emits that index as a character, preceded by one escape when the
	/// extension table supplied it; a character found in neither table becomes "?".
	/// </summary>
	public static string EncodeGsmString(string? text, int alphabet, GsmOptions options)
	{
		char[][]? tables = null;
		switch (alphabet)
		{
		case 16:
			SetTablePair(ref tables, GsmDefaultTable, GsmExtensionTable);
			break;
		case 32:
			SetTablePair(ref tables, Latin1Table, Latin1ExtensionTable);
			break;
		case 64:
			SetTablePair(ref tables, AsciiTable, NationalTable);
			break;
		}
		int maxEscapes;
		switch (options)
		{
		case GsmOptions.None:
			maxEscapes = 0;
			break;
		case GsmOptions.Extended:
			maxEscapes = 1;
			break;
		default:
			maxEscapes = 1;
			break;
		}
		// found is passed by reference to FindCharIndex, which resets it on every call, so it
		// always reflects the latest search only.
		bool found = false;
		string result = string.Empty;
		int length = ((text == null) ? 0 : text.Length);
		int position = 1;
		if (position <= length)
		{
			length++;
			do
			{
				// tableIndex restarts at 0 for every character, so the primary table is always
				// tried before the extension table.
				int tableIndex = 0;
				char c = text![position - 1];
				char code;
				// With maxEscapes 0 only table 0 is searched. With 1, table 1 is searched when
				// table 0 misses. Either way tableIndex ends one past the last table searched, and
				// this keeps the index within the two slots.
				do
				{
					code = FindCharIndex(tableIndex, c, ref found, tables!);
					tableIndex++;
					if (found || tableIndex > maxEscapes)
					{
						break;
					}
				}
				while (!found);
				// A code of 0 is only accepted for alphabet 16, where index 0 is the real
				// character '@'. In the other primary tables index 0 holds '\0'.
				if (found && (code != 0 || alphabet == 16))
				{
					// The loop writes escapeCount + 1 escapes. A hit in table 0 leaves tableIndex
					// at 1, giving -1 and no escape; a hit in table 1 leaves tableIndex at 2,
					// giving 0 and exactly one escape.
					int escapeCount = tableIndex - 2;
					int i = 0;
					if (i <= escapeCount)
					{
						escapeCount++;
						do
						{
							result += "\u001b";
							i++;
						}
						while (i != escapeCount);
					}
					result = result + code.ToString();
				}
				else
				{
					// The character was found in neither searched table, or only at code 0 outside
					// alphabet 16.
					result += "?";
				}
				position++;
			}
			while (position != length);
		}
		return result;
	}

	/// <summary>
	/// Packs the low 7 bits of each character into consecutive bits of a byte array, starting shift
	/// bits into the first byte. length receives the character count, and null or empty text
	/// returns null.
	/// </summary>
	public static byte[]? PackSeptets(string? text, ref int length, int shift, GsmOptions options)
	{
		length = ((text != null) ? text.Length : 0);
		byte[]? packed = null;
		// The buffer is sized by GetPackedLength. For example, 8 characters at shift 0 need 56
		// bits, which is 7 bytes; 3 characters at shift 1 need 22 bits, which is 3 bytes.
		ConversionHelpers.ResizeBuffer(ref packed, GetPackedLength(text, shift));
		int byteIndex = 0;
		int position = 1;
		int bitShift = shift;
		// The OR steps below assume each byte starts at zero. Byte 0 is cleared here when a bit
		// offset is used.
		if (shift != 0)
		{
			packed![0] = 0;
		}
		// The length check comes after the buffer is requested, so empty input still goes through
		// ResizeBuffer before null is returned.
		if ((text != null ? text.Length : 0) == 0)
		{
			packed = null;
			return null;
		}
		while (true)
		{
			// backShift is how far right the septet must move so that its bits past bit 7 land at
			// the bottom of the next byte.
			int backShift = 8 - bitShift;
			// Only the low 7 bits of each character are stored, so a character above 127 loses its
			// high bits.
			int septet = text![position - 1] & 0x7F;
			// Bits shifted beyond bit 7 are cut off by the byte cast; the next line carries them
			// into the following byte.
			packed![byteIndex] |= (byte)(septet << bitShift);
			// This guard keeps the spill write inside the buffer. The buffer holds every packed
			// bit, so any spill the guard skips is zero.
			if (byteIndex < packed.Length - 1)
			{
				packed[byteIndex + 1] |= (byte)(septet >> backShift);
			}
			// bitShift runs 0, 7, 6, 5, 4, 3, 2, 1, 0 and repeats. byteIndex stays put only when
			// the new shift is 7: a septet placed at bit 0 fills bits 0–6, so the next septet
			// begins at bit 7 of the same byte.
			bitShift = (bitShift + 7) % 8;
			position++;
			if (bitShift != 7)
			{
				byteIndex++;
			}
			if (position > ((text != null) ? text.Length : 0))
			{
				break;
			}
		}
		return packed;
	}

	/// <summary>
	/// Reverses PackSeptets for data packed from bit 0. It shifts each byte right and pulls the
	/// following byte's low bits up, so the low 7 bits of the current byte form the next character.
	/// </summary>
	public static string? UnpackSeptets(byte[]? data, int length, GsmOptions options)
	{
		int byteIndex = 0;
		int bitShift = 7;
		string result = string.Empty;
		int count = (data != null) ? data.Length : 0;
		// Data shorter than two bytes returns null unless length is 1. The first character is
		// always bits 0–6 of byte 0.
		if (count - 1 > 0 || length == 1)
		{
			char value = (char)(data![byteIndex] & 0x7F);
			result += value.ToString();
		}
		else
		{
			return null;
		}
		// The loop rewrites bytes in place, so it works on a copy and leaves the caller's array
		// unchanged.
		data = (byte[])data.Clone();
		do
		{
			int backShift = 8 - bitShift;
			// With bitShift 7 on byte 0, the result is bit 7 of byte 0 followed by bits 0–5 of
			// byte 1, which is the second septet.
			data[byteIndex] = (byte)((uint)data[byteIndex] >> bitShift);
			if (byteIndex < data.Length - 1)
			{
				data[byteIndex] |= (byte)(data[byteIndex + 1] << backShift);
			}
			// On the last byte, a shift above 1 leaves fewer than 7 bits, too few for a whole
			// septet, so decoding stops there.
			if (byteIndex == data.Length - 1 && bitShift > 1)
			{
				break;
			}
			// When the step just done used shift 0, the new shift is 7 and byteIndex does not
			// advance, because bit 7 of that byte begins the next septet. That step's byte is
			// unchanged, since the next byte shifted left by 8 is cut to zero.
			bitShift = (bitShift + 7) % 8;
			char value2 = (char)(data[byteIndex] & 0x7F);
			result += value2.ToString();
			if (bitShift != 7)
			{
				byteIndex++;
			}
		}
		while (byteIndex <= data.Length - 1);
		// result always holds at least the first character, so this index is valid. Example: 7
		// characters pack into 7 bytes, and the 7 spare bits come back as an eighth character, so
		// the result can be longer than length. A trailing carriage return is dropped; otherwise
		// the result and length go to ConversionHelpers.TrimToLength.
		if (result[result.Length - 1] == '\r')
		{
			result = result.Remove(result.Length - 1, 1);
		}
		else
		{
			ConversionHelpers.TrimToLength(ref result, length);
		}
		return result;
	}

	/// <summary>
	/// Turns hex text into characters with BinaryTextConverter.HexToChars, then packs them starting
	/// at bit 0. length receives the character count that PackSeptets reports.
	/// </summary>
	public static byte[]? EncodeGsm7Bytes(string hex, ref int length, GsmOptions options)
	{
		return PackSeptets(BinaryTextConverter.HexToChars(hex), ref length, 0, GsmOptions.Extended);
	}

	/// <summary>
	/// Mirrors EncodeGsm7Bytes: unpacks the septets, then turns the characters back into hex text
	/// with BinaryTextConverter.CharsToHex.
	/// </summary>
	public static string DecodeGsm7Bytes(byte[] data, int length, GsmOptions options)
	{
		return BinaryTextConverter.CharsToHex(UnpackSeptets(data, length, GsmOptions.Extended)!);
	}

	/// <summary>
	/// Returns the index of c in tables[tableIndex] as a character and sets found. On a miss it
	/// returns '\0' with found false.
	/// </summary>
	private static char FindCharIndex(int tableIndex, char c, ref bool found, char[][] tables)
	{
		found = false;
		char result;
		// A space always gets code 32 without a search, in whichever table is asked.
		// EncodeGsmString therefore never escapes a space, and the repeated space entries
		// (GsmDefaultTable 27 and 32, and the filler entries of the extension tables) never decide
		// its code.
		if (c == ' ')
		{
			result = ' ';
			found = true;
			return result;
		}
		result = '\0';
		int lowest = 0;
		// The search runs from the highest index down to 0, so a character stored at several
		// indices gets the highest one. A null table starts at -1 and is not searched.
		int index = ((tables[tableIndex] != null) ? tables[tableIndex].Length : 0) - 1;
		if (index >= lowest)
		{
			// lowest becomes -1 as the stop value, so that index 0 is still compared.
			lowest--;
			do
			{
				if (tables[tableIndex][index] == c)
				{
					result = (char)index;
					found = true;
					break;
				}
				index--;
			}
			while (index != lowest);
		}
		return result;
	}

	/// <summary>
	/// Returns the bytes needed for the text's septets plus shift leading bits, rounded up.
	/// Example: 10 characters at shift 0 need 70 bits, which is 8 bytes with 6 bits left over, so 9
	/// bytes. Null text with shift 1 needs 1 byte.
	/// </summary>
	private static int GetPackedLength(string? text, int shift)
	{
		int count = ((text?.Length ?? 0) * 7 + shift) / 8;
		if (((text?.Length ?? 0) * 7 + shift) % 8 != 0)
		{
			count++;
		}
		return count;
	}
}
