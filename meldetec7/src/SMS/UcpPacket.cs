using System;
using System.Text;

/// <summary>
/// A UCP (EMI) packet: STX, TRN/LEN/O-R/OT, '/'-separated fields, checksum, ETX.
/// </summary>
internal sealed class UcpPacket : PacketBase
{
    // Fields of the 5x operations (51 submit, 52 delivery, 53 notification, 55 inquiry, 56 delete).
    internal const int AdC = 0, OAdC = 1, NRq = 3, NT = 5, DD = 10, DDT = 11, VP = 12, SCTS = 14, Dst = 15, Rsn = 16, DSCTS = 17,
        MT = 18, NB = 19, Msg = 20, MCLs = 24, XSer = 30, FieldCount = 33;

    protected internal string SystemMessage;
    protected internal DateTime Timestamp;

    protected internal UcpPacket(ClientSocket socket) : base(socket)
    {
    }

    protected internal override bool Receive(ClientSocket socket)
    {
        byte[] one = new byte[1];
        Link = socket;
        // Emptied first so a reused packet never keeps bytes of an earlier frame.
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        // Bytes before STX (2) are read and discarded.
        do
        {
            // A zero or negative count or a socket error ends the read with false. A partial frame
            // may be left in Buffer.
            if (socket.ReceiveBytes(ref one, 1, System.Net.Sockets.SocketFlags.None) <= 0 || Link.GetLastError() != 0)
                return false;
        }
        while (one[0] != 2);
        do
        {
            // STX is stored, so a complete Buffer runs from STX to ETX inclusive. GetFrame relies
            // on this.
            WriteSingleByte(one[0]);
            if (socket.ReceiveBytes(ref one, 1, System.Net.Sockets.SocketFlags.None) <= 0 || Link.GetLastError() != 0)
                return false;
        }
        while (one[0] != 3);
        WriteSingleByte(one[0]);
        return true;
    }

    /// <summary>The text between STX and ETX.</summary>
    protected internal string GetFrame()
    {
        // Code page 28591 (ISO-8859-1) maps each byte to one char. The first and last byte (STX,
        // ETX) are left out.
        return Encoding.GetEncoding(28591).GetString(Buffer, 1, Buffer.Length - 2);
    }

    protected internal void WriteFrame(int transaction, char kind, int operation, string data)
    {
        // LEN counts everything between STX and ETX: 14 header chars, the data and 2 checksum
        // chars. For example, 10 data chars give "00026".
        string head = transaction.ToString("00") + "/" + (16 + data.Length).ToString("00000") + "/" + kind + "/" + operation.ToString("00") + "/";
        int sum = 0;
        // The checksum adds the low byte of each header and data char. Only its low 8 bits are
        // written, as two hex digits, so a sum of 0x3A7 is sent as A7.
        foreach (char c in head + data)
            sum += (byte)c;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        WriteSingleByte(2);
        WriteBytes(Encoding.GetEncoding(28591).GetBytes(head + data + ConversionHelpers.ToHexText(sum & 0xff, 2)));
        WriteSingleByte(3);
    }

    /// <summary>Reads the header; the fields are everything between OT and the checksum.</summary>
    protected internal string[] ReadHeader(ref int transaction, ref char kind, ref int operation)
    {
        // The parts are TRN, LEN, O/R, OT, the fields, and last the checksum. The checksum has its
        // own part because the data always ends in '/'.
        string[] parts = GetFrame().Split('/');
        // An unparsable TRN gives -1, a missing O/R gives ' ', and a missing OT gives -1.
        transaction = ConversionHelpers.ParseIntOrDefault(parts[0], -1);
        kind = parts.Length > 2 && parts[2].Length > 0 ? parts[2][0] : ' ';
        operation = parts.Length > 3 ? ConversionHelpers.ParseIntOrDefault(parts[3], -1) : -1;
        // Drops the four header parts and the checksum. A frame of four or five parts gives an
        // empty array.
        string[] fields = new string[Math.Max(parts.Length - 5, 0)];
        Array.Copy(parts, 4, fields, 0, fields.Length);
        return fields;
    }

    protected internal string[] ReadFields()
    {
        int transaction = 0, operation = 0;
        char kind = ' ';
        return ReadHeader(ref transaction, ref kind, ref operation);
    }

    protected internal uint GetTransaction()
    {
        int transaction = 0, operation = 0;
        char kind = ' ';
        ReadHeader(ref transaction, ref kind, ref operation);
        // In the default unchecked context, -1 becomes 4294967295 here. GetSequence turns it back
        // into -1.
        return (uint)transaction;
    }

