/*
 * Builds and parses framed text packets for an SMS link. Each packet starts with byte 2, then a
 * two-digit operation code and a packet number, then tab-terminated "field:value" entries; most
 * written packets end with a two-hex-digit checksum and byte 3. Writers clear Buffer and append
 * through the PacketBase helpers in wire order, so ComputeChecksum must run after the last field
 * and before the end byte. Readers call ReadHeader to put a cursor after the header, then loop on
 * ReadField, keeping the fields they know. Receive fills Buffer from the socket, and
 * GetRecordKind, Relay and the response readers inspect that Buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;



/// <summary>
/// Overrides Receive, GetRecordKind, OnPrepare, Relay, ReadSessionResponse, ReadResponse and
/// ResetState from PacketBase and keeps the base behaviour of the other hooks.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
internal sealed class CimdPacket : PacketBase
{
    /// <summary>
    /// Within this class only ReadResponse assigns it, from field 60; it keeps its previous value
    /// when a reply has no such field.
    /// </summary>
    protected internal System.DateTime Timestamp;
    /// <summary>
    /// The base constructor stores the socket in Link.
    /// </summary>
    protected internal CimdPacket(ClientSocket socket) : base(socket)
    {
    }
    /// <summary>
    /// Index-aligned with GsmEscapes: the character at each index is written as the escape at the
    /// same index. Entries 52 to 59 repeat characters already listed earlier, so EscapeGsm never
    /// emits their escapes, while UnescapeGsm still accepts them.
    /// </summary>
    internal static readonly char[] GsmCharset = new char[] {'|', '^', '€', '{', '}', '[', ']', '~', '\\', '_', '£', '@', 'Ä', 'Ö', 'Ñ', 'Ü', '§', 'ä', 'ö', 'ñ', 'ü', 'ß', 'Δ', 'Φ', 'Γ', 'Λ', 'Ω', 'Π', 'Ψ', 'Σ', 'Θ', 'Ξ', '"', '¥', 'è', 'é', 'ù', 'ì', 'ò', 'Ç', 'Ø', 'ø', 'Å', 'å', (char)(27), 'Æ', 'æ', 'É', '¤', '¡', '¿', 'à', 'ä', 'ö', 'å', 'ü', 'Ä', 'Ö', 'Å', 'Ü'};
    /// <summary>
    /// Must stay the same length as GsmCharset. An escape that begins another one must come after
    /// it, as "_XX" at index 44 follows every longer "_XX..." entry, because UnescapeGsm takes the
    /// first match in table order.
    /// </summary>
    internal static readonly string[] GsmEscapes = new string[]{"_XX_!!", "_XX_gl", "_XXe", "_XX(", "_XX)", "_XX<", "_XX>", "_XX=", "_XX/", "_--", "_L-", "_Oa", "_A\"", "_O\"", "_N~", "_U\"", "_so", "_a\"", "_o\"", "_n~", "_u\"", "_ss", "_gd", "_gf", "_gg", "_gl", "_go", "_gp", "_gi", "_gs", "_gt", "_gx", "_qq", "_Y-", "_e`", "_e'", "_u`", "_i`", "_o`", "_C,", "_O/", "_o/", "_A*", "_a*", "_XX", "_AE", "_ae", "_E'", "_ox", "_!!", "_??", "_a`", "{", "|", "}", "~", "[", "\\", "]", "^"};
    /// <summary>
    /// Adds every byte now in Buffer, including the start byte and all fields, and keeps the low
    /// eight bits; a null or empty Buffer gives 0. Example: bytes 2, '0' (48) and '1' (49) sum to
    /// 99, hex 63. Writers call it before appending the checksum text and byte 3, so neither of
    /// those is part of the sum.
    /// </summary>
    protected internal int ComputeChecksum()
    {
        int index;
        int result = 0;
        int last = (Buffer != null ? Buffer.Length : 0) - 1;
        for (index = 0; index <= last; index++)
        {
            last++;
            try
            {
                result += Buffer[index];
            }
            finally
            {
                last--;
            }
        }
        // The mask keeps the result in 0 to 255 so it fits two hex digits; a sum of 0x1A5 becomes
        // 0xA5.
        return result & 0xff;
    }
    /// <summary>
    /// Reads a twelve-digit YYMMDDhhmmss text in two-digit groups at 1-based positions 1, 3, 5, 7,
    /// 9 and 11. The year is 2000 plus the first group, and milliseconds are 0. An empty text gives
    /// DateTime.MinValue. Whenever ReadTwoDigits yields 0 for the month or day group, the DateTime
    /// constructor throws ArgumentOutOfRangeException.
    /// </summary>
    protected internal System.DateTime ParseTimestamp(string text)
    {
        return(text == "" ? System.DateTime.MinValue : new System.DateTime(2000 + ReadTwoDigits(1, text), ReadTwoDigits(3, text), ReadTwoDigits(5, text), ReadTwoDigits(7, text), ReadTwoDigits(9, text), ReadTwoDigits(11, text), ((int)0)));
    }
    /// <summary>
    /// Turns a relative period code into a DateTime offset from a fixed base date, not from now, so
    /// a caller wanting a span must subtract that base. Codes up to 143 give (code+1)×5 minutes
    /// (143 gives 720). Codes 144 to 167 add 30-minute steps to 720 (167 gives 1440). Codes 168 to
    /// 196 give code−166 days (168 gives 2). Higher codes give (code−192) weeks (197 gives 35
    /// days).
    /// </summary>
    protected internal System.DateTime ParseRelativePeriod(string text)
    {
        int value = ConversionHelpers.ParseIntOrDefault(text, 0);
        System.DateTime start = new System.DateTime(2000, 1, 1);
        return value <= 143 ? start.AddMinutes((value + 1) * 5) : value <= 167 ? start.AddMinutes(720 + (value - 143) * 30) : value <= 196 ? start.AddDays(value - 166) : start.AddDays((value - 192) * 7);
    }
    /// <summary>
    /// Inverse of ParseTimestamp: year modulo 100, month, day, hour, minute and second, two digits
    /// each. The century and milliseconds are dropped, so only years 2000 to 2099 round-trip.
    /// </summary>
    protected internal string FormatTimestamp(System.DateTime date)
    {
        string result = "";
        int part;
        part = (date.Year % 100);
        result = result + part.ToString("00");
        part = date.Month;
        result = result + part.ToString("00");
        part = date.Day;
        result = result + part.ToString("00");
        part = date.Hour;
        result = result + part.ToString("00");
        part = date.Minute;
        result = result + part.ToString("00");
        part = date.Second;
        return (result + part.ToString("00"));
    }
    /// <summary>
    /// Writes "oo:nnn" plus a tab, with the operation padded to two digits and the packet number to
    /// three; operation 3 with number 7 gives "03:007". D3 only sets a minimum width, so numbers
    /// above 999 get more digits. ReadHeader reads exactly two operation characters, so operations
    /// must stay within 0 to 99.
    /// </summary>
    protected internal void WriteNumberPair(int operation, int number)
    {
        WriteAscii(operation.ToString("D2"));
        WriteAscii(":");
        WriteAscii(number.ToString("D3"));
        WriteSingleByte(9);
    }
    /// <summary>
    /// Appends one field as "fff:value" plus a tab, with the tag padded to three digits; field 21
    /// with "123" gives "021:123". The value must not contain a tab, because ReadField ends values
    /// there. Through WriteAscii, non-ASCII characters become '?' and a null value writes only tag
    /// and colon.
    /// </summary>
    protected internal void WriteTaggedString(int field, string value)
    {
        WriteAscii(field.ToString("D3"));
        WriteAscii(":");
        WriteAscii(value);
        WriteSingleByte(9);
    }
    protected internal void WriteTextField(int field, string value)
    {
        WriteTaggedString(field, value);
    }
    /// <summary>
    /// The number is written as text produced by ConversionHelpers.ToText.
    /// </summary>
    protected internal void WriteIntField(int field, int value)
    {
        WriteTaggedString(field, ConversionHelpers.ToText(value));
    }
    /// <summary>
    /// Parses the header from the start of Buffer. It skips the start byte, reads two characters as
    /// the operation, skips the separator and reads up to the next tab as the packet number, each
    /// parsed with fallback -1. On return, position points just past that tab, where ReadField
    /// begins. Every reader in this class calls it first for that reason, some only to move the
    /// cursor.
    /// </summary>
    protected internal void ReadHeader(ref int position, ref int operation, ref int packetNumber)
    {
        position = 0;
        ReadSingleByte(ref position);
        string text = ReadString(ref position, 2);
        operation = ConversionHelpers.ParseIntOrDefault(text, -1);
        ReadSingleByte(ref position);
        text = ReadStringUntil(ref position, '\t');
        packetNumber = ConversionHelpers.ParseIntOrDefault(text, -1);
    }
    /// <summary>
    /// Reads one "field:value" entry at position. The text before the next ':' becomes the field
    /// number. When that yields -1, the method returns false without touching value, which ends
    /// each caller's loop. Otherwise the value runs to the next tab or the end of Buffer, and
    /// position moves past that tab for the next call. Values may therefore contain ':' but not a
    /// tab.
    /// </summary>
    protected internal bool ReadField(ref int position, ref int field, ref string value)
    {
        string text = ReadStringUntil(ref position, ':');
        field = ConversionHelpers.ParseIntOrDefault(text, -1);
        bool found = !(field == -1);
        if (found)
        {
            int end;
            for (end = position; end < (Buffer != null ? Buffer.Length : 0); end++)
            {
                if (Buffer[end] == 9)
                {
                    break;
                }
            }
            value = ReadString(ref position, end - position);
            position++;
        }
        return found;
    }
    /// <summary>
    /// Replaces each character found in GsmCharset with the escape at the first matching index and
    /// copies all other characters unchanged. A null or empty input gives "". Because '_' and the
    /// characters of the one-character escapes are in GsmCharset too, they are always replaced, so
    /// a plain one in the input is not mistaken for an escape when UnescapeGsm reads the result.
    /// </summary>
    protected internal string EscapeGsm(string text)
    {
        int position, index;
        bool found;
        string result = "";
        int length = (text != null) ? text.Length : 0;
        for (position = 1; position <= length; position++)
        {
            length++;
            try
            {
                found = false;
                int last = (GsmCharset != null ? GsmCharset.Length : 0) - 1;
                for (index = 0; index <= last; index++)
                {
                    last++;
                    try
                    {
                        if (text[position - 1] == GsmCharset[index])
                        {
                            result += GsmEscapes[index];
                            found = true;
                            break;
                        }
                    }
                    finally
                    {
                        last--;
                    }
                }
                if (!found)
                {
                    result += new string(text[position - 1], 1);
                }
            }
            finally
            {
                length--;
            }
        }
        return result;
    }
    /// <summary>
    /// Scans left to right and, at each position, tries the escapes in table order. The first
    /// escape that matches there is replaced by the GsmCharset character at the same index and
    /// skipped over; otherwise the character is copied. Example: "A_ssB" becomes "AßB", since "_ss"
    /// matches at index 21.
    /// </summary>
    protected internal string UnescapeGsm(string text)
    {
        int position, index;
        string result = "";
        int last = (GsmEscapes != null ? GsmEscapes.Length : 0) - 1;
        for (position = 0; position < text.Length; position++)
        {
            for (index = 0; index <= last; index++)
            {
                if (string.CompareOrdinal(text, position, GsmEscapes[index], 0, GsmEscapes[index].Length) == 0)
                {
                    break;
                }
            }
            // The inner loop leaves index at last + 1 when no escape matched.
            if (index <= last)
            {
                result += new string(GsmCharset[index], 1);
                // Minus one because the loop increment supplies the final step past the escape.
                position += GsmEscapes[index].Length - 1;
            }
            else
            {
                result += new string(text[position], 1);
            }
        }
        return result;
    }
    /// <summary>
    /// Reads one byte at a time into a 1024-byte Buffer. Bytes before the first byte 2 are
    /// discarded, each overwriting Buffer[0]. From there every byte is stored until byte 3 has been
    /// stored, and Buffer is then cut to that length, so it holds both framing bytes. Returns false
    /// on a socket error, a read of zero or fewer bytes, or 1024 bytes without byte 3, leaving
    /// Buffer at full size.
    /// </summary>
    protected internal override bool Receive(ClientSocket socket)
    {
        byte[] one = default(byte[]);
        int length, received;
        bool result = false;
        // Link is set before reading because errors are queried through Link while bytes come from
        // socket.
        Link = socket;
        ConversionHelpers.ResizeBuffer(ref Buffer, 1024);
        ConversionHelpers.ResizeBuffer(ref one, 1);
        length = 0;
        do
        {
            received = socket.ReceiveBytes(ref one, 1, System.Net.Sockets.SocketFlags.None);
            Buffer[0] = one[0];
            if (Link.GetLastError() != 0)
            {
                return result;
            }
            if (received <= 0)
            {
                return result;
            }
        }
        while (Buffer[0] != 2);
        // Keeps the start byte at index 0, which ReadHeader skips.
        length++;
        do
        {
            // Checked before each read so that the write at index length always stays inside
            // Buffer.
            if (length >= Buffer.Length)
            {
                return result;
            }
            received = socket.ReceiveBytes(ref one, 1, System.Net.Sockets.SocketFlags.None);
            Buffer[length] = one[0];
            if (Link.GetLastError() != 0)
                return result;
            if (received <= 0)
                return result;
            length++;
        }
        while (Buffer[length - 1] != 3);
        ConversionHelpers.ResizeBuffer(ref Buffer, length);
        return true;
    }
    /// <summary>
    /// Maps the header's operation code to a MessageType. Both 70 and 73 give DeliverResponse, and
    /// any other code, including the -1 fallback from an unreadable header, gives Unknown.
    /// </summary>
    protected internal override MessageType GetRecordKind()
    {
        int position = default(int), operation = default(int), packetNumber = default(int);
        ReadHeader(ref position, ref operation, ref packetNumber);
        MessageType result = operation == 1 ? MessageType.Login : operation == 2 ? MessageType.Logout : operation == 3 ? MessageType.Submit : operation == 51 ? MessageType.LoginResponse : operation == 52 ? MessageType.LogoutResponse : operation == 53 ? MessageType.SubmitResponse : operation == 55 ? MessageType.DeliveryRequestResponse : operation == 20 ? MessageType.Deliver : operation == 23 ? MessageType.StatusReport : operation == 40 ? MessageType.KeepAlive : operation == 70 ? MessageType.DeliverResponse : operation == 73 ? MessageType.DeliverResponse : operation == 90 ? MessageType.KeepAliveResponse : operation == 98 ? MessageType.GenericError : operation == 99 ? MessageType.Nack : MessageType.Unknown;
        return result;
    }
    /// <summary>
    /// Parses the header again on each call; in the default unchecked context a -1 fallback becomes
    /// uint.MaxValue.
    /// </summary>
    protected internal uint ReadSequenceNumber()
    {
        int position = default(int), operation = default(int), packetNumber = default(int);
        ReadHeader(ref position, ref operation, ref packetNumber);
        return (uint)packetNumber;
    }
    protected internal uint GetSequenceNumber()
    {
        return ReadSequenceNumber();
    }
    protected internal override void OnPrepare()
    {
    }
    /// <summary>
    /// Writes the header, then the bytes decoded from the hex text data, then byte 3, with no
    /// checksum. data supplies everything between header and end byte.
    /// </summary>
    protected internal void WriteRequest(int packetNumber, int operation, string data)
    {
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteNumberPair(operation, packetNumber);
        WriteBytes(BinaryTextConverter.HexToBytes(data));
        WriteSingleByte(3);
    }
    /// <summary>
    /// Reads the operation and packet number from the header of Buffer.
    /// </summary>
    protected internal void ParseHeader(ref int packetNumber, ref int operation, ref string data)
    {
        int position = default(int);
        ReadHeader(ref position, ref operation, ref packetNumber);
    }
    /// <summary>
    /// Builds a login packet, operation 1, with the user id in field 10 and the password in field
    /// 11, the layout ReadCredentials reads back.
    /// </summary>
    protected internal void WriteCredentials(uint packetNumber, string userId, string password)
    {
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteNumberPair(1, (int)packetNumber);
        WriteTextField(10, userId);
        WriteTextField(11, password);
        // The checksum covers the start byte through the last field's tab and is written through
        // ToHexText with width 2, before the end byte.
        WriteAscii(ConversionHelpers.ToHexText(ComputeChecksum(), 2));
        WriteSingleByte(3);
    }
    /// <summary>
    /// Sets userId from field 10 and password from field 11. A missing field leaves the caller's
    /// value unchanged, a repeated one keeps the last, and other fields are ignored.
    /// </summary>
    protected internal void ReadCredentials(ref string userId, ref string password)
    {
        int position = default(int), field = default(int), packetNumber = default(int);
        ReadHeader(ref position, ref field, ref packetNumber);
        string value = default(string);
        for (; ReadField(ref position, ref field, ref value); )
        {
            switch (field)
            {
                case 10:
                    {
                        userId = value;
                        break;
                    }
                case 11:
                    {
                        password = value;
                        break;
                    }
            }
        }
    }
    /// <summary>
    /// Builds the operation 51 reply. Fields 900 (code) and 901 (text) are added only for a nonzero
    /// code, so a reply without them reads as Status 0 in ReadSessionResponse.
    /// </summary>
    protected internal void WriteLoginResponse(uint packetNumber, uint errorCode, string errorText)
    {
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteNumberPair(51, (int)packetNumber);
        if (errorCode != 0)
        {
            WriteIntField(900, (int)errorCode);
            WriteTextField(901, errorText);
        }
        WriteAscii(ConversionHelpers.ToHexText(ComputeChecksum(), 2));
        WriteSingleByte(3);
    }
    /// <summary>
    /// Builds a submit packet, operation 3. The destination goes in field 21. A coding value is
    /// built from coding and the class flags in options, and the text goes in field 33 or 34.
    /// Optional fields follow: 32 udh, 56 status report request, 64 tariff class and 65 service
    /// description. The checksum and end byte come last.
    /// </summary>
    protected internal void WriteSmsMessage(uint packetNumber, string destination, string originator, string text, DataCoding coding, string udh, int options, string tariffClass, string serviceDescription, string extendedParameters)
    {
        byte dcs;
        MessageBuilder parameters = new MessageBuilder(extendedParameters);
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteNumberPair(3, (int)packetNumber);
        WriteTextField(21, destination);
        // A non-empty originator goes in field 27 when it has characters other than digits and
        // '+', and in field 23 otherwise. An empty originator has no such characters, so it
        // reaches the else branch, where the "" check skips it.
        if (HasNonNumericChars(originator))
        {
            if (originator != "")
            {
                WriteTextField(27, originator);
            }
        }
        else
        {
            if (originator != "")
            {
                WriteTextField(23, originator);
            }
        }
        dcs = 0;
        // Any coding not listed leaves dcs at 0.
        switch (coding)
        {
            case DataCoding.Default:
                {
                    dcs = 0;
                    break;
                }
            case DataCoding.Binary:
                {
                    dcs = 4;
                    break;
                }
            case DataCoding.Unicode:
                {
                    dcs = 8;
                    break;
                }
            case DataCoding.Latin1:
                {
                    dcs = 3;
                    break;
                }
            case DataCoding.Cyrillic:
                {
                    dcs = 6;
                    break;
                }
            case DataCoding.Hebrew:
                {
                    dcs = 7;
                    break;
                }
            case DataCoding.BinaryClass1:
                {
                    dcs = 245;
                    break;
                }
        }
        // Class flags are ORed onto the coding value, and their values share bits, so combinations
        // merge. Binary (4) with Class1 gives 4|241 = 245, the same as BinaryClass1; Class1 with
        // Class2 gives 243, the same as Class3; Unicode (8) with ClassPresent gives 24.
        if (HasFlag(options, PacketFlags.ClassPresent))
        {
            dcs |= 16;
        }
        if (HasFlag(options, PacketFlags.Class0))
        {
            dcs |= 240;
        }
        if (HasFlag(options, PacketFlags.Class1))
        {
            dcs |= 241;
        }
        if (HasFlag(options, PacketFlags.Class2))
        {
            dcs |= 242;
        }
        if (HasFlag(options, PacketFlags.Class3))
        {
            dcs |= 243;
        }
        // Default coding with no class flag gives 0, so field 30 is left out and ReadSmsMessage
        // then treats the text as Default.
        if (dcs != 0)
        {
            WriteIntField(30, dcs);
        }
        if (udh != "")
        {
            WriteTextField(32, udh);
        }
        // Default text is escaped into field 33. Binary and BinaryClass1 text is written to field
        // 34 as given, and Unicode through Utf16ToHex. Every other coding goes through
        // GetCp1252Bytes and BytesToHex.
        if (coding == DataCoding.Default)
        {
            WriteTextField(33, EscapeGsm(text));
        }
        else
        {
            if (coding == DataCoding.Binary)
            {
                WriteTextField(34, text);
            }
            else
            {
                if (coding == DataCoding.Unicode)
                {
                    WriteTextField(34, BinaryTextConverter.Utf16ToHex(text));
                }
                else
                {
                    if (coding == DataCoding.BinaryClass1)
                    {
                        WriteTextField(34, text);
                    }
                    else
                    {
                        WriteTextField(34, BinaryTextConverter.BytesToHex(BinaryTextConverter.GetCp1252Bytes(text)));
                    }
                }
            }
        }
        // Field 56 always carries 63 here; ReadSmsMessage only checks that the field is present.
        if (HasFlag(options, PacketFlags.StatusReportRequest))
        {
            WriteIntField(56, 63);
        }
        if (tariffClass != "")
        {
            WriteTextField(64, tariffClass);
        }
        if (serviceDescription != "")
        {
            WriteTextField(65, serviceDescription);
        }
        WriteAscii(ConversionHelpers.ToHexText(ComputeChecksum(), 2));
        WriteSingleByte(3);
    }
    /// <summary>
    /// Parses a submit packet. flags, udh and both times are reset first, so absent fields give 0,
    /// "" and the current time; destination and originator keep the caller's values when absent.
    /// Fields 50 and 53 go through ParseRelativePeriod, and 51 and 54 through ParseTimestamp, each
    /// also setting its flag. Field 56 sets StatusReportRequest.
    /// </summary>
    protected internal void ReadSmsMessage(ref string destination, ref string originator, ref string text, ref DataCoding coding, ref string udh, ref int flags, ref System.DateTime deliveryTime, ref System.DateTime validityPeriod, ref string extendedParameters)
    {
        int position = default(int), field = default(int), packetNumber = default(int);
        string value = default(string), rawText = default(string);
        int dcs = 0;
        flags = 0;
        udh = "";
        validityPeriod = System.DateTime.Now;
        deliveryTime = System.DateTime.Now;
        ReadHeader(ref position, ref field, ref packetNumber);
        for (; ReadField(ref position, ref field, ref value); )
        {
            switch (field)
            {
                case 32:
                    {
                        udh = value;
                        break;
                    }
                case 33:
                    {
                        coding = DataCoding.Default;
                        rawText = UnescapeGsm(value);
                        break;
                    }
                case 34:
                    {
                        coding = DataCoding.Binary;
                        rawText = value;
                        break;
                    }
                case 50:
                    {
                        validityPeriod = ParseRelativePeriod(value);
                        AddFlag(ref flags, PacketFlags.ValidityRelative);
                        break;
                    }
                case 51:
                    {
                        validityPeriod = ParseTimestamp(value);
                        AddFlag(ref flags, PacketFlags.ValidityAbsolute);
                        break;
                    }
                case 53:
                    {
                        deliveryTime = ParseRelativePeriod(value);
                        AddFlag(ref flags, PacketFlags.DeliveryTimeRelative);
                        break;
                    }
                case 54:
                    {
                        deliveryTime = ParseTimestamp(value);
                        AddFlag(ref flags, PacketFlags.DeliveryTimeAbsolute);
                        break;
                    }
                case 56:
                    {
                        AddFlag(ref flags, PacketFlags.StatusReportRequest);
                        break;
                    }
                // Fields 23 and 27 both set originator, so whichever appears later in the packet
                // wins.
                default:
                    {
                        switch (field)
                        {
                            case 21:
                                {
                                    destination = value;
                                    break;
                                }
                            case 23:
                                {
                                    originator = value;
                                    break;
                                }
                            case 27:
                                {
                                    originator = value;
                                    break;
                                }
                            case 30:
                                {
                                    dcs = ConversionHelpers.ParseIntOrDefault(value, -1);
                                    break;
                                }
                        }
                        break;
                    }
            }
        }
        // A nonzero coding value overrides the coding set from field 33 or 34 using bits 2 and 3:
        // 0 gives Default, 1 Binary, 2 Unicode, and 3 keeps the earlier coding. Example: 8 gives
        // (8>>2)&3 = 2, Unicode, so rawText is decoded from hex. Without field 30, dcs stays 0 and
        // the coding is forced to Default, even for field 34 text.
        if (dcs != 0)
        {
            switch (dcs >> 2 & 3)
            {
                case 0:
                    {
                        coding = DataCoding.Default;
                        break;
                    }
                case 1:
                    {
                        coding = DataCoding.Binary;
                        break;
                    }
                case 2:
                    {
                        coding = DataCoding.Unicode;
                        break;
                    }
            }
            if (coding == DataCoding.Unicode)
            {
                text = BinaryTextConverter.HexToUtf16Text(rawText);
            }
            else
            {
                text = rawText;
            }
        }
        else
        {
            coding = DataCoding.Default;
            text = rawText;
        }
        // Class flags are read back from the same value. For 245, 245&16 = 16 gives ClassPresent,
        // 245&243 = 241 gives Class1, and (245>>2)&3 = 1 gave Binary above.
        if ((dcs & 16) == 16)
        {
            AddFlag(ref flags, PacketFlags.ClassPresent);
        }
        if ((dcs & 243) == 240)
        {
            AddFlag(ref flags, PacketFlags.Class0);
        }
        if ((dcs & 243) == 241)
        {
            AddFlag(ref flags, PacketFlags.Class1);
        }
        if ((dcs & 243) == 242)
        {
            AddFlag(ref flags, PacketFlags.Class2);
        }
        if ((dcs & 243) == 243)
        {
            AddFlag(ref flags, PacketFlags.Class3);
        }
    }
    /// <summary>
    /// Builds the operation 53 reply with destination (21) and a twelve-digit timestamp (60).
    /// Fields 900 and 901 are added only for a nonzero code. ReadSubmitResponse and ReadResponse
    /// read these fields back.
    /// </summary>
    protected internal void WriteSubmitResponse(uint packetNumber, string destination, System.DateTime timestamp, uint errorCode, string errorText)
    {
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteNumberPair(53, (int)packetNumber);
        WriteTextField(21, destination);
        WriteTextField(60, FormatTimestamp(timestamp));
        if (errorCode != 0)
        {
            WriteIntField(900, (int)errorCode);
            WriteTextField(901, errorText);
        }
        WriteAscii(ConversionHelpers.ToHexText(ComputeChecksum(), 2));
        WriteSingleByte(3);
    }
    /// <summary>
    /// errorCode is reset to 0 so a reply without field 900 reads as success. destination,
    /// timestamp and errorText keep the caller's values when their fields are absent.
    /// </summary>
    protected internal void ReadSubmitResponse(ref string destination, ref System.DateTime timestamp, ref uint errorCode, ref string errorText)
    {
        errorCode = 0;
        int position = default(int), field = default(int), packetNumber = default(int);
        ReadHeader(ref position, ref field, ref packetNumber);
        string value = default(string);
        for (; ReadField(ref position, ref field, ref value); )
        {
            switch (field)
            {
                case 21:
                    {
                        destination = value;
                        break;
                    }
                case 60:
                    {
                        timestamp = ParseTimestamp(value);
                        break;
                    }
                case 900:
                    {
                        errorCode = (uint)ConversionHelpers.ParseIntOrDefault(value, 0);
                        break;
                    }
                case 901:
                    {
                        errorText = value;
                        break;
                    }
            }
        }
    }
    /// <summary>
    /// Builds a deliver packet, operation 20, with the same originator, udh, coding-value and text
    /// rules as WriteSmsMessage. It has no status report, tariff or service fields and always adds
    /// the timestamp in field 60, the layout ReadDeliverMessage reads.
    /// </summary>
    protected internal void WriteDeliverMessage(uint packetNumber, string destination, string originator, string text, DataCoding coding, string udh, int options, System.DateTime timestamp, string extendedParameters)
    {
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteNumberPair(20, (int)packetNumber);
        WriteTextField(21, destination);
        if (HasNonNumericChars(originator))
        {
            if (originator != "")
            {
                WriteTextField(27, originator);
            }
        }
        else
        {
            if (originator != "")
            {
                WriteTextField(23, originator);
            }
        }
        byte dcs;
        dcs = 0;
        switch (coding)
        {
            case DataCoding.Default:
                {
                    dcs = 0;
                    break;
                }
            case DataCoding.Binary:
                {
                    dcs = 4;
                    break;
                }
            case DataCoding.Unicode:
                {
                    dcs = 8;
                    break;
                }
            case DataCoding.Latin1:
                {
                    dcs = 3;
                    break;
                }
            case DataCoding.Cyrillic:
                {
                    dcs = 6;
                    break;
                }
            case DataCoding.Hebrew:
                {
                    dcs = 7;
                    break;
                }
            case DataCoding.BinaryClass1:
                {
                    dcs = 245;
                    break;
                }
        }
        if (HasFlag(options, PacketFlags.ClassPresent))
        {
            dcs |= 16;
        }
        if (HasFlag(options, PacketFlags.Class0))
        {
            dcs |= 240;
        }
        if (HasFlag(options, PacketFlags.Class1))
        {
            dcs |= 241;
        }
        if (HasFlag(options, PacketFlags.Class2))
        {
            dcs |= 242;
        }
        if (HasFlag(options, PacketFlags.Class3))
        {
            dcs |= 243;
        }
        if (dcs != 0)
        {
            WriteIntField(30, dcs);
        }
        if (udh != "")
        {
            WriteTextField(32, udh);
        }
        if (coding == DataCoding.Default)
        {
            WriteTextField(33, EscapeGsm(text));
        }
        else
        {
            if (coding == DataCoding.Binary)
            {
                WriteTextField(34, text);
            }
            else
            {
                if (coding == DataCoding.Unicode)
                {
                    WriteTextField(34, BinaryTextConverter.Utf16ToHex(text));
                }
                else
                {
                    if (coding == DataCoding.BinaryClass1)
                    {
                        WriteTextField(34, text);
                    }
                    else
                    {
                        WriteTextField(34, BinaryTextConverter.BytesToHex(BinaryTextConverter.GetCp1252Bytes(text)));
                    }
                }
            }
        }
        WriteTextField(60, FormatTimestamp(timestamp));
        WriteAscii(ConversionHelpers.ToHexText(ComputeChecksum(), 2));
        WriteSingleByte(3);
    }
    /// <summary>
    /// Builds operation 23 with destination (21), timestamp (60), status (61), status error (62)
    /// and discharge time (63), all written as text. ReadStatusReport reads the same fields.
    /// </summary>
    protected internal void WriteStatusReport(uint packetNumber, System.DateTime timestamp, string destination, int status, int statusError, System.DateTime dischargeTime, string extendedParameters)
    {
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteNumberPair(23, (int)packetNumber);
        WriteTextField(21, destination);
        WriteTextField(60, FormatTimestamp(timestamp));
        WriteTextField(61, ConversionHelpers.ToText(status));
        WriteTextField(62, ConversionHelpers.ToText(statusError));
        WriteTextField(63, FormatTimestamp(dischargeTime));
        WriteAscii(ConversionHelpers.ToHexText(ComputeChecksum(), 2));
        WriteSingleByte(3);
    }
    /// <summary>
    /// Operation 40 with no fields, only header, checksum and end byte; Relay answers it with
    /// operation 90.
    /// </summary>
    protected internal void WriteAlive(uint packetNumber)
    {
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteNumberPair(40, (int)packetNumber);
        WriteAscii(ConversionHelpers.ToHexText(ComputeChecksum(), 2));
        WriteSingleByte(3);
    }
    /// <summary>
    /// Builds a bare reply to request in this packet's own Buffer. Operations below 50 are answered
    /// with the code plus 50, others are echoed, and the packet number is kept; no fields are
    /// added. Example: operation 3 with number 12 yields operation 53 with number 12. The cast
    /// throws InvalidCastException if request is not a CimdPacket.
    /// </summary>
    protected internal override void Relay(PacketBase request)
    {
        int position = default(int), operation = default(int), packetNumber = default(int);
        ((CimdPacket)request).ReadHeader(ref position, ref operation, ref packetNumber);
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        if (operation < 50)
        {
            WriteNumberPair(operation + 50, packetNumber);
        }
        else
        {
            WriteNumberPair(operation, packetNumber);
        }
        WriteAscii(ConversionHelpers.ToHexText(ComputeChecksum(), 2));
        WriteSingleByte(3);
    }
    /// <summary>
    /// Parses a deliver packet. dcs starts at -1 rather than 0, so the coding from field 33 or 34
    /// stands when field 30 is absent; when it is present, bits 2 and 3 choose the coding as in
    /// ReadSmsMessage. udh and extendedParameters default to "", and field 26 becomes "cimd2.imsi="
    /// followed by its value.
    /// </summary>
    protected internal void ReadDeliverMessage(ref string destination, ref string originator, ref string text, ref DataCoding coding, ref string udh, ref System.DateTime timestamp, ref string extendedParameters)
    {
        int position = default(int), field = default(int), packetNumber = default(int);
        string value = default(string), rawText = default(string);
        ReadHeader(ref position, ref field, ref packetNumber);
        int dcs = -1;
        udh = "";
        extendedParameters = "";
        for (; ReadField(ref position, ref field, ref value); )
        {
            switch (field)
            {
                case 32:
                    {
                        udh = value;
                        break;
                    }
                case 33:
                    {
                        coding = DataCoding.Default;
                        rawText = UnescapeGsm(value);
                        break;
                    }
                case 34:
                    {
                        coding = DataCoding.Binary;
                        rawText = value;
                        break;
                    }
                case 60:
                    {
                        timestamp = ParseTimestamp(value);
                        break;
                    }
                default:
                    {
                        switch (field)
                        {
                            case 21:
                                {
                                    destination = value;
                                    break;
                                }
                            case 23:
                                {
                                    originator = value;
                                    break;
                                }
                            case 26:
                                {
                                    extendedParameters = "cimd2.imsi=" + value;
                                    break;
                                }
                            case 30:
                                {
                                    dcs = ConversionHelpers.ParseIntOrDefault(value, -1);
                                    break;
                                }
                        }
                        break;
                    }
            }
        }
        if (dcs != -1)
        {
            switch (dcs >> 2 & 3)
            {
                case 0:
                    {
                        coding = DataCoding.Default;
                        break;
                    }
                case 1:
                    {
                        coding = DataCoding.Binary;
                        break;
                    }
                case 2:
                    {
                        coding = DataCoding.Unicode;
                        break;
                    }
            }
        }
        // Only Unicode text is decoded from hex; field 33 text already had its escapes undone
        // while the fields were read.
        if (coding == DataCoding.Unicode)
        {
            text = BinaryTextConverter.HexToUtf16Text(rawText);
        }
        else
        {
            text = rawText;
        }
    }
    /// <summary>
    /// statusError starts at -1, so a report without field 62 reads as -1. The other outputs keep
    /// the caller's values when their fields are absent.
    /// </summary>
    protected internal void ReadStatusReport(ref System.DateTime timestamp, ref string destination, ref int status, ref int statusError, ref System.DateTime dischargeTime)
    {
        statusError = -1;
        int position = default(int), field = default(int), packetNumber = default(int);
        ReadHeader(ref position, ref field, ref packetNumber);
        string value = default(string);
        for (; ReadField(ref position, ref field, ref value); )
        {
            switch (field)
            {
                case 21:
                    {
                        destination = value;
                        break;
                    }
                case 60:
                    {
                        timestamp = ParseTimestamp(value);
                        break;
                    }
                case 61:
                    {
                        status = ConversionHelpers.ParseIntOrDefault(value, -1);
                        break;
                    }
                case 62:
                    {
                        statusError = ConversionHelpers.ParseIntOrDefault(value, -1);
                        break;
                    }
                case 63:
                    {
                        dischargeTime = ParseTimestamp(value);
                        break;
                    }
            }
        }
    }
    /// <summary>
    /// Sets Status from field 900 of a reply, or 0 when the field is absent. A repeated 900 keeps
    /// the last value, and other fields are skipped.
    /// </summary>
    protected internal override void ReadSessionResponse()
    {
        Status = 0;
        int position = default(int), field = default(int), packetNumber = default(int);
        ReadHeader(ref position, ref field, ref packetNumber);
        string value = default(string);
        for (; ReadField(ref position, ref field, ref value); )
        {
            if (field != 900)
                continue;
            Status = ConversionHelpers.ParseIntOrDefault(value, 0);
        }
    }
    /// <summary>
    /// Like ReadSessionResponse, but also stores field 60 in Timestamp, which is left as it was
    /// when the field is absent.
    /// </summary>
    protected internal override void ReadResponse()
    {
        Status = 0;
        int position = default(int), field = default(int), packetNumber = default(int);
        ReadHeader(ref position, ref field, ref packetNumber);
        string value = default(string);
        for (; ReadField(ref position, ref field, ref value); )
        {
            switch (field)
            {
                case 60:
                    {
                        Timestamp = ParseTimestamp(value);
                        break;
                    }
                case 900:
                    {
                        Status = ConversionHelpers.ParseIntOrDefault(value, 0);
                        break;
                    }
            }
        }
    }
    /// <summary>
    /// Clears only Status; Buffer and Timestamp keep their contents.
    /// </summary>
    protected internal override void ResetState()
    {
        Status = 0;
    }
    /// <summary>
    /// position is 1-based, hence position − 1 for the zero-based Substring call. The two
    /// characters are parsed with fallback 0, which ParseTimestamp feeds into the DateTime
    /// constructor.
    /// </summary>
    private ushort ReadTwoDigits(int position, string text)
    {
        return (ushort)ConversionHelpers.ParseIntOrDefault(ConversionHelpers.Substring(text, position - 1, 2), 0);
    }
}
