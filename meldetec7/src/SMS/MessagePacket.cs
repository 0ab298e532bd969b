using System;

/// <summary>
/// Binary packet with a fixed 10-byte header: 4-byte sequence, kind byte, command byte, 2 reserved
/// bytes, then a 2-byte body size.
/// </summary>
sealed class MessagePacket : PacketBase
{
    protected internal string MessageId;

    protected internal DateTime Timestamp;

    protected internal MessagePacket(ClientSocket socket) : base(socket)
    {
    }

    /// <summary>
    /// Reads two-digit fields at 1-based positions 1, 3, 5, 7, 9 and 11 as year, month, day, hour,
    /// minute and second. For example "240315123045" gives 2024-03-15 12:30:45. Characters past the
    /// twelfth are ignored.
    /// </summary>
    protected internal DateTime ParseDate(string text)
    {
        try
        {
            // An empty string gives MinValue. Any part that DateTime rejects, such as month 13, is
            // caught below and also gives MinValue.
            if (text != "")
                return new DateTime(2000 + ReadDatePart(1, text), ReadDatePart(3, text),
                            ReadDatePart(5, text), ReadDatePart(7, text), ReadDatePart(9, text),
                            ReadDatePart(11, text), 0);
            else
                return DateTime.MinValue;
        }
        catch
        {
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// The last field doubles as the body size. Builders that send a body pass 0 here and patch
    /// bytes 8 and 9 once the buffer is complete.
    /// </summary>
    protected internal void WriteHeader(int sequence, byte kind, byte command, ushort parameter)
    {
        WriteUInt32((uint)sequence);
        WriteSingleByte(kind);
        WriteSingleByte(command);
        WriteUInt16(0);
        WriteUInt16(parameter);
    }

    protected internal override int GetHeaderLength()
    {
        return 10;
    }

    protected internal override int GetTotalLength()
    {
        // Relies on Buffer already holding the header, because ReadHeader parses from offset 0.
        return GetHeaderLength() + ReadHeader().BodySize;
    }

    protected internal override MessageClass GetMessageClass()
    {
        // Kind 1 marks a response. Every other value is treated as a request.
        if (ReadHeader().Kind == 1)
            return MessageClass.Response;
        else
            return MessageClass.Request;
    }

    /// <summary>
    /// Command codes mean different things per direction: 0 and 11 are responses, 4 and 9 are
    /// requests. Anything else maps to Unknown.
    /// </summary>
    protected internal override MessageType GetRecordKind()
    {
        if (GetMessageClass() == MessageClass.Response)
        {
            switch (ReadHeader().Command)
            {
                case 0:

                    return MessageType.SubmitResponse;

                case 11:

                    return MessageType.QueryResponse;

                default:
                    return MessageType.Unknown;
            }
        }
        else
        {
            switch (ReadHeader().Command)
            {
                case 4:

                    return MessageType.Deliver;

                case 9:

                    return MessageType.StatusReport;

                default:
                    return MessageType.Unknown;
            }
        }
    }

    protected internal uint GetSequenceNumber()
    {
        return (uint)ReadHeader().Sequence;
    }

    protected internal override int GetSequence()
    {
        return (int)GetSequenceNumber();
    }

    protected internal PacketHeader ReadHeader()
    {
        int offset = 0;

        PacketHeader header = default(PacketHeader);

        header.Sequence = (int)ReadUInt32(ref offset);
        header.Kind = ReadSingleByte(ref offset);
        header.Command = ReadSingleByte(ref offset);
        // The reserved two bytes are read only to advance the offset to the body size.
        ReadUInt16(ref offset);
        header.BodySize = ReadUInt16(ref offset);
        return header;
    }

    protected internal void WriteLogin(string name, string password)
    {
        // Truncating first makes the header land at offset 0, which the patch of bytes 8 and 9
        // assumes.
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeader(1, 0, 13, 0);
        WriteSingleByte((byte)(name == null ? 0 : name.Length));
        WriteAscii(name);
        WriteAscii(password);
        // Body size is the total length minus the 10 header bytes, written low byte first.
        Buffer[8] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[0];
        Buffer[9] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[1];
    }

    protected internal void WriteSubmitMessage(uint sequence, string sender, string destination, int ton, int npi,
        string text, DataCoding coding, string udh, int options)
    {
        byte[] udhBytes, body = null;
        int septets = 0;
        int octets = 0;
        byte dcs = 0;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeader((int)sequence, 0, 0, 0);
        WriteSingleByte((byte)(sender == null ? 0 : sender.Length));
        WriteAscii(sender);
        WriteSingleByte(2);
        WriteUInt32(0);
        WriteSingleByte(1);
        // The address length counts the two one-digit hex type characters written before it. For
        // example, a 10-digit destination gives 12.
        WriteSingleByte((byte)((destination == null ? 0 : destination.Length) + 2));
        // TON is stored offset by 8 as a single hex digit. ReadDeliverMessage and ReadStatusReport
        // subtract the 8 again.
        WriteAscii(ConversionHelpers.ToHexText(ton + 8, 1));
        WriteAscii(ConversionHelpers.ToHexText(npi, 1));
        WriteAscii(destination);
        WriteSingleByte(0);

        // A coding not listed here leaves dcs at 0.
        switch (coding)
        {
            case DataCoding.Default:
                dcs = 0;
                break;
            case DataCoding.Binary:
                dcs = 4;
                break;
            case DataCoding.Unicode:
                dcs = 8;
                break;
            case DataCoding.Latin1:
                dcs = 3;
                break;
            case DataCoding.Cyrillic:
                dcs = 6;
                break;
            case DataCoding.Hebrew:
                dcs = 7;
                break;
            case DataCoding.BinaryClass1:
                dcs = 245;
                break;
        }

        // Class flags are ORed onto the coding value, so setting more than one merges their bits
        // rather than choosing one.
        if (HasFlag(options, PacketFlags.ClassIndicator))
            dcs = (byte)(dcs | 16);

        if (HasFlag(options, PacketFlags.Class0))
            dcs = (byte)(dcs | 240);

        if (HasFlag(options, PacketFlags.Class1))
            dcs = (byte)(dcs | 241);

        if (HasFlag(options, PacketFlags.Class2))
            dcs = (byte)(dcs | 242);

        if (HasFlag(options, PacketFlags.Class3))
            dcs = (byte)(dcs | 243);

        WriteSingleByte(dcs);

        if (HasFlag(options, PacketFlags.ValidityPeriod))
        {
            WriteSingleByte(63);
        }
        else
        {
            WriteSingleByte(0);
        }

        WriteSingleByte(0);

        // Only the empty string counts as no header. This flag byte is the bit that
        // ReadDeliverMessage tests with mask 2.
        if (udh != "")
            WriteSingleByte(2);
        else
            WriteSingleByte(0);

        udhBytes = BinaryTextConverter.HexToBytes(udh);

        switch (coding)
        {
            case DataCoding.Default:

                // For the default alphabet, the octet count is the packed byte length. For every
                // other coding, octets equals the count that AppendSegment returns.
                body = BinaryTextConverter.GetCp1252Bytes(Gsm7Encoding.EncodeGsmString(text, 16, GsmOptions.Standard));
                body = BinaryTextConverter.AppendSegment(udhBytes, body, true, ref septets);
                octets = body == null ? 0 : body.Length;
                break;

            case DataCoding.Binary:
            case DataCoding.BinaryClass1:

                body = BinaryTextConverter.HexToBytes(text);
                body = BinaryTextConverter.AppendSegment(udhBytes, body, false, ref septets);
                octets = septets;
                break;

            case DataCoding.Unicode:

                body = BinaryTextConverter.TextToUtf16Bytes(text);
                body = BinaryTextConverter.AppendSegment(udhBytes, body, false, ref septets);
                octets = septets;
                break;

            case DataCoding.Latin1:
            case DataCoding.Cyrillic:
            case DataCoding.Hebrew:

                body = BinaryTextConverter.GetCp1252Bytes(text);
                body = BinaryTextConverter.AppendSegment(udhBytes, body, false, ref septets);
                octets = septets;
                break;
        }

        // Both counts are truncated to one byte, so bodies past 255 units wrap.
        WriteSingleByte((byte)(septets));
        WriteSingleByte((byte)(octets));
        WriteBytes(body);
        WriteUInt16(0);
        Buffer[8] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[0];
        Buffer[9] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[1];
    }

    protected internal void WriteInitializeSession(string originator, int ton, int npi)
    {
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeader(1, 0, 11, 0);
        WriteSingleByte((byte)((originator == null ? 0 : originator.Length) + 2));
        WriteAscii(ConversionHelpers.ToHexText(ton + 8, 1));
        WriteAscii(ConversionHelpers.ToHexText(npi, 1));
        WriteAscii(originator);
        WriteSingleByte(1);
        WriteSingleByte(0);
        Buffer[8] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[0];
        Buffer[9] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[1];
    }

    /// <summary>
    /// The acknowledgement echoes the request's sequence and command, with parameter 1 as the body
    /// size matching the single status byte 0.
    /// </summary>
    protected internal override void Relay(PacketBase request)
    {
        int sequence = ((MessagePacket)request).ReadHeader().Sequence, command = ((MessagePacket)request).ReadHeader().Command;

        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteHeader(sequence, 0, (byte)command, 1);
        WriteSingleByte(0);
    }

    protected internal void ReadDeliverMessage(ref string source, ref int sourceTon, ref int sourceNpi,
        ref string destination, ref int destinationTon, ref int destinationNpi, ref string text,
        ref DataCoding coding, ref string udh, ref DateTime timestamp)
    {
        byte value, octets;
        // Body fields start right after the 10-byte header.
        int position = 10;

        value = ReadSingleByte(ref position);
        sourceTon = ConversionHelpers.ParseIntOrDefault(ReadString(ref position, 1), 0) - 8;
        sourceNpi = ConversionHelpers.ParseIntOrDefault(ReadString(ref position, 1), 0);
        // The length byte includes the two type characters, so the number is two shorter.
        source = ReadString(ref position, value - 2);
        // These four bytes are not interpreted here.
        position = position + 4;
        value = ReadSingleByte(ref position);
        destinationTon = ConversionHelpers.ParseIntOrDefault(ReadString(ref position, 1), 0) - 8;
        destinationNpi = ConversionHelpers.ParseIntOrDefault(ReadString(ref position, 1), 0);
        destination = ReadString(ref position, value - 2);
        value = ReadSingleByte(ref position);

        // Bits 2 and 3 of the coding byte select the alphabet. Value 3 falls back to Default, so
        // text is always assigned below.
        switch ((value >> 2) & 3)
        {
            case 0:
                coding = DataCoding.Default;
                break;
            case 1:
                coding = DataCoding.Binary;
                break;
            case 2:
                coding = DataCoding.Unicode;
                break;
            default:
                coding = DataCoding.Default;
                break;
        }

        position = position + 1;
        value = ReadSingleByte(ref position);

        // Bit 1 of this flags byte says whether the body begins with a user data header.
        var hasUdh = ((value & 2) > 0) == true;

        // This count goes to SplitSegment together with the raw octets, since for the default
        // alphabet it is not a byte count.
        value = ReadSingleByte(ref position);
        octets = ReadSingleByte(ref position);
        byte[] body = ReadBytes(ref position, octets);
        byte[] header = null;
        BinaryTextConverter.SplitSegment(body, (coding == DataCoding.Default), hasUdh, value, ref header, ref body);
        udh = BinaryTextConverter.BytesToHex(header);

        switch (coding)
        {
            case DataCoding.Default:
                text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(body), 16, GsmOptions.Standard);
                break;
            case DataCoding.Binary:
                text = BinaryTextConverter.BytesToHex(body);
                break;
            case DataCoding.Unicode:
                text = BinaryTextConverter.Utf16BytesToText(body);
                break;
        }
    }

    protected internal void ReadStatusReport(ref string messageId, ref DateTime submitTime, ref string destination,
        ref int destinationTon, ref int destinationNpi, ref string source, ref int sourceTon, ref int sourceNpi,
        ref int status, ref int reason, ref DateTime doneTime)
    {
        byte value;
        int position = 10;

        value = ReadSingleByte(ref position);
        destinationTon = ConversionHelpers.ParseIntOrDefault(ReadString(ref position, 1), 0) - 8;
        destinationNpi = ConversionHelpers.ParseIntOrDefault(ReadString(ref position, 1), 0);
        destination = ReadString(ref position, value - 2);
        // Two fields are skipped here, 1 byte and then 4 bytes.
        position = position + 1;
        position = position + 4;
        messageId = ConversionHelpers.ToText((int)ReadUInt32(ref position));
        submitTime = ParseDate(ReadString(ref position, 14));
        status = ReadSingleByte(ref position);
        doneTime = ParseDate(ReadString(ref position, 14));

        // A reason byte exists only for statuses 1 and 6. Otherwise nothing is consumed and -1 is
        // reported, so the source address offset depends on this check.
        if ((status == 1) | (status == 6))
            reason = ReadSingleByte(ref position);
        else
            reason = -1;

        value = ReadSingleByte(ref position);
        sourceTon = ConversionHelpers.ParseIntOrDefault(ReadString(ref position, 1), 0) - 8;
        sourceNpi = ConversionHelpers.ParseIntOrDefault(ReadString(ref position, 1), 0);
        source = ReadString(ref position, value - 2);
    }

    protected internal override void ReadInitializeResponse()
    {
        int position = 10;
        Status = ReadSingleByte(ref position);
    }

    protected internal override void ReadResponse()
    {
        int position = 10;
        Status = ReadSingleByte(ref position);

        // Only a successful response carries an id and a timestamp. Failure clears both so earlier
        // values do not survive.
        if (Status == 0)
        {
            MessageId = ConversionHelpers.ToText((int)ReadUInt32(ref position));
            Timestamp = ParseDate(ReadString(ref position, 14));
        }
        else
        {
            MessageId = "";
            Timestamp = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Takes a 1-based position, so the substring starts one earlier.
    /// </summary>
    private ushort ReadDatePart(int position, string text)
    {
        return (ushort)ConversionHelpers.ParseIntOrDefault(ConversionHelpers.Substring(text, position - 1, 2), 0);
    }
}