    protected internal override int GetSequence()
    {
        return (int)GetTransaction();
    }

    protected internal override MessageType GetRecordKind()
    {
        int transaction = 0, operation = 0;
        char kind = ' ';
        ReadHeader(ref transaction, ref kind, ref operation);
        // Only 'R' counts as a response. Any other kind, including ' ' for a missing field, is
        // read as an operation.
        if (kind == 'R')
        {
            switch (operation)
            {
                case 51: return MessageType.SubmitResponse;
                case 60: return MessageType.LoginResponse;
                case 55: return MessageType.QueryResponse;
                case 56: return MessageType.CancelResponse;
                case 1:
                case 31: return MessageType.KeepAliveResponse;
                // A response with OT 52 or 53 acknowledges a delivery or notification.
                case 52:
                case 53: return MessageType.DeliverResponse;
            }
        }
        else
        {
            switch (operation)
            {
                case 52: return MessageType.Deliver;
                case 53: return MessageType.StatusReport;
                case 1:
                case 31: return MessageType.KeepAlive;
            }
        }
        // Operations not listed, such as 60 sent by the other side, come out as Unknown.
        return MessageType.Unknown;
    }

    protected internal static string FormatTime(DateTime time)
    {
        // Ten digits with no seconds. ParseTime also accepts the twelve-digit form with seconds.
        return time.ToString("ddMMyyHHmm");
    }

    protected internal static DateTime ParseTime(string text)
    {
        DateTime result;
        // Text of 12 or more chars is read with seconds and 10 or 11 chars without. Extra chars
        // are ignored, and shorter or invalid text gives MinValue.
        string format = text.Length >= 12 ? "ddMMyyHHmmss" : "ddMMyyHHmm";
        if (text.Length >= 10 && DateTime.TryParseExact(text.Substring(0, format.Length), format, null, System.Globalization.DateTimeStyles.None, out result))
            return result;
        return DateTime.MinValue;
    }

    protected internal void Write5x(int transaction, int operation, string[] fields)
    {
        // The trailing '/' closes the last field so the checksum follows a separator. With 33
        // fields the data holds 33 slashes.
        WriteFrame(transaction, 'O', operation, string.Join("/", fields) + "/");
    }

    /// <summary>Operation 51, submit short message.</summary>
    protected internal void WriteSubmit(int transaction, string destination, string originator, string text, DataCoding coding, string udh, int options, DateTime deliveryTime, DateTime validityPeriod)
    {
        string[] fields = new string[FieldCount];
        // Every field starts as "" so unused fields come out as empty slots between slashes.
        for (int i = 0; i < FieldCount; i++)
            fields[i] = "";
        fields[AdC] = destination;
        fields[OAdC] = originator;
        if (HasFlag(options, PacketFlags.StatusReportRequest))
        {
            fields[NRq] = "1";
            fields[NT] = "3";
        }
        // Either delivery flag turns DDT on. If both are set, the relative reading wins. MinValue
        // means no time.
        if (HasFlag(options, PacketFlags.DeliveryTimeAbsolute | PacketFlags.DeliveryTimeRelative) && deliveryTime != DateTime.MinValue)
        {
            fields[DD] = "1";
            fields[DDT] = FormatTime(Absolute(deliveryTime, HasFlag(options, PacketFlags.DeliveryTimeRelative)));
        }
        if (HasFlag(options, PacketFlags.ValidityAbsolute | PacketFlags.ValidityRelative) && validityPeriod != DateTime.MinValue)
            fields[VP] = FormatTime(Absolute(validityPeriod, HasFlag(options, PacketFlags.ValidityRelative)));
        // Later class flags overwrite earlier ones, so Class3 wins when several are set.
        if (HasFlag(options, PacketFlags.Class0))
            fields[MCLs] = "0";
        if (HasFlag(options, PacketFlags.Class1))
            fields[MCLs] = "1";
        if (HasFlag(options, PacketFlags.Class2))
            fields[MCLs] = "2";
        if (HasFlag(options, PacketFlags.Class3))
            fields[MCLs] = "3";
        // The UDH goes into XSer as type 01 with its length in octets. A 12-hex-char UDH is sent
        // as "0106" followed by the UDH.
        string extra = udh != "" ? "01" + ConversionHelpers.ToHexText(udh.Length / 2, 2) + udh : "";
        switch (coding)
        {
            case DataCoding.Binary:
            case DataCoding.BinaryClass1:
                fields[MT] = "4";
                // Binary content is sent as given, so it must already be hex text. NB counts it as
                // hex.
                fields[Msg] = text;
                // XSer type 02 with length 01 carries the DCS value.
                extra += "020104";
                break;
            case DataCoding.Unicode:
                fields[MT] = "4";
                fields[Msg] = BinaryTextConverter.Utf16ToHex(text);
                extra += "020108";
                break;
            default:
                fields[MT] = "3";
                fields[Msg] = BinaryTextConverter.CharsToHex(text);
                break;
        }
        if (fields[MT] == "4")
            fields[NB] = ConversionHelpers.ToText(fields[Msg].Length * 4);
        fields[XSer] = extra;
        Write5x(transaction, 51, fields);
    }

