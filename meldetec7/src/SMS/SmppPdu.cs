/*
 * Builds and parses SMPP protocol data units in the inherited Buffer. Most Write… methods empty
 * the buffer and write a 16-byte header: length, command id, status and sequence, each swapped by
 * the overridden WriteUInt32. They then append the body and finally patch the first four bytes
 * with the real length. The readers re-read that header from offset 0 through ReadHeader and walk
 * the body with a position cursor, returning fields through ref parameters. Extras such as TLV
 * bytes, an unusual data_coding or a malformed-content mark go into a MessageBuilder property
 * string, and the writers read several of the same keys. Status and MessageId hold what the
 * response parsers extract.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal sealed class SmppPdu : PacketBase
{
    /// <summary>
    /// Message id taken from the body of a response by ReadResponse; no other method here assigns
    /// it.
    /// </summary>
    protected internal string MessageId;

    protected internal SmppPdu(ClientSocket socket) : base(socket)
    {
    }

    /// <summary>
    /// Reads one key:value field from receipt-style text, starting at the 1-based position, and
    /// moves position so the next call starts just before the following field. The key is the
    /// trimmed text before the first colon. The value ends at the next space, except for a key
    /// equal to text in any casing, which takes the whole remainder. Returns true only when a colon
    /// follows at least one character. Past the end of the text it returns false and leaves key and
    /// value as they were.
    /// </summary>
    protected internal bool TryParseTextField(string text, ref int position, ref string key, ref string value)
    {
        int index;
        string rest;
        bool found = false;
        // position is 1-based, so the 0-based start is one less; a null text counts as length zero
        // and ends parsing at once.
        int start = position - 1;
        int length;
        if (text != null)
        {
            length = text.Length;
        }
        else
        {
            length = 0;
        }
        if (start < length)
        {
            rest = ConversionHelpers.Substring(text, position - 1, (text != null) ? text.Length : 0);
            index = rest.IndexOf(':');
            // An index of 0 means the remainder starts with a colon. That happens after a field
            // whose value ran to the end, or after a text field, because position was left on that
            // colon. The call then returns false, which ends the scanning loop in
            // ReadMessageFields.
            if (index > 0)
            {
                key = ConversionHelpers.TrimText(ConversionHelpers.Substring(rest, 0, index));
                // Moves position onto the colon in 1-based terms: for the text id:AB sub:001 read
                // from position 1, the colon is at offset 2, so position becomes 3.
                position = position + index;
                rest = ConversionHelpers.Substring(rest, index + 1, (rest != null) ? rest.Length : 0);
                found = true;
            }
            else
            {
                // No usable colon: key becomes empty, which sends control to the branch that
                // clears value.
                key = "";
                found = false;
            }
            if (key != "")
            {
                // A text key takes everything after its colon, spaces included, and position is
                // not moved past it, so a text field has to be the last one parsed.
                if (ConversionHelpers.ToLowerText(key) == "text")
                {
                    value = ConversionHelpers.TrimText(ConversionHelpers.Substring(rest, 0, (rest != null) ? rest.Length : 0));
                }
                else
                {
                    index = rest.IndexOf(' ');
                    if (index > 0)
                    {
                        rest = ConversionHelpers.Substring(rest, 0, index);
                        // Skips the value and the space after it. Continuing the example, the
                        // remainder AB sub:001 has its space at offset 2, so position becomes 3 +
                        // 3 = 6. That points at the space before sub, which the trim of the next
                        // key removes.
                        position = position + (index + 1);
                        value = ConversionHelpers.TrimText(ConversionHelpers.Substring(rest, 0, (rest != null) ? rest.Length : 0));
                    }
                    else if (key != "")
                    {
                        value = ConversionHelpers.TrimText(ConversionHelpers.Substring(rest, 0, (rest != null) ? rest.Length : 0));
                    }
                }
            }
            else
            {
                value = "";
            }
        }
        return found;
    }

    /// <summary>
    /// Reads one tag-length-value entry at position: a 2-byte big-endian tag, a 2-byte big-endian
    /// length, then that many value bytes, and moves position past all of them. At least four bytes
    /// must remain for the tag and length. A null array, an empty one or a tail of under four bytes
    /// returns false and leaves tag, value and position unchanged. Example: bytes 05 01 00 01 02
    /// give tag 0x0501 = 1281, length 1, value 02, and move position by 5.
    /// </summary>
    protected internal bool TryReadTlv(byte[] data, ref int position, ref int tag, ref byte[] value)
    {
        int length;
        bool found = false;
        int start = position;
        int dataLength;
        if (data != null)
        {
            dataLength = data.Length;
        }
        else
        {
            dataLength = 0;
        }
        if (start <= dataLength - 4)
        {
            tag = data[position] * 256 + data[position + 1];
            position = position + 2;
            length = data[position] * 256 + data[position + 1];
            position = position + 2;
            ConversionHelpers.ResizeBuffer(ref value, length);
            value = ConversionHelpers.SliceBytes(data, position, length);
            position = position + length;
            found = true;
        }
        return found;
    }

    /// <summary>
    /// Walks the TLVs in data from offset 0 and stores the two tags this class knows into builder
    /// as hex text. Tag 1281 (0x0501) goes under smpp.tlv.ussd_service_op and tag 4995 (0x1383)
    /// under smpp.tlv.its_session_info; other tags are passed over. Returns how many recognised
    /// entries were seen, so a repeated tag is counted each time.
    /// </summary>
    protected internal int ReadTlvs(byte[] data, MessageBuilder builder, string reserved1, string reserved2)
    {
        int position, tag = 0;
        byte[] value = null;
        int count = 0;
        position = 0;
        while (TryReadTlv(data, ref position, ref tag, ref value))
        {
            switch (tag)
            {
                case 1281:
                    builder.SetValue("smpp.tlv.ussd_service_op", BinaryTextConverter.BytesToHex(value));
                    count++;
                    break;
                case 4995:
                    builder.SetValue("smpp.tlv.its_session_info", BinaryTextConverter.BytesToHex(value));
                    count++;
                    break;
            }
        }
        return count;
    }

    /// <summary>
    /// Appends hex text for the two TLVs that ReadTlvs stores, taking their values from builder, so
    /// they can be sent on again. Each entry is the tag and length in hex followed by the stored
    /// value hex: 0501 with length 0001 for ussd_service_op, and 1383 with length 0002 for
    /// its_session_info. The length is fixed rather than taken from the value, so the stored hex
    /// has to hold exactly one or two bytes. Returns the number of entries appended; callers
    /// convert tlvs only when it is above zero.
    /// </summary>
    protected internal int WriteTlvs(MessageBuilder builder, ref string tlvs, string reserved1, string reserved2)
    {
        int count = 0;
        if (builder.HasKey("smpp.tlv.ussd_service_op"))
        {
            // tlvs may arrive null, and C# string concatenation treats null as empty, so the text
            // then starts with the tag.
            tlvs = tlvs + ("050100" + "01") + builder.GetValue("smpp.tlv.ussd_service_op", "");
            count++;
        }
        if (builder.HasKey("smpp.tlv.its_session_info"))
        {
            tlvs = tlvs + ("1383" + "0002") + builder.GetValue("smpp.tlv.its_session_info", "");
            count++;
        }
        return count;
    }

    /// <summary>
    /// Reads two characters at a 1-based position as an integer, for the fixed-width date fields:
    /// in 0315, position 1 gives 3 and position 3 gives 15. Any failure, such as null text, text
    /// too short or non-digits, returns 0. A month or day of 0 then makes the DateTime constructor
    /// in the caller throw.
    /// </summary>
    protected internal int ParseDigitPair(string text, int position)
    {
        try
        {
            return int.Parse(text.Substring(position - 1, 2));
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Turns an SMPP time string into a DateTime and reports through relative whether it ends in R,
    /// in either case. Absolute strings take YYMMDDhhmmss from the first twelve characters as
    /// written, ignoring the tenths digit and the UTC offset that FormatAbsoluteDate appends. Any
    /// exception, including one from an empty or null text, yields DateTime.MinValue with relative
    /// set to false.
    /// </summary>
    protected internal DateTime ParseSmppDate(string text, ref bool relative)
    {
        try
        {
            relative = (text.Substring(((text != null) ? text.Length : 0) - 1, 1).ToUpper() == "R");
            if (relative)
            {
                // A relative value keeps the year pair, ignores the month pair and adds the day
                // pair to day 1, capped at 30 so January stays valid. For example,
                // 000002103000000R has day pair 02 and time 10:30:00, giving the third of January
                // 2000 at 10:30:00. FormatRelativeDate writes the same layout, so values within
                // January 2000 round-trip.
                return new DateTime(2000 + ParseDigitPair(text, 1), 1, 1 + Math.Min(ParseDigitPair(text, 5), 30), ParseDigitPair(text, 7), ParseDigitPair(text, 9), ParseDigitPair(text, 11), 0);
            }
            else
            {
                // Absolute case: an out-of-range month, day or time pair makes the constructor
                // throw, and the catch turns that into MinValue.
                return new DateTime(2000 + ParseDigitPair(text, 1), ParseDigitPair(text, 3), ParseDigitPair(text, 5), ParseDigitPair(text, 7), ParseDigitPair(text, 9), ParseDigitPair(text, 11), 0);
            }
        }
        catch
        {
            relative = false;
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Builds the 16-character absolute time YYMMDDhhmmsstnnp: two digits each for year, month,
    /// day, hour, minute and second, one tenths digit, the UTC offset in quarter hours and a sign.
    /// The offset comes from TimeZone.CurrentTimeZone at the given date, so the date is treated as
    /// local time. Example: 14:05:09.750 in a zone 60 minutes ahead of UTC ends in 09704+, since
    /// 750 / 100 = 7 and 60 / 15 = 4.
    /// </summary>
    protected internal string FormatAbsoluteDate(DateTime date)
    {
        string result;
        result = "";
        result = result + (date.Year % 100).ToString("00");
        result = result + date.Month.ToString("00");
        result = result + date.Day.ToString("00");
        result = result + date.Hour.ToString("00");
        result = result + date.Minute.ToString("00");
        result = result + date.Second.ToString("00");
        // Integer division keeps only the tenths: 999 ms gives 9.
        result = result + (date.Millisecond / 100).ToString("0");
        TimeZone zone = TimeZone.CurrentTimeZone;
        int quarters;
        if (zone.IsDaylightSavingTime(date))
        {
            // TotalMinutes is truncated to int before dividing by 15; an offset of 330 minutes
            // gives 22 quarters.
            quarters = (int)zone.GetUtcOffset(date).TotalMinutes / 15;
        }
        else
        {
            quarters = (int)zone.GetUtcOffset(date).TotalMinutes / 15;
        }
        // The count is written without a sign and the sign character follows it: an offset of -300
        // minutes gives -20 quarters, written as 20-.
        if (quarters >= 0)
        {
            result += quarters.ToString("00");
            result += "+";
        }
        else
        {
            result += (-quarters).ToString("00");
            result += "-";
        }
        return result;
    }

    /// <summary>
    /// Encodes a DateTime as a relative period in which only its day, hour, minute and second
    /// count. The day is written as day - 1; years and months are always 00; the tenths digit and
    /// offset are 0 and 00 before the closing R. Dates before the start of the year 2000 give an
    /// all-zero period. Example: the third of any month at 10:30:00 gives 000002103000000R.
    /// </summary>
    protected internal string FormatRelativeDate(DateTime date)
    {
        string result;
        if (DateTime.Compare(date, new DateTime(2000, 1, 1, 0, 0, 0)) >= 0)
        {
            result = "";
            result = result + "00";
            result = result + "00";
            result = result + Math.Min(date.Day - 1, 31).ToString("00");
            result = result + date.Hour.ToString("00");
            result = result + date.Minute.ToString("00");
            result = result + date.Second.ToString("00");
            result = result + "0";
            result = result + "00";
            result = result + "R";
        }
        else
        {
            result = "000000000000000R";
        }
        return result;
    }

    /// <summary>
    /// Writes the four header words in SMPP order; each goes through the overridden, byte-swapping
    /// WriteUInt32.
    /// </summary>
    protected internal void WriteHeader(UIntBlock header)
    {
        WriteUInt32(header.CommandLength);
        WriteUInt32(header.CommandId);
        WriteUInt32(header.CommandStatus);
        WriteUInt32(header.SequenceNumber);
    }

    /// <summary>
    /// Same layout as WriteHeader, from separate values. Each Write… PDU method calls it right
    /// after emptying Buffer, mostly with length 0 that is patched once the body is written.
    /// </summary>
    protected internal void WriteHeaderFields(uint length, uint commandId, uint status, uint sequence)
    {
        WriteUInt32(length);
        WriteUInt32(commandId);
        WriteUInt32(status);
        WriteUInt32(sequence);
    }

    /// <summary>
    /// Swaps the two bytes before the base writer runs, reversing its byte order. When the base
    /// writes the low byte first, tags and lengths from WriteLengthPrefixed therefore come out high
    /// byte first, the order TryReadTlv reads.
    /// </summary>
    protected internal override void WriteUInt16(ushort value)
    {
        base.WriteUInt16(ConversionHelpers.SwapBytes16(value));
    }

    /// <summary>
    /// Same swap for 32-bit values, used by the header fields; ReadUInt32 applies the reverse swap.
    /// </summary>
    protected internal override void WriteUInt32(uint value)
    {
        base.WriteUInt32(ConversionHelpers.SwapBytes32(value));
    }

    /// <summary>
    /// Writes text followed by a zero byte, the terminator ReadCString stops at.
    /// </summary>
    protected internal void WriteCString(string text)
    {
        WriteAscii(text);
        WriteSingleByte(0);
    }

    /// <summary>
    /// Writes one TLV: a 16-bit tag, a 16-bit length and the bytes, with both numbers going through
    /// the swapping WriteUInt16. A null array is written with length 0. The ushort cast keeps the
    /// low 16 bits, so a length of 65536 would be written as 0.
    /// </summary>
    protected internal void WriteLengthPrefixed(int tag, byte[] data)
    {
        WriteUInt16((ushort)tag);
        int length;
        if (data != null)
        {
            length = data.Length;
        }
        else
        {
            length = 0;
        }
        WriteUInt16((ushort)length);
        WriteBytes(data);
    }

    /// <summary>
    /// Always restarts at offset 0 whatever position holds, and leaves position at 16, where the
    /// body begins. ParseBindFields, ReadMessageFields and WriteResponsePdu call it twice in a row
    /// and rely on that reset.
    /// </summary>
    protected internal UIntBlock ReadHeader(ref int position)
    {
        position = 0;
        UIntBlock header;
        header.CommandLength = ReadUInt32(ref position);
        header.CommandId = ReadUInt32(ref position);
        header.CommandStatus = ReadUInt32(ref position);
        header.SequenceNumber = ReadUInt32(ref position);
        return header;
    }

    /// <summary>
    /// Reverses the swap applied by WriteUInt16, so a value reads back as it was written.
    /// </summary>
    protected internal override ushort ReadUInt16(ref int position)
    {
        return ConversionHelpers.SwapBytes16(base.ReadUInt16(ref position));
    }

    /// <summary>
    /// Reverses the swap applied by WriteUInt32; ReadHeader reads all four header words through it.
    /// </summary>
    protected internal override uint ReadUInt32(ref int position)
    {
        return ConversionHelpers.SwapBytes32(base.ReadUInt32(ref position));
    }

    /// <summary>
    /// Reads up to the zero terminator that WriteCString writes, using the base ReadStringUntil.
    /// </summary>
    protected internal string ReadCString(ref int position)
    {
        return ReadStringUntil(ref position, '\0');
    }

    /// <summary>
    /// Replaces Buffer with the bytes of a hex PDU, then overwrites its command id, status and
    /// sequence slots at offsets 4, 8 and 12 with swapped values. The length word in bytes 0 to 3
    /// stays as given. body must therefore already hold a full 16-byte header with the right
    /// length; WriteRawPdu is the variant that adds the header itself.
    /// </summary>
    protected internal void WriteHeaderWithBody(uint commandId, uint status, uint sequence, string body)
    {
        Buffer = BinaryTextConverter.HexToBytes(body);
        WriteBytesAt(BitConverter.GetBytes(ConversionHelpers.SwapBytes32(commandId)), 4, 4);
        WriteBytesAt(BitConverter.GetBytes(ConversionHelpers.SwapBytes32(status)), 4, 8);
        WriteBytesAt(BitConverter.GetBytes(ConversionHelpers.SwapBytes32(sequence)), 4, 12);
    }

    /// <summary>
    /// The SMPP header is four 32-bit words.
    /// </summary>
    protected internal override int GetHeaderLength()
    {
        return 16;
    }

    /// <summary>
    /// Reads command_length from the header, so it has meaning only once at least 16 bytes are in
    /// Buffer.
    /// </summary>
    protected internal override int GetTotalLength()
    {
        int position = 0;
        return (int)ReadHeader(ref position).CommandLength;
    }

    /// <summary>
    /// Classifies the PDU by its command id; a response id is its request id with the top bit
    /// 0x80000000 set. Submit covers 4 and 0x21, Deliver covers 5 and 0x103, and the three bind
    /// requests share one kind. Ids without a case give Unknown, including 3 and 8, whose responses
    /// are mapped. WriteResponsePdu uses the result to decide whether a response body carries a
    /// message id.
    /// </summary>
    protected internal override MessageType GetRecordKind()
    {
        int position = 0;
        switch (ReadHeader(ref position).CommandId)
        {
            case 1:
            case 2:
            case 9:
                return MessageType.Bind;
            case 0x80000001:
            case 0x80000002:
            case 0x80000009:
                return MessageType.BindResponse;
            case 4:
            case 0x21:
                return MessageType.Submit;
            case 0x80000004:
            case 0x80000021:
                return MessageType.SubmitResponse;
            case 5:
            case 0x103:
                return MessageType.Deliver;
            case 0x80000005:
            case 0x80000103:
                return MessageType.DeliverResponse;
            case 6:
                return MessageType.Unbind;
            case 0x80000006:
                return MessageType.UnbindResponse;
            case 0x15:
                return MessageType.EnquireLink;
            case 0x80000015:
                return MessageType.EnquireLinkResponse;
            case 0x80000003:
                return MessageType.QueryResponse;
            case 0x80000008:
                return MessageType.CancelResponse;
            case 0x80000000:
                return MessageType.GenericNack;
            default:
                return MessageType.Unknown;
        }
    }

    /// <summary>
    /// Sequence number from the header; GetSequence returns it as an int.
    /// </summary>
    protected internal uint GetSequenceNumber()
    {
        int position = 0;
        return ReadHeader(ref position).SequenceNumber;
    }

    /// <summary>
    /// The unsigned id is cast to int, so response ids turn negative: 0x80000004 reads as
    /// -2147483644.
    /// </summary>
    protected internal int GetCommandId()
    {
        int position = 0;
        return (int)ReadHeader(ref position).CommandId;
    }

    /// <summary>
    /// Header status as an int; values above int.MaxValue would turn negative in the same way.
    /// </summary>
    protected internal int GetCommandStatus()
    {
        int position = 0;
        return (int)ReadHeader(ref position).CommandStatus;
    }

    /// <summary>
    /// Overrides the base accessor with the header sequence number; values above int.MaxValue wrap
    /// negative.
    /// </summary>
    protected internal override int GetSequence()
    {
        return (int)GetSequenceNumber();
    }

    /// <summary>
    /// Builds a bind request. After the header come system_id, password and system_type as
    /// C-strings, then the interface version, address TON and NPI as single bytes, then the address
    /// range. kind selects command id 1, 2 or 9, and any other value is treated as 9. The address
    /// range comes from the smpp.address-range key of properties and is empty when the key is
    /// absent.
    /// </summary>
    protected internal void WriteBindPdu(uint sequence, string systemId, string password, int addressTon, int addressNpi, string systemType, BindKind kind, int interfaceVersion, string properties)
    {
        MessageBuilder builder = new MessageBuilder(properties);
        uint length, commandId, status, sequenceNumber;
        length = 0U;
        switch (kind)
        {
            case BindKind.Transceiver:
                commandId = 9U;
                break;
            case BindKind.Transmitter:
                commandId = 2U;
                break;
            case BindKind.Receiver:
                commandId = 1U;
                break;
            default:
                commandId = 9U;
                break;
        }
        status = 0U;
        sequenceNumber = sequence;
        // Buffer is emptied first so the following writes build the PDU from scratch and no bytes
        // of an earlier PDU remain.
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
        WriteCString(systemId);
        WriteCString(password);
        WriteCString(systemType);
        // The byte casts keep only the low 8 bits of each value.
        WriteSingleByte((byte)interfaceVersion);
        WriteSingleByte((byte)addressTon);
        WriteSingleByte((byte)addressNpi);
        if (builder.HasKey("smpp.address-range"))
        {
            WriteCString(builder.GetValue("smpp.address-range", ""));
        }
        else
        {
            WriteCString("");
        }
        // Patches command_length now that Buffer holds the whole PDU. The total size is swapped
        // and split into bytes, so a 40-byte PDU gets 00 00 00 28 in bytes 0 to 3 on a
        // little-endian host. Every writer here that starts with length 0 ends with these four
        // assignments.
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Parses a bind request from Buffer. Command id 1, 2 and 9 map to Receiver, Transmitter and
    /// Transceiver, and anything else maps to Transmitter. The header status goes into Status, and
    /// the body fields are read in the order WriteBindPdu writes them. A non-empty address range is
    /// returned in properties under smpp.address-range, so passing properties back to WriteBindPdu
    /// sends it again.
    /// </summary>
    protected internal void ParseBindFields(ref string systemId, ref string password, ref int addressTon, ref int addressNpi, ref string systemType, ref BindKind kind, ref int interfaceVersion, ref string properties)
    {
        int position = 0;
        MessageBuilder builder = new MessageBuilder("");
        switch (ReadHeader(ref position).CommandId)
        {
            case 1:
                kind = BindKind.Receiver;
                break;
            case 2:
                kind = BindKind.Transmitter;
                break;
            case 9:
                kind = BindKind.Transceiver;
                break;
            default:
                kind = BindKind.Transmitter;
                break;
        }
        // The second ReadHeader restarts at offset 0 and leaves position at 16, where the body
        // begins.
        Status = (int)ReadHeader(ref position).CommandStatus;
        systemId = ReadCString(ref position);
        password = ReadCString(ref position);
        systemType = ReadCString(ref position);
        interfaceVersion = ReadSingleByte(ref position);
        addressTon = ReadSingleByte(ref position);
        addressNpi = ReadSingleByte(ref position);
        string addressRange = ReadCString(ref position);
        if (addressRange != "")
        {
            builder.SetValue("smpp.address-range", addressRange);
        }
        properties = builder.Serialize();
    }

    /// <summary>
    /// Builds the bind response that matches kind. The header carries status, and the body is
    /// system_id when that is not the empty string; otherwise the PDU is a 16-byte header. A kind
    /// outside the three cases leaves the command id at 0.
    /// </summary>
    protected internal void WriteBindResponse(uint sequence, BindKind kind, int status, string systemId)
    {
        uint length = 0;
        uint commandId = 0;
        switch (kind)
        {
            case BindKind.Transceiver:
                commandId = 0x80000009;
                break;
            case BindKind.Transmitter:
                commandId = 0x80000002;
                break;
            case BindKind.Receiver:
                commandId = 0x80000001;
                break;
        }
        uint commandStatus = (uint)status;
        uint sequenceNumber = sequence;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, commandStatus, sequenceNumber);
        if (systemId != "")
        {
            WriteCString(systemId);
        }
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Only the header status is taken; any body is ignored.
    /// </summary>
    protected internal override void ReadSessionResponse()
    {
        int position = 0;
        Status = (int)ReadHeader(ref position).CommandStatus;
    }

    /// <summary>
    /// Header-only PDU, so the length is the fixed 16 (0x10) and no patch follows.
    /// </summary>
    protected internal void WriteUnbind(uint sequence)
    {
        uint length = 0x10;
        uint commandId = 6;
        uint status = 0;
        uint sequenceNumber = sequence;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
    }

    /// <summary>
    /// Copies the header status into Status; the body is not read.
    /// </summary>
    protected internal void ReadStatus()
    {
        int position = 0;
        Status = (int)ReadHeader(ref position).CommandStatus;
    }

    /// <summary>
    /// Header-only unbind response carrying the caller's status; the patch below writes 16 into the
    /// length word.
    /// </summary>
    protected internal void WriteUnbindResponse(uint sequence, uint status)
    {
        uint length = 0;
        uint commandId = 0x80000006;
        uint commandStatus = status;
        uint sequenceNumber = sequence;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, commandStatus, sequenceNumber);
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Copies the header status into Status, as ReadStatus does.
    /// </summary>
    protected internal override void ResetPadding()
    {
        int position = 0;
        Status = (int)ReadHeader(ref position).CommandStatus;
    }

    /// <summary>
    /// Builds submit_sm (command id 4) in field order: service type, source and destination
    /// addresses, esm_class, protocol id, priority, schedule and validity times, registered
    /// delivery and replace flag. Then come data coding, default message id, the message bytes and
    /// any TLVs. Properties can override several fields through smpp.service-type, smpp.esm-class,
    /// smpp.priority_flag, smpp.replace_if_present and smpp.dcs, and can add TLVs through smpp.tlvs
    /// and the two keys of WriteTlvs. ReadSubmitFields parses the same layout.
    /// </summary>
    protected internal void WriteSubmitSm(uint sequence, string destination, int destinationTon, int destinationNpi, string source, int sourceTon, int sourceNpi, string text, DataCoding coding, string udh, int flags, DateTime scheduledDate, DateTime validityDate, string serviceType, int options, int protocolId, string properties)
    {
        uint length = 0;
        uint commandId = 4;
        uint status = 0;
        uint sequenceNumber = sequence;
        byte[] header;
        byte[] payload = null;
        int segment = 0;
        int dataCoding;
        int esmClass;
        MessageBuilder builder = new MessageBuilder(ConversionHelpers.EmptyIfNull(properties));
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
        // A service type in properties replaces the parameter, which lets a value stored by
        // ReadMessageFields be sent again.
        if (builder.HasKey("smpp.service-type"))
        {
            serviceType = builder.GetValue("smpp.service-type", "");
        }
        WriteCString(serviceType);
        WriteSingleByte((byte)sourceTon);
        WriteSingleByte((byte)sourceNpi);
        // HasNonNumericChars decides whether the source goes through EncodeGsmString with option
        // 32 or is written unchanged.
        if (HasNonNumericChars(source))
        {
            WriteCString(Gsm7Encoding.EncodeGsmString(source, 32, GsmOptions.Default));
        }
        else
        {
            WriteCString(source);
        }
        WriteSingleByte((byte)destinationTon);
        WriteSingleByte((byte)destinationNpi);
        WriteCString(destination);
        // Bit 0x40 of esm_class marks a UDH at the start of the message bytes; the readers test
        // the same bit (64) before splitting it off.
        if (string.IsNullOrEmpty(udh))
        {
            esmClass = 0;
        }
        else
        {
            esmClass = 0x40;
        }
        if (builder.HasKey("smpp.esm-class"))
        {
            // The property is parsed as hex and falls back to the computed value when it does not
            // parse: 43 gives 0x43.
            esmClass = ConversionHelpers.ParseHexOrDefault(builder.GetValue("smpp.esm-class", ""), esmClass);
        }
        WriteSingleByte((byte)esmClass);
        WriteSingleByte((byte)protocolId);
        if (builder.HasKey("smpp.priority_flag"))
        {
            // priority_flag is hex text too, the form ReadSubmitFields stores with ToHexText.
            WriteSingleByte((byte)ConversionHelpers.ParseHexOrDefault(builder.GetValue("smpp.priority_flag", ""), 0));
        }
        else
        {
            WriteSingleByte(0);
        }
        // An absolute time wins over a relative one when both flags are set; with neither flag the
        // field is an empty C-string.
        if (HasFlag(flags, PacketFlags.ScheduleAbsolute) && !scheduledDate.Equals(0))
        {
            WriteCString(FormatAbsoluteDate(scheduledDate));
        }
        else if (HasFlag(flags, PacketFlags.ScheduleRelative) && !scheduledDate.Equals(0))
        {
            WriteCString(FormatRelativeDate(scheduledDate));
        }
        else
        {
            WriteCString("");
        }
        if (HasFlag(flags, PacketFlags.ValidityAbsolute) && !validityDate.Equals(0))
        {
            WriteCString(FormatAbsoluteDate(validityDate));
        }
        else if (HasFlag(flags, PacketFlags.ValidityRelative) && !validityDate.Equals(0))
        {
            WriteCString(FormatRelativeDate(validityDate));
        }
        else
        {
            WriteCString("");
        }
        // registered_delivery is 1 when a receipt is requested and 0 otherwise; no other values
        // are produced here.
        if (HasFlag(flags, PacketFlags.DeliveryReceipt))
        {
            WriteSingleByte(1);
        }
        else
        {
            WriteSingleByte(0);
        }
        // replace_if_present is 1 only when the key holds exactly the text 1.
        if (builder.HasKey("smpp.replace_if_present") && builder.GetValue("smpp.replace_if_present", "") == "1")
        {
            WriteSingleByte(1);
        }
        else
        {
            WriteSingleByte(0);
        }
        // data_coding starts from the base value of the coding and then ORs in flag bits. For
        // example, Unicode (0x08) with Flash gives 0x18, and Default with Class1 gives 0xF1.
        // Several class flags OR their low bits together, so Class1 and Class2 give 0xF3. A coding
        // without a case keeps 0.
        dataCoding = 0;
        switch (coding)
        {
            case DataCoding.Default:
                dataCoding = 0x00;
                break;
            case DataCoding.Binary:
                dataCoding = 0x04;
                break;
            case DataCoding.Unicode:
                dataCoding = 0x08;
                break;
            case DataCoding.Latin1:
                dataCoding = 0x03;
                break;
            case DataCoding.Cyrillic:
                dataCoding = 0x06;
                break;
            case DataCoding.Hebrew:
                dataCoding = 0x07;
                break;
            case DataCoding.BinaryClass1:
                dataCoding = 0xf5;
                break;
        }
        if (HasFlag(flags, PacketFlags.Flash))
        {
            dataCoding = dataCoding | 0x000010;
        }
        if (HasFlag(flags, PacketFlags.Class0))
        {
            dataCoding = dataCoding | 0x000F0;
        }
        if (HasFlag(flags, PacketFlags.Class1))
        {
            dataCoding = dataCoding | 0x000F1;
        }
        if (HasFlag(flags, PacketFlags.Class2))
        {
            dataCoding = dataCoding | 0x000F2;
        }
        if (HasFlag(flags, PacketFlags.Class3))
        {
            dataCoding = dataCoding | 0x000F3;
        }
        if (HasFlag(flags, PacketFlags.MessageWaitingDiscard))
        {
            dataCoding = dataCoding | 0x0000c0;
        }
        // smpp.dcs replaces the whole computed byte, flag bits included; the readers store it when
        // a received value has bits beyond the coding they recognised.
        if (builder.HasKey("smpp.dcs"))
        {
            dataCoding = ConversionHelpers.ParseHexOrDefault(builder.GetValue("smpp.dcs", ""), dataCoding);
        }
        WriteSingleByte((byte)dataCoding);
        // sm_default_msg_id is always 0.
        WriteSingleByte(0);
        // The UDH arrives as hex and is handed to AppendSegment together with the encoded message.
        header = BinaryTextConverter.HexToBytes(udh);
        // Turns text into the short_message bytes. Default text goes through EncodeGsmString with
        // option 32 or 64 when that bit is set in options (32 first), otherwise with 16, and
        // Latin1 uses 32; both then go through GetCp1252Bytes. Cyrillic and Hebrew go straight to
        // GetCp1252Bytes. Binary codings expect text as hex, and Unicode goes through
        // TextToUtf16Bytes.
        switch (coding)
        {
            case DataCoding.Default:
                if ((options & 32) != 0)
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 32, GsmOptions.Default);
                }
                else if ((options & 64) != 0)
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 64, GsmOptions.Default);
                }
                else
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 16, GsmOptions.Default);
                }
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Latin1:
                text = Gsm7Encoding.EncodeGsmString(text, 32, GsmOptions.Default);
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Cyrillic:
            case DataCoding.Hebrew:
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Binary:
            case DataCoding.BinaryClass1:
                payload = BinaryTextConverter.HexToBytes(text);
                break;
            case DataCoding.Unicode:
                payload = BinaryTextConverter.TextToUtf16Bytes(text);
                break;
        }
        // Segmenting is requested only for Default coding with a non-zero low nibble in options;
        // options 0x21 asks for it and 0x20 does not.
        bool multipart = (options & 0x0F) != 0 && coding == DataCoding.Default;
        payload = BinaryTextConverter.AppendSegment(header, payload, multipart, ref segment);
        // sm_length is one byte, and the cast keeps the low 8 bits, so a 300-byte payload would be
        // announced as 44.
        WriteSingleByte((byte)((payload != null) ? payload.Length : 0));
        WriteBytes(payload);
        // Raw TLV hex from properties is written first, then the named TLVs built by WriteTlvs.
        WriteBytes(BinaryTextConverter.HexToBytes(builder.GetValue("smpp.tlvs", "")));
        string tlvs = null;
        if (WriteTlvs(builder, ref tlvs, "", "") > 0)
        {
            WriteBytes(BinaryTextConverter.HexToBytes(tlvs));
        }
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Builds data_sm (0x103) with its shorter body. The fields are service type, addresses,
    /// esm_class fixed at 0, registered delivery, and a data_coding built only from the Flash and
    /// class flags, so its base coding is 0. The message itself travels as TLV 0x424 from the hex
    /// messagePayload, followed by raw smpp.tlvs and the WriteTlvs entries. The service type is
    /// taken from the parameter only, not from properties.
    /// </summary>
    protected internal void WriteDataSm(uint sequence, string destination, int destinationTon, int destinationNpi, string source, int sourceTon, int sourceNpi, string messagePayload, int flags, string serviceType, int options, string properties)
    {
        uint length = 0;
        uint commandId = 0x103;
        uint status = 0;
        uint sequenceNumber = sequence;
        int dataCoding;
        MessageBuilder builder = new MessageBuilder(ConversionHelpers.EmptyIfNull(properties));
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
        WriteCString(serviceType);
        WriteSingleByte((byte)sourceTon);
        WriteSingleByte((byte)sourceNpi);
        if (HasNonNumericChars(source))
        {
            WriteCString(Gsm7Encoding.EncodeGsmString(source, 32, GsmOptions.Default));
        }
        else
        {
            WriteCString(source);
        }
        WriteSingleByte((byte)destinationTon);
        WriteSingleByte((byte)destinationNpi);
        WriteCString(destination);
        // esm_class 0, so no UDH can be marked from this method.
        WriteSingleByte(0);
        if (HasFlag(flags, PacketFlags.DeliveryReceipt))
        {
            WriteSingleByte(1);
        }
        else
        {
            WriteSingleByte(0);
        }
        dataCoding = 0;
        if (HasFlag(flags, PacketFlags.Flash))
        {
            dataCoding = dataCoding | 0x000010;
        }
        if (HasFlag(flags, PacketFlags.Class0))
        {
            dataCoding = dataCoding | 0x000F0;
        }
        if (HasFlag(flags, PacketFlags.Class1))
        {
            dataCoding = dataCoding | 0x000F1;
        }
        if (HasFlag(flags, PacketFlags.Class2))
        {
            dataCoding = dataCoding | 0x000F2;
        }
        if (HasFlag(flags, PacketFlags.Class3))
        {
            dataCoding = dataCoding | 0x000F3;
        }
        WriteSingleByte((byte)dataCoding);
        // An empty or null payload leaves out the 0x424 entry entirely rather than sending it with
        // length 0.
        if (!string.IsNullOrEmpty(messagePayload))
        {
            WriteLengthPrefixed(0x424, BinaryTextConverter.HexToBytes(messagePayload));
        }
        WriteBytes(BinaryTextConverter.HexToBytes(builder.GetValue("smpp.tlvs", "")));
        string tlvs = null;
        if (WriteTlvs(builder, ref tlvs, "", "") > 0)
        {
            WriteBytes(BinaryTextConverter.HexToBytes(tlvs));
        }
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Builds submit_multi (command id 33) with the body of WriteSubmitSm, except that the single
    /// destination becomes a count and a list of entries and priority_flag is always 0. destination
    /// is split by DestinationList. Entries starting with @ are written as flag 2 plus the name
    /// after the @; the others are written as flag 1 with TON, NPI and address.
    /// </summary>
    protected internal void WriteSubmitMulti(uint sequence, string destination, int destinationTon, int destinationNpi, string source, int sourceTon, int sourceNpi, string text, DataCoding coding, string udh, int flags, DateTime scheduledDate, DateTime validityDate, string serviceType, int options, int protocolId, string properties)
    {
        uint length = 0;
        uint commandId = 33;
        uint status = 0;
        uint sequenceNumber = sequence;
        byte[] header;
        byte[] payload = null;
        int segment = 0;
        int index, dataCoding, esmClass;
        MessageBuilder builder = new MessageBuilder(ConversionHelpers.EmptyIfNull(properties));
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
        if (builder.HasKey("smpp.service-type"))
        {
            serviceType = builder.GetValue("smpp.service-type", "");
        }
        WriteCString(serviceType);
        WriteSingleByte((byte)sourceTon);
        WriteSingleByte((byte)sourceNpi);
        if (HasNonNumericChars(source))
        {
            WriteCString(Gsm7Encoding.EncodeGsmString(source, 32, GsmOptions.Default));
        }
        else
        {
            WriteCString(source);
        }
        DestinationList destinations = new DestinationList(destination);
        // number_of_dests is one byte, so counts above 255 keep only their low 8 bits.
        WriteSingleByte((byte)destinations.Count);
        bool multipart;
        string address = null, tlvs = null;
        int addressTon = 0, addressNpi = 0;
        int last = destinations.Count - 1;
        for (index = 0; index <= last; index++)
        {
            destinations.ParseDestination(destinations[index], ref address, ref addressTon, ref addressNpi);
            // The first character decides the entry type, so address must not be empty here or the
            // index throws.
            if (address[0] != '@')
            {
                WriteSingleByte(1);
                // A TON or NPI of -1 from ParseDestination falls back to the destinationTon or
                // destinationNpi argument.
                if (addressTon != -1)
                {
                    WriteSingleByte((byte)addressTon);
                }
                else
                {
                    WriteSingleByte((byte)destinationTon);
                }
                if (addressNpi != -1)
                {
                    WriteSingleByte((byte)addressNpi);
                }
                else
                {
                    WriteSingleByte((byte)destinationNpi);
                }
                WriteCString(address);
            }
            else
            {
                WriteSingleByte(2);
                // Drops the leading @ before the name is written.
                address = ConversionHelpers.Substring(address, 1, ((address != null) ? address.Length : 0) - 1);
                WriteCString(address);
            }
        }
        if (string.IsNullOrEmpty(udh))
        {
            esmClass = 0;
        }
        else
        {
            esmClass = 0x40;
        }
        if (builder.HasKey("smpp.esm-class"))
        {
            esmClass = ConversionHelpers.ParseHexOrDefault(builder.GetValue("smpp.esm-class", ""), esmClass);
        }
        WriteSingleByte((byte)esmClass);
        WriteSingleByte((byte)protocolId);
        // priority_flag is always 0 here; smpp.priority_flag is not read.
        WriteSingleByte(0);
        if (HasFlag(flags, PacketFlags.ScheduleAbsolute) && !scheduledDate.Equals(0))
        {
            WriteCString(FormatAbsoluteDate(scheduledDate));
        }
        else if (HasFlag(flags, PacketFlags.ScheduleRelative) && !scheduledDate.Equals(0))
        {
            WriteCString(FormatRelativeDate(scheduledDate));
        }
        else
        {
            WriteCString("");
        }
        if (HasFlag(flags, PacketFlags.ValidityAbsolute) && !validityDate.Equals(0))
        {
            WriteCString(FormatAbsoluteDate(validityDate));
        }
        else if (HasFlag(flags, PacketFlags.ValidityRelative) && !validityDate.Equals(0))
        {
            WriteCString(FormatRelativeDate(validityDate));
        }
        else
        {
            WriteCString("");
        }
        if (HasFlag(flags, PacketFlags.DeliveryReceipt))
        {
            WriteSingleByte(1);
        }
        else
        {
            WriteSingleByte(0);
        }
        if (builder.HasKey("smpp.replace_if_present") && builder.GetValue("smpp.replace_if_present", "") == "1")
        {
            WriteSingleByte(1);
        }
        else
        {
            WriteSingleByte(0);
        }
        dataCoding = 0;
        switch (coding)
        {
            case DataCoding.Default:
                dataCoding = 0x00;
                break;
            case DataCoding.Binary:
                dataCoding = 0x04;
                break;
            case DataCoding.Unicode:
                dataCoding = 0x08;
                break;
            case DataCoding.Latin1:
                dataCoding = 0x03;
                break;
            case DataCoding.Cyrillic:
                dataCoding = 0x06;
                break;
            case DataCoding.Hebrew:
                dataCoding = 0x07;
                break;
            case DataCoding.BinaryClass1:
                dataCoding = 0xf5;
                break;
        }
        if (HasFlag(flags, PacketFlags.Flash))
        {
            dataCoding = dataCoding | 0x000010;
        }
        if (HasFlag(flags, PacketFlags.Class0))
        {
            dataCoding = dataCoding | 0x000F0;
        }
        if (HasFlag(flags, PacketFlags.Class1))
        {
            dataCoding = dataCoding | 0x000F1;
        }
        if (HasFlag(flags, PacketFlags.Class2))
        {
            dataCoding = dataCoding | 0x000F2;
        }
        if (HasFlag(flags, PacketFlags.Class3))
        {
            dataCoding = dataCoding | 0x000F3;
        }
        if (HasFlag(flags, PacketFlags.MessageWaitingDiscard))
        {
            dataCoding = dataCoding | 0x0000c0;
        }
        if (builder.HasKey("smpp.dcs"))
        {
            dataCoding = ConversionHelpers.ParseHexOrDefault(builder.GetValue("smpp.dcs", ""), dataCoding);
        }
        WriteSingleByte((byte)dataCoding);
        WriteSingleByte(0);
        header = BinaryTextConverter.HexToBytes(udh);
        switch (coding)
        {
            case DataCoding.Default:
                if ((options & 32) != 0)
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 32, GsmOptions.Default);
                }
                else if ((options & 64) != 0)
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 64, GsmOptions.Default);
                }
                else
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 16, GsmOptions.Default);
                }
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Latin1:
                text = Gsm7Encoding.EncodeGsmString(text, 32, GsmOptions.Default);
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Cyrillic:
            case DataCoding.Hebrew:
                text = Gsm7Encoding.EncodeGsmString(text, 32, GsmOptions.Default);
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Binary:
            case DataCoding.BinaryClass1:
                payload = BinaryTextConverter.HexToBytes(text);
                break;
            case DataCoding.Unicode:
                payload = BinaryTextConverter.TextToUtf16Bytes(text);
                break;
        }
        // Same segmenting rule as WriteSubmitSm: only Default coding with a non-zero low nibble in
        // options.
        multipart = (options & 0x0F) != 0 && coding == DataCoding.Default;
        payload = BinaryTextConverter.AppendSegment(header, payload, multipart, ref segment);
        WriteSingleByte((byte)((payload != null) ? payload.Length : 0));
        WriteBytes(payload);
        WriteBytes(BinaryTextConverter.HexToBytes(builder.GetValue("smpp.tlvs", "")));
        if (WriteTlvs(builder, ref tlvs, "", "") > 0)
        {
            WriteBytes(BinaryTextConverter.HexToBytes(tlvs));
        }
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Parses a submit_sm or submit_multi in Buffer back into the parameters of WriteSubmitSm and
    /// WriteSubmitMulti. flags is rebuilt from the schedule and validity times, registered delivery
    /// and the data_coding byte. Protocol id, priority, replace flag, a data_coding the flags
    /// cannot express and all trailing TLV bytes are returned in properties. The service type is
    /// read and discarded.
    /// </summary>
    protected internal void ReadSubmitFields(ref string destination, ref int destinationTon, ref int destinationNpi, ref string source, ref int sourceTon, ref int sourceNpi, ref string text, ref DataCoding coding, ref int flags, ref DateTime scheduledDate, ref DateTime validityDate, int options, ref string udh, ref string properties)
    {
        flags = 0;
        bool isMulti;
        int position = 0;
        int value, dcs, count;
        byte[] tlvs;
        byte[] header = null;
        byte[] payload;
        bool hasUdh;
        MessageType type;
        string scheduleText, validityText;
        bool relative = false;
        MessageBuilder builder = new MessageBuilder("");
        // Both times default to the current time when the PDU leaves them empty; the flags then
        // show that no time was given.
        validityDate = DateTime.Now;
        scheduledDate = DateTime.Now;
        // Command id 33 selects the submit_multi destination list.
        isMulti = ReadHeader(ref position).CommandId == 33;
        ReadCString(ref position);
        sourceTon = ReadSingleByte(ref position);
        sourceNpi = ReadSingleByte(ref position);
        source = ReadCString(ref position);
        string address;
        int addressTon, addressNpi;
        bool customDcs;
        if (isMulti)
        {
            destination = "";
            // Rebuilds the destination text, one part per entry read: address:ton:npi; for
            // addresses, such as 12345:1:1;, and @name; for named entries. destinationTon and
            // destinationNpi are left as the caller passed them in this case.
            count = ReadSingleByte(ref position);
            do
            {
                // dest_flag 1 is an address with TON and NPI; any other flag is read as a name
                // only.
                if (ReadSingleByte(ref position) == 1)
                {
                    addressTon = ReadSingleByte(ref position);
                    addressNpi = ReadSingleByte(ref position);
                    address = ReadCString(ref position);
                    destination = destination + (address + ":" + addressTon.ToString() + ":" + addressNpi.ToString() + ";");
                }
                else
                {
                    address = ReadCString(ref position);
                    destination = destination + ("@" + address + ";");
                }
                count--;
            }
            while (count != 0);
        }
        else
        {
            destinationTon = ReadSingleByte(ref position);
            destinationNpi = ReadSingleByte(ref position);
            destination = ReadCString(ref position);
        }
        value = ReadSingleByte(ref position);
        // esm_class bits 0x04 and 0x20 mark a receipt-type message, whose text is returned raw
        // further down.
        if ((value & 4) != 0 || (value & 0x20) != 0)
        {
            type = MessageType.DeliveryReport;
        }
        else
        {
            type = MessageType.Submit;
        }
        if ((value & 64) != 0)
        {
            hasUdh = true;
        }
        else
        {
            hasUdh = false;
        }
        // protocol_id and priority_flag are kept only when non-zero, as two hex digits, so 3
        // becomes 03.
        value = ReadSingleByte(ref position);
        if (value != 0)
        {
            builder.SetValue("smpp.protocol_id", ConversionHelpers.ToHexText(value, 2));
        }
        value = ReadSingleByte(ref position);
        if (value != 0)
        {
            builder.SetValue("smpp.priority_flag", ConversionHelpers.ToHexText(value, 2));
        }
        scheduleText = ReadCString(ref position);
        if (scheduleText != "")
        {
            // relative is reused for both times; each ParseSmppDate call sets it before it is
            // read.
            scheduledDate = ParseSmppDate(scheduleText, ref relative);
            if (relative)
            {
                AddFlag(ref flags, PacketFlags.ScheduleRelative);
            }
            else
            {
                AddFlag(ref flags, PacketFlags.ScheduleAbsolute);
            }
        }
        validityText = ReadCString(ref position);
        if (validityText != "")
        {
            validityDate = ParseSmppDate(validityText, ref relative);
            if (relative)
            {
                AddFlag(ref flags, PacketFlags.ValidityRelative);
            }
            else
            {
                AddFlag(ref flags, PacketFlags.ValidityAbsolute);
            }
        }
        if (ReadSingleByte(ref position) != 0)
        {
            AddFlag(ref flags, PacketFlags.DeliveryReceipt);
        }
        if (ReadSingleByte(ref position) != 0)
        {
            builder.SetValue("smpp.replace_if_present", "1");
        }
        // Classifies data_coding by testing bits in a fixed order, with the values 3, 6 and 7
        // excluded from earlier tests. For example, 0x08 is Unicode, while 0x18 is also Unicode
        // but has extra bits, so it is stored in smpp.dcs and raises Flash below. 0xF5 passes the
        // 4-bit test, becomes Binary and is stored. 0xF1 matches no test, stays Default without
        // being stored, and raises Class1.
        dcs = ReadSingleByte(ref position);
        customDcs = false;
        if ((dcs & 2) == 2 && dcs != 3 && dcs != 6 && dcs != 7)
        {
            coding = DataCoding.Binary;
            if ((dcs & 2) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 4) == 4 && dcs != 6 && dcs != 7)
        {
            coding = DataCoding.Binary;
            if ((dcs & 4) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 8) == 8)
        {
            coding = DataCoding.Unicode;
            if ((dcs & 8) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 3) == 3 && dcs != 7)
        {
            coding = DataCoding.Latin1;
            if ((dcs & 3) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 6) == 6)
        {
            coding = DataCoding.Cyrillic;
            if ((dcs & 6) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 7) == 7)
        {
            coding = DataCoding.Hebrew;
            if ((dcs & 7) != dcs)
            {
                customDcs = true;
            }
        }
        else
        {
            coding = DataCoding.Default;
        }
        // A value with extra bits is stored in smpp.dcs as two hex digits, which WriteSubmitSm
        // reads back to send the same byte.
        if (customDcs)
        {
            builder.SetValue("smpp.dcs", ConversionHelpers.ToHexText(dcs, 2));
        }
        // High nibble 1 gives Flash, and high nibble F with low nibble 0 to 3 gives the matching
        // class flag; other patterns add no flag.
        if ((dcs & 240) == 16)
        {
            AddFlag(ref flags, PacketFlags.Flash);
        }
        if ((dcs & 240) == 240 && (dcs & 15) == 0)
        {
            AddFlag(ref flags, PacketFlags.Class0);
        }
        if ((dcs & 240) == 240 && (dcs & 15) == 1)
        {
            AddFlag(ref flags, PacketFlags.Class1);
        }
        if ((dcs & 240) == 240 && (dcs & 15) == 2)
        {
            AddFlag(ref flags, PacketFlags.Class2);
        }
        if ((dcs & 240) == 240 && (dcs & 15) == 3)
        {
            AddFlag(ref flags, PacketFlags.Class3);
        }
        // Skips sm_default_msg_id; the next byte is sm_length, used both to read the message and
        // by SplitSegment.
        ReadSingleByte(ref position);
        value = ReadSingleByte(ref position);
        payload = ReadBytes(ref position, value);
        // Everything after the message bytes is treated as TLVs: it is kept whole as hex in
        // smpp.tlvs and scanned by ReadTlvs for the two named tags.
        tlvs = ReadBytes(ref position, ((Buffer != null) ? Buffer.Length : 0) - position);
        if (((tlvs != null) ? tlvs.Length : 0) > 0)
        {
            builder.SetValue("smpp.tlvs", BinaryTextConverter.BytesToHex(tlvs));
        }
        ReadTlvs(tlvs, builder, "", "");
        // SplitSegment separates the UDH from the message when esm_class had bit 64 set; the UDH
        // is returned as hex.
        BinaryTextConverter.SplitSegment(payload, false, hasUdh, value, ref header, ref payload);
        udh = BinaryTextConverter.BytesToHex(header);
        // Decodes by the detected coding. Default uses DecodeGsmString with option 32, 64 or 16
        // chosen from options, and Latin1, Cyrillic and Hebrew use 32. Binary becomes hex text,
        // and Unicode goes through Utf16BytesToText. A coding without a case leaves text as the
        // caller passed it.
        switch (coding)
        {
            case DataCoding.Default:
                if ((options & 32) != 0)
                {
                    text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 32, GsmOptions.Default);
                }
                else if ((options & 64) != 0)
                {
                    text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 64, GsmOptions.Default);
                }
                else
                {
                    text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 16, GsmOptions.Default);
                }
                break;
            case DataCoding.Latin1:
                text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 32, GsmOptions.Default);
                break;
            case DataCoding.Cyrillic:
            case DataCoding.Hebrew:
                text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 32, GsmOptions.Default);
                break;
            case DataCoding.Binary:
                text = BinaryTextConverter.BytesToHex(payload);
                break;
            case DataCoding.Unicode:
                text = BinaryTextConverter.Utf16BytesToText(payload);
                break;
        }
        // Receipt-type messages return the payload characters unconverted, replacing the decoding
        // above.
        if (type == MessageType.DeliveryReport)
        {
            text = BinaryTextConverter.BytesToChars(payload);
        }
        properties = builder.Serialize();
    }

    /// <summary>
    /// Builds submit_sm_resp (0x80000004), or submit_multi_resp (0x80000021) when multi is set,
    /// with the message id as the only body field; ReadResponse reads it back.
    /// </summary>
    protected internal void WriteSubmitResponse(uint sequence, uint status, string messageId, bool multi)
    {
        uint length = 0, commandId;
        if (multi)
        {
            commandId = 0x80000021;
        }
        else
        {
            commandId = 0x80000004;
        }
        uint commandStatus = status;
        uint sequenceNumber = sequence;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, commandStatus, sequenceNumber);
        WriteCString(messageId);
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Takes the header status and the first C-string of the body as MessageId.
    /// </summary>
    protected internal override void ReadResponse()
    {
        int position = 0;
        Status = (int)ReadHeader(ref position).CommandStatus;
        MessageId = ReadCString(ref position);
    }

    /// <summary>
    /// Builds deliver_sm (command id 5) from the same inputs as a submit. Protocol id, priority,
    /// replace flag and default message id are fixed at 0, and both time fields are empty. Only raw
    /// smpp.tlvs follow the message; the WriteTlvs entries are not added. ReadMessageFields parses
    /// this layout.
    /// </summary>
    protected internal void WriteDeliverSm(uint sequence, string destination, int destinationTon, int destinationNpi, string source, int sourceTon, int sourceNpi, string text, DataCoding coding, string udh, int flags, string serviceType, string properties, int options)
    {
        uint length = 0, commandId = 5, status = 0, sequenceNumber = sequence;
        byte[] header;
        byte[] payload = null;
        int segment = 0;
        int dataCoding;
        MessageBuilder builder = new MessageBuilder(ConversionHelpers.EmptyIfNull(properties));
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
        WriteCString(serviceType);
        WriteSingleByte((byte)sourceTon);
        WriteSingleByte((byte)sourceNpi);
        if (HasNonNumericChars(source))
        {
            WriteCString(Gsm7Encoding.EncodeGsmString(source, 32, GsmOptions.Default));
        }
        else
        {
            WriteCString(source);
        }
        WriteSingleByte((byte)destinationTon);
        WriteSingleByte((byte)destinationNpi);
        WriteCString(destination);
        // Bit 0x40 is set whenever udh is anything but the empty string.
        if (udh != "")
        {
            WriteSingleByte(0x40);
        }
        else
        {
            WriteSingleByte(0);
        }
        // protocol_id and priority_flag are 0, and the schedule and validity times are empty.
        WriteSingleByte(0);
        WriteSingleByte(0);
        WriteCString("");
        WriteCString("");
        if (HasFlag(flags, PacketFlags.DeliveryReceipt))
        {
            WriteSingleByte(1);
        }
        else
        {
            WriteSingleByte(0);
        }
        // replace_if_present is always 0.
        WriteSingleByte(0);
        dataCoding = 0;
        switch (coding)
        {
            case DataCoding.Default:
                dataCoding = 0x00;
                break;
            case DataCoding.Binary:
                dataCoding = 0x04;
                break;
            case DataCoding.Unicode:
                dataCoding = 0x08;
                break;
            case DataCoding.Latin1:
                dataCoding = 0x03;
                break;
            case DataCoding.Cyrillic:
                dataCoding = 0x06;
                break;
            case DataCoding.Hebrew:
                dataCoding = 0x07;
                break;
        }
        if (HasFlag(flags, PacketFlags.Flash))
        {
            dataCoding = dataCoding | 0x000010;
        }
        if (HasFlag(flags, PacketFlags.Class0))
        {
            dataCoding = dataCoding | 0x000F0;
        }
        if (HasFlag(flags, PacketFlags.Class1))
        {
            dataCoding = dataCoding | 0x000F1;
        }
        if (HasFlag(flags, PacketFlags.Class2))
        {
            dataCoding = dataCoding | 0x000F2;
        }
        if (HasFlag(flags, PacketFlags.Class3))
        {
            dataCoding = dataCoding | 0x000F3;
        }
        // As in WriteSubmitSm, smpp.dcs replaces the whole computed data_coding byte.
        if (builder.HasKey("smpp.dcs"))
        {
            dataCoding = ConversionHelpers.ParseHexOrDefault(builder.GetValue("smpp.dcs", ""), dataCoding);
        }
        WriteSingleByte((byte)dataCoding);
        WriteSingleByte(0);
        header = BinaryTextConverter.HexToBytes(udh);
        switch (coding)
        {
            case DataCoding.Default:
                if ((options & 32) != 0)
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 32, GsmOptions.Default);
                }
                else if ((options & 64) != 0)
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 64, GsmOptions.Default);
                }
                else
                {
                    text = Gsm7Encoding.EncodeGsmString(text, 16, GsmOptions.Default);
                }
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Latin1:
                text = Gsm7Encoding.EncodeGsmString(text, 32, GsmOptions.Default);
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Cyrillic:
            case DataCoding.Hebrew:
                text = Gsm7Encoding.EncodeGsmString(text, 32, GsmOptions.Default);
                payload = BinaryTextConverter.GetCp1252Bytes(text);
                break;
            case DataCoding.Binary:
                payload = BinaryTextConverter.HexToBytes(text);
                break;
            case DataCoding.Unicode:
                payload = BinaryTextConverter.TextToUtf16Bytes(text);
                break;
        }
        bool multipart = (options & 0x0F) != 0 && coding == DataCoding.Default;
        payload = BinaryTextConverter.AppendSegment(header, payload, multipart, ref segment);
        WriteSingleByte((byte)((payload != null) ? payload.Length : 0));
        WriteBytes(payload);
        WriteBytes(BinaryTextConverter.HexToBytes(builder.GetValue("smpp.tlvs", "")));
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Parses a deliver_sm or data_sm in Buffer, including delivery receipts, into message fields
    /// and receipt details. Receipt details come from TLVs (id in tag 30, error in 0x423, state in
    /// 0x42f) and from the key:value text, with the TLV id taking precedence. The message counts as
    /// a DeliveryReport when esm_class marks it or when the text scan brings its counter to zero.
    /// For reports, source and destination are swapped before returning.
    /// </summary>
    protected internal void ReadMessageFields(ref MessageType type, ref string messageId, ref string destination, ref int destinationTon, ref int destinationNpi, ref string source, ref int sourceTon, ref int sourceNpi, ref string text, ref DataCoding coding, ref string udh, ref string serviceType, ref string properties, ref int state, ref int error, ref DateTime doneDate, int options)
    {
        int position = 0, fieldPosition, tag = 0, esmClass, length = 0, dcs, remaining;
        byte[] tlvs;
        byte[] value = null;
        byte[] header = null;
        byte[] payload = null;
        bool hasUdh;
        string key = null, fieldValue = null;
        string swapText;
        int swapNumber;
        MessageBuilder builder = new MessageBuilder("");
        // Defaults returned when nothing supplies a value: empty id, state 0, error -1 and
        // DateTime.MinValue.
        messageId = "";
        state = 0;
        error = -1;
        doneDate = DateTime.MinValue;
        // 259 is 0x103, data_sm, whose body has no protocol id, priority, times, replace flag or
        // short message. For 33 the destination fields are not read.
        bool isDataSm = ReadHeader(ref position).CommandId == 259;
        bool isMulti = ReadHeader(ref position).CommandId == 33;
        serviceType = ReadCString(ref position);
        if (serviceType != "")
        {
            builder.SetValue("smpp.service-type", serviceType);
        }
        sourceTon = ReadSingleByte(ref position);
        sourceNpi = ReadSingleByte(ref position);
        source = ReadCString(ref position);
        if (!isMulti)
        {
            destinationTon = ReadSingleByte(ref position);
            destinationNpi = ReadSingleByte(ref position);
            destination = ReadCString(ref position);
        }
        esmClass = ReadSingleByte(ref position);
        // A non-zero esm_class is kept in properties through ToText.
        if (esmClass != 0)
        {
            builder.SetValue("smpp.esm-class", ConversionHelpers.ToText(esmClass));
        }
        if ((esmClass & 4) != 0 || (esmClass & 0x20) != 0)
        {
            type = MessageType.DeliveryReport;
        }
        else
        {
            type = MessageType.Deliver;
        }
        if ((esmClass & 64) != 0)
        {
            hasUdh = true;
        }
        else
        {
            hasUdh = false;
        }
        // Skips protocol_id, priority_flag and the two time strings, which deliver_sm has and
        // data_sm does not.
        if (!isDataSm)
        {
            ReadSingleByte(ref position);
            ReadSingleByte(ref position);
            ReadCString(ref position);
            ReadCString(ref position);
        }
        // Reads registered_delivery, present in both; replace_if_present follows only in
        // deliver_sm.
        ReadSingleByte(ref position);
        if (!isDataSm)
        {
            ReadSingleByte(ref position);
        }
        // Same data_coding classification as ReadSubmitFields, but no flags are derived from it
        // here.
        dcs = ReadSingleByte(ref position);
        bool customDcs = false;
        if ((dcs & 2) == 2 && dcs != 3 && dcs != 6 && dcs != 7)
        {
            coding = DataCoding.Binary;
            if ((dcs & 2) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 4) == 4 && dcs != 6 && dcs != 7)
        {
            coding = DataCoding.Binary;
            if ((dcs & 4) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 8) == 8)
        {
            coding = DataCoding.Unicode;
            if ((dcs & 8) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 3) == 3 && dcs != 7)
        {
            coding = DataCoding.Latin1;
            if ((dcs & 3) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 6) == 6)
        {
            coding = DataCoding.Cyrillic;
            if ((dcs & 6) != dcs)
            {
                customDcs = true;
            }
        }
        else if ((dcs & 7) == 7)
        {
            coding = DataCoding.Hebrew;
            if ((dcs & 7) != dcs)
            {
                customDcs = true;
            }
        }
        else
        {
            coding = DataCoding.Default;
        }
        if (customDcs)
        {
            builder.SetValue("smpp.dcs", ConversionHelpers.ToHexText(dcs, 2));
        }
        // Reads sm_default_msg_id and sm_length. A length beyond what remains is clamped and the
        // message marked malformed; for example, 50 declared with 10 bytes left reads 10.
        if (!isDataSm)
        {
            ReadSingleByte(ref position);
            length = ReadSingleByte(ref position);
            if (length > ((Buffer != null) ? Buffer.Length : 0) - position)
            {
                builder.SetValue("smpp.content-malformed", "1");
                length = ((Buffer != null) ? Buffer.Length : 0) - position;
            }
            payload = ReadBytes(ref position, length);
        }
        // The rest of the PDU is the TLV area, kept whole in smpp.tlvs; for data_sm it starts
        // right after data_coding.
        tlvs = ReadBytes(ref position, ((Buffer != null) ? Buffer.Length : 0) - position);
        if (((tlvs != null) ? tlvs.Length : 0) > 0)
        {
            builder.SetValue("smpp.tlvs", BinaryTextConverter.BytesToHex(tlvs));
        }
        ReadTlvs(tlvs, builder, "", "");
        // Second pass over the same TLVs from their start, this time for receipt fields.
        position = 0;
        while (TryReadTlv(tlvs, ref position, ref tag, ref value))
        {
            switch (tag)
            {
                case 30:
                    // Tag 30 holds a zero-terminated id, so its last byte is dropped;
                    // WriteDeliveryReceipt writes messageId plus a zero in this tag.
                    messageId = BinaryTextConverter.BytesToChars(ConversionHelpers.SliceBytes(value, 0, ((value != null) ? value.Length : 0) - 1));
                    break;
                case 0x00000423:
                    // Three value bytes form the error as a 24-bit high-byte-first number.
                    // WriteDeliveryReceipt writes 1 followed by two bytes of error. On a
                    // little-endian host, its error 300 (0x012C) therefore reads back as 65536 +
                    // 256 + 44 = 65836.
                    error = value[0] * 65536 + value[1] * 256 + value[2];
                    break;
                case 0x00000424:
                    // Tag 0x424 supplies the message only when short_message was empty, which is
                    // how data_sm carries it.
                    if (((payload != null) ? payload.Length : 0) == 0)
                    {
                        payload = ConversionHelpers.SliceBytes(value, 0, (value != null) ? value.Length : 0);
                    }
                    break;
                case 0x0000042f:
                    // The first value byte becomes state.
                    state = value[0];
                    break;
            }
        }
        try
        {
            // Any exception from SplitSegment empties the message and UDH, marks the content
            // malformed and removes the raw TLV copy from properties.
            BinaryTextConverter.SplitSegment(payload, false, hasUdh, length, ref header, ref payload);
        }
        catch
        {
            builder.SetValue("smpp.content-malformed", "1");
            builder.Remove("smpp.tlvs");
            payload = new byte[0];
            header = new byte[0];
        }
        udh = BinaryTextConverter.BytesToHex(header);
        switch (coding)
        {
            case DataCoding.Default:
                if ((options & 32) != 0)
                {
                    text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 32, GsmOptions.Default);
                }
                else if ((options & 64) != 0)
                {
                    text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 64, GsmOptions.Default);
                }
                else
                {
                    text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 16, GsmOptions.Default);
                }
                break;
            case DataCoding.Latin1:
                text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 32, GsmOptions.Default);
                break;
            case DataCoding.Cyrillic:
            case DataCoding.Hebrew:
                text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(payload), 32, GsmOptions.Default);
                break;
            case DataCoding.Binary:
                text = BinaryTextConverter.BytesToHex(payload);
                break;
            case DataCoding.Unicode:
                text = BinaryTextConverter.Utf16BytesToText(payload);
                break;
        }
        if (type == MessageType.DeliveryReport)
        {
            text = BinaryTextConverter.BytesToChars(payload);
        }
        // Scans the text as key:value fields, such as the receipt text WriteDeliveryReceipt
        // builds. remaining starts at 3 and drops for a stored id, for each stat or state, and for
        // each err. One of each brings it to 0.
        for (fieldPosition = 1, remaining = 3; TryParseTextField(text, ref fieldPosition, ref key, ref fieldValue);)
        {
            // Any casing of id or msgid is accepted; only the first one is used, and only when tag
            // 30 did not already fill messageId.
            if (key == "ID" || key == "MSGID")
            {
                if (messageId == "")
                {
                    messageId = fieldValue;
                    remaining--;
                }
            }
            else if (ConversionHelpers.ToLowerText(key) == "id" || ConversionHelpers.ToLowerText(key) == "msgid")
            {
                if (messageId == "")
                {
                    messageId = fieldValue;
                    remaining--;
                }
            }
            else if (ConversionHelpers.ToLowerText(key) == "stat" || ConversionHelpers.ToLowerText(key) == "state")
            {
                // Receipt state words map to MessageState; an unrecognised word gives Unknown and
                // overrides any state taken from the TLV.
                if (fieldValue == "ENROUTE")
                {
                    state = (int)MessageState.Enroute;
                }
                else if (fieldValue == "DELIVRD")
                {
                    state = (int)MessageState.Delivered;
                }
                else if (fieldValue == "EXPIRED")
                {
                    state = (int)MessageState.Expired;
                }
                else if (fieldValue == "DELETED")
                {
                    state = (int)MessageState.Deleted;
                }
                else if (fieldValue == "UNDELIV")
                {
                    state = (int)MessageState.Undeliverable;
                }
                else if (fieldValue == "ACCEPTD")
                {
                    state = (int)MessageState.Accepted;
                }
                else if (fieldValue == "UNKNOWN")
                {
                    state = (int)MessageState.Unknown;
                }
                else if (fieldValue == "REJECTD")
                {
                    state = (int)MessageState.Rejected;
                }
                else
                {
                    state = (int)MessageState.Unknown;
                }
                remaining--;
            }
            else if (key == "err")
            {
                error = ConversionHelpers.ParseIntOrDefault(fieldValue, -1);
                remaining--;
            }
            else if (key == "done date")
            {
                try
                {
                    if (fieldValue != null && fieldValue.Length == 10)
                    {
                        doneDate = new DateTime(2000 + ParseDigitPair(fieldValue, 1), ParseDigitPair(fieldValue, 3), ParseDigitPair(fieldValue, 5), ParseDigitPair(fieldValue, 7), ParseDigitPair(fieldValue, 9), 0, 0);
                    }
                    else if (fieldValue != null && fieldValue.Length == 12)
                    {
                        try
                        {
                            doneDate = new DateTime(2000 + ParseDigitPair(fieldValue, 1), ParseDigitPair(fieldValue, 3), ParseDigitPair(fieldValue, 5), ParseDigitPair(fieldValue, 7), ParseDigitPair(fieldValue, 9), ParseDigitPair(fieldValue, 11), 0);
                        }
                        catch
                        {
                            // When the 12 digits do not form a valid date, they are read again
                            // from the third character as YYMMDDhhmm, which matches a value
                            // written with a four-digit year.
                            doneDate = new DateTime(2000 + ParseDigitPair(fieldValue, 3), ParseDigitPair(fieldValue, 5), ParseDigitPair(fieldValue, 7), ParseDigitPair(fieldValue, 9), ParseDigitPair(fieldValue, 11), 0, 0);
                        }
                    }
                }
                catch
                {
                    doneDate = DateTime.MinValue;
                }
            }
        }
        // The message becomes a report only when the counter ends at exactly 0.
        if (remaining == 0)
        {
            type = MessageType.DeliveryReport;
        }
        // Reports come back with source and destination, and their TON and NPI, exchanged.
        if (type == MessageType.DeliveryReport)
        {
            swapText = destination;
            destination = source;
            source = swapText;
            swapNumber = destinationTon;
            destinationTon = sourceTon;
            sourceTon = swapNumber;
            swapNumber = destinationNpi;
            destinationNpi = sourceNpi;
            sourceNpi = swapNumber;
        }
        properties = builder.Serialize();
    }

    /// <summary>
    /// Builds a deliver_sm carrying a delivery receipt in two forms. The short message is the text
    /// id, sub, dlvrd, submit date, done date, stat, err and text, and TLVs carry the id (30),
    /// error (0x423), the same text (0x424) and the state (0x42f). esm_class is 4 for
    /// DeliveryReceipt, 32 for IntermediateNotification and 0 otherwise; ReadMessageFields tests
    /// those bits. state must lie in 1 to 8, or DestinationException is thrown before Buffer is
    /// touched.
    /// </summary>
    protected internal void WriteDeliveryReceipt(uint sequence, string destination, int destinationTon, int destinationNpi, string source, int sourceTon, int sourceNpi, MessageMode mode, string serviceType, string messageId, int submitted, int delivered, DateTime submitDate, DateTime doneDate, MessageState state, int error, string text, int options, string properties)
    {
        uint length = 0, commandId = 5, status = 0, sequenceNumber = sequence;
        byte[] payload;
        int segment = 0;
        int esmClass;
        string receipt;
        MessageBuilder builder;
        // Indexed by state - 1, so state 1 gives ENROUTE and state 8 gives REJECTD.
        string[] stateNames = new string[] { "ENROUTE", "DELIVRD", "EXPIRED", "DELETED", "UNDELIV", "ACCEPTD", "UNKNOWN", "REJECTD" };
        builder = new MessageBuilder(ConversionHelpers.EmptyIfNull(properties));
        if ((int)state < 1 || (int)state > 8)
        {
            throw new DestinationException("Bad MessageState syntax");
        }
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
        WriteCString(serviceType);
        WriteSingleByte((byte)sourceTon);
        WriteSingleByte((byte)sourceNpi);
        if (HasNonNumericChars(source))
        {
            WriteCString(Gsm7Encoding.EncodeGsmString(source, 32, GsmOptions.Default));
        }
        else
        {
            WriteCString(source);
        }
        WriteSingleByte((byte)destinationTon);
        WriteSingleByte((byte)destinationNpi);
        if (HasNonNumericChars(destination))
        {
            WriteCString(Gsm7Encoding.EncodeGsmString(destination, 32, GsmOptions.Default));
        }
        else
        {
            WriteCString(destination);
        }
        switch (mode)
        {
            case MessageMode.DeliveryReceipt:
                esmClass = 4;
                break;
            case MessageMode.IntermediateNotification:
                esmClass = 32;
                break;
            default:
                esmClass = 0;
                break;
        }
        WriteSingleByte((byte)esmClass);
        WriteSingleByte(0);
        WriteSingleByte(0);
        WriteCString("");
        WriteCString("");
        // registered_delivery 1, then replace_if_present, data_coding and sm_default_msg_id all 0.
        WriteSingleByte(1);
        WriteSingleByte(0);
        WriteSingleByte(0);
        WriteSingleByte(0);
        receipt = "";
        receipt = receipt + "id:" + messageId + " ";
        // Counts and error are padded to three digits: 1 becomes 001, while 1234 stays 1234.
        receipt = receipt + "sub:" + string.Format("{0:000}", submitted) + " ";
        receipt = receipt + "dlvrd:" + string.Format("{0:000}", delivered) + " ";
        // Both dates use yyMMddHHmm, the 10-digit form that ReadMessageFields parses for done
        // date.
        receipt = receipt + "submit date:" + submitDate.ToString("yyMMddHHmm") + " ";
        receipt = receipt + "done date:" + doneDate.ToString("yyMMddHHmm") + " ";
        receipt = receipt + "stat:" + stateNames[(int)state - 1] + " ";
        receipt = receipt + "err:" + string.Format("{0:000}", error) + " ";
        // The text part is ConversionHelpers.Substring(text, 0, 20) and comes last, the one place
        // where TryParseTextField lets a value keep its spaces.
        receipt = receipt + "text:" + ConversionHelpers.Substring(text, 0, 20);
        // The short-message copy goes through EncodeGsmString with option 16 before becoming
        // bytes, while the 0x424 copy below is the plain receipt text.
        payload = BinaryTextConverter.GetCp1252Bytes(Gsm7Encoding.EncodeGsmString(receipt, 16, GsmOptions.Default));
        byte[] header = new byte[0];
        payload = BinaryTextConverter.AppendSegment(header, payload, false, ref segment);
        WriteSingleByte((byte)((payload != null) ? payload.Length : 0));
        WriteBytes(payload);
        WriteLengthPrefixed(30, BinaryTextConverter.GetCp1252Bytes(messageId + "\0"));
        // payload is reused as scratch space. The error TLV gets three bytes: a leading 1, then
        // the two low bytes of error, high first on a little-endian host, so 300 gives 01 01 2C.
        ConversionHelpers.ResizeBuffer(ref payload, 3);
        payload[0] = 1;
        payload[1] = BitConverter.GetBytes(error)[1];
        payload[2] = BitConverter.GetBytes(error)[0];
        WriteLengthPrefixed(0x423, payload);
        WriteLengthPrefixed(0x424, BinaryTextConverter.GetCp1252Bytes(receipt + "\0"));
        // Then one byte holding the state number.
        ConversionHelpers.ResizeBuffer(ref payload, 1);
        payload[0] = (byte)(int)state;
        WriteLengthPrefixed(0x42f, payload);
        WriteBytes(BinaryTextConverter.HexToBytes(builder.GetValue("smpp.tlvs", "")));
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Builds query_sm (command id 3): the message id, then an empty source address with TON and
    /// NPI 0. ReadQuerySmResponse parses the reply.
    /// </summary>
    protected internal void WriteQuerySm(uint sequence, string messageId)
    {
        uint length = 0, commandId = 3, status = 0, sequenceNumber = sequence;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
        WriteCString(messageId);
        WriteSingleByte(0);
        WriteSingleByte(0);
        WriteCString("");
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Reads query_sm_resp: message id, final date, then state and error as single bytes. A
    /// non-zero header status returns right after setting Status, leaving the defaults set above.
    /// An empty final date gives DateTime.MinValue, because ParseSmppDate fails on it and catches
    /// the error itself.
    /// </summary>
    protected internal void ReadQuerySmResponse(ref string messageId, ref DateTime finalDate, ref int state, ref int error)
    {
        messageId = "";
        state = 0;
        error = -1;
        finalDate = DateTime.MinValue;
        int position = 0;
        Status = (int)ReadHeader(ref position).CommandStatus;
        if (Status != 0)
            return;
        messageId = ReadCString(ref position);
        string dateText = ReadCString(ref position);
        bool relative = false;
        try
        {
            finalDate = ParseSmppDate(dateText, ref relative);
        }
        catch
        {
            finalDate = DateTime.MinValue;
        }
        state = ReadSingleByte(ref position);
        error = ReadSingleByte(ref position);
    }

    /// <summary>
    /// Builds cancel_sm (command id 8): an empty service type, the message id, then empty source
    /// and destination addresses with TON and NPI 0.
    /// </summary>
    protected internal void WriteCancelSm(uint sequence, string messageId)
    {
        uint length = 0, commandId = 8, status = 0, sequenceNumber = sequence;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
        WriteCString("");
        WriteCString(messageId);
        WriteSingleByte(0);
        WriteSingleByte(0);
        WriteCString("");
        WriteSingleByte(0);
        WriteSingleByte(0);
        WriteCString("");
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Like ReadStatus, but hands the header status back through the parameter instead of Status.
    /// </summary>
    protected internal void ReadStatusInto(ref int status)
    {
        int position = 0;
        status = (int)ReadHeader(ref position).CommandStatus;
    }

    /// <summary>
    /// Header-only enquire_link (0x15), so the fixed length 16 needs no patch.
    /// </summary>
    protected internal void WriteEnquireLink(uint sequence)
    {
        uint length = 0x10;
        uint commandId = 0x15;
        uint status = 0;
        uint sequenceNumber = sequence;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequenceNumber);
    }

    /// <summary>
    /// Clears Status; nothing else is reset.
    /// </summary>
    protected internal override void ResetState()
    {
        Status = 0;
    }

    /// <summary>
    /// Builds a PDU from header values and a hex body written as is, then patches the length, so
    /// body must not contain a header; WriteHeaderWithBody is the variant that expects one.
    /// </summary>
    protected internal void WriteRawPdu(uint commandId, uint status, uint sequence, string body)
    {
        uint length = 0;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, status, sequence);
        WriteBytes(BinaryTextConverter.HexToBytes(body));
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Answers request with a status-0 response built by WriteResponsePdu.
    /// </summary>
    protected internal override void Relay(PacketBase request)
    {
        WriteResponsePdu(request, 0);
    }

    /// <summary>
    /// Builds the generic response to request by setting the top bit of its command id, so 5
    /// becomes 0x80000005, and copying its sequence number. A request classified as Deliver gets an
    /// empty message id, one zero byte, giving a 17-byte PDU; others get only the 16-byte header.
    /// request must be an SmppPdu, or the casts throw InvalidCastException.
    /// </summary>
    protected internal void WriteResponsePdu(PacketBase request, int status)
    {
        int position = 0;
        uint length = 0;
        uint commandId = 0x80000000 | ((SmppPdu)request).ReadHeader(ref position).CommandId;
        uint commandStatus = (uint)status;
        // The second ReadHeader restarts at offset 0, so both values come from the request's
        // header.
        uint sequence = ((SmppPdu)request).ReadHeader(ref position).SequenceNumber;
        MessageType type = ((SmppPdu)request).GetRecordKind();
        bool withMessageId = false;
        if (type == MessageType.Deliver || type == MessageType.DeliveryReport)
        {
            withMessageId = true;
        }
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeaderFields(length, commandId, commandStatus, sequence);
        if (withMessageId)
        {
            WriteCString("");
        }
        Buffer[0] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[0];
        Buffer[1] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[1];
        Buffer[2] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[2];
        Buffer[3] = BitConverter.GetBytes(ConversionHelpers.SwapBytes32((uint)((Buffer != null) ? Buffer.Length : 0)))[3];
    }

    /// <summary>
    /// Reads two characters starting at start through ConversionHelpers.Substring and
    /// ParseIntOrDefault, returning 0 when they do not parse; unlike ParseDigitPair, start is
    /// passed on without subtracting 1.
    /// </summary>
    private ushort ParseTwoDigits(string text, int start)
    {
        return (ushort)ConversionHelpers.ParseIntOrDefault(ConversionHelpers.Substring(text, start, 2), 0);
    }
}