    // A relative time counts from 2000-01-01, as SmppPdu writes it.
    private static DateTime Absolute(DateTime time, bool relative)
    {
        // A value two hours past that base means now plus two hours. Non-relative values are sent
        // as given.
        return relative ? DateTime.Now + (time - new DateTime(2000, 1, 1)) : time;
    }

    /// <summary>Content, coding and UDH of a 5x message.</summary>
    protected internal void ReadContent(string[] fields, ref string text, ref DataCoding coding, ref string udh)
    {
        string extra = fields.Length > XSer ? fields[XSer] : "", msg = fields.Length > Msg ? fields[Msg] : "";
        int dcs = 0;
        udh = "";
        // XSer is a sequence of entries: 2 hex chars of type, 2 of length, then length×2 hex chars
        // of value. At least 4 chars must remain to start an entry.
        for (int at = 0; at + 4 <= extra.Length; )
        {
            int type = ConversionHelpers.ParseHexOrDefault(extra.Substring(at, 2), 0);
            int length = ConversionHelpers.ParseHexOrDefault(extra.Substring(at + 2, 2), 0);
            string value = ConversionHelpers.Substring(extra, at + 4, length * 2);
            if (type == 1)
                udh = value;
            else if (type == 2)
                dcs = ConversionHelpers.ParseHexOrDefault(value, 0);
            // An unparsable length counts as 0, so each pass still moves on by 4 and the loop
            // ends.
            at += 4 + length * 2;
        }
        if (fields.Length > MT && fields[MT] == "4")
        {
            // DCS bits 2–3 equal to binary 10 (0x08) mean UTF-16. Any other value leaves the
            // message as hex text.
            coding = (dcs & 0x0C) == 8 ? DataCoding.Unicode : DataCoding.Binary;
            text = coding == DataCoding.Unicode ? BinaryTextConverter.HexToUtf16Text(msg) : msg;
        }
        else
        {
            coding = DataCoding.Default;
            text = BinaryTextConverter.HexToChars(msg);
        }
    }

    /// <summary>Acknowledges the request it answers.</summary>
    protected internal override void Relay(PacketBase request)
    {
        int transaction = 0, operation = 0;
        char kind = ' ';
        string[] fields = ((UcpPacket)request).ReadHeader(ref transaction, ref kind, ref operation);
        // For 5x operations the acknowledgement's system message is "AdC:SCTS" taken from the
        // request. For other operations it is empty.
        string message = operation / 10 == 5 && fields.Length > SCTS ? fields[AdC] + ":" + fields[SCTS] : "";
        WriteFrame(transaction, 'R', operation, "A//" + message + "/");
    }

    // A response is "A/.../SM/" or "N/EC/SM/"; Status takes 0 or the error code, SystemMessage the system message.
    protected internal override void ReadResponse()
    {
        string[] fields = ReadFields();
        bool ack = fields.Length > 0 && fields[0] == "A";
        // Status is 0 only for 'A'. A missing or unparsable error code gives -1.
        Status = ack ? 0 : (fields.Length > 1 ? ConversionHelpers.ParseIntOrDefault(fields[1], -1) : -1);
        SystemMessage = fields.Length > 2 ? fields[2] : "";
        int colon = SystemMessage.IndexOf(':');
        // A timestamp is read only from an acknowledgement whose system message has a colon, as
        // Relay builds it. Otherwise it is MinValue.
        Timestamp = ack && colon >= 0 ? ParseTime(SystemMessage.Substring(colon + 1)) : DateTime.MinValue;
    }

    protected internal override void ReadSessionResponse()
    {
        // Session responses use the same A/N layout.
        ReadResponse();
    }
}
