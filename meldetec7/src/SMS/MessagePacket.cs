using System;

sealed class MessagePacket : PacketBase
{
    protected internal string Text;

    protected internal DateTime Timestamp;

    protected internal MessagePacket(ClientSocket socket) : base(socket)
    {
    }

    protected internal DateTime ParseDate(string s)
    {
        MessagePacket self = this;

        try
        {
            if (s != "")
                return new DateTime(2000 + self.ReadDatePart(1, s), self.ReadDatePart(3, s),
                            self.ReadDatePart(5, s), self.ReadDatePart(7, s), self.ReadDatePart(9, s),
                            self.ReadDatePart(11, s), 0);
            else
                return DateTime.MinValue;
        }
        catch
        {
            return DateTime.MinValue;
        }
    }

    protected internal void WriteHeader(int sequence, byte kind, byte command, ushort parameter)
    {
        MessagePacket self = this;

        self.WriteUInt32((uint)sequence);
        self.WriteSingleByte(kind);
        self.WriteSingleByte(command);
        self.WriteUInt16((ushort)0);
        self.WriteUInt16(parameter);
    }

    protected internal override int GetHeaderLength()
    {
        return 10;
    }

    protected internal override int GetTotalLength()
    {
        MessagePacket self = this;
        return GetHeaderLength() + self.ReadHeader().BodySize;
    }

    protected internal override MessageClass GetStatusCode()
    {
        MessagePacket self = this;

        if (self.ReadHeader().Kind == 1)
            return MessageClass.Response;
        else
            return MessageClass.Request;
    }

    protected internal override MessageType GetRecordKind()
    {
        MessagePacket self = this;

        if (GetStatusCode() == MessageClass.Response)
        {
            switch (self.ReadHeader().Flags)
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
            switch (self.ReadHeader().Flags)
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

    protected internal uint GetDeclaredLength()
    {
        MessagePacket self = this;
        return (uint)self.ReadHeader().Length;
    }

    protected internal override int GetPayloadLength()
    {
        MessagePacket self = this;
        return (int)self.GetDeclaredLength();
    }

    protected internal PacketHeader ReadHeader()
    {
        MessagePacket self = this;
        int offset = 0;

        PacketHeader header = default(PacketHeader);

        header.Length = (int)self.ReadUInt32(ref offset);
        header.Kind = self.ReadSingleByte(ref offset);
        header.Flags = self.ReadSingleByte(ref offset);
        self.ReadUInt16(ref offset);
        header.BodySize = self.ReadUInt16(ref offset);
        return header;
    }

    protected internal void WriteTextEntry(string name, string pwd)
    {
        MessagePacket self = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        self.WriteHeader(1, 0, 13, 0);
        self.WriteSingleByte((byte)(name == null ? 0 : name.Length));
        self.WriteAscii(name);
        self.WriteAscii(pwd);
        Buffer[8] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[0];
        Buffer[9] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[1];
    }

    protected internal void WriteExtendedMessage(uint sequence, string sender, string destination, int ton, int npi,
        string text, DataCoding coding, string udh, int options)
    {
        byte[] udhBytes, body = null;
        int septets = 0;
        int octets = 0;
        byte y = 0;
        MessagePacket self = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        self.WriteHeader((int)sequence, 0, 0, 0);
        self.WriteSingleByte((byte)(sender == null ? 0 : sender.Length));
        self.WriteAscii(sender);
        self.WriteSingleByte((byte)2);
        self.WriteUInt32((uint)0);
        self.WriteSingleByte((byte)1);
        self.WriteSingleByte((byte)((destination == null ? 0 : destination.Length) + 2));
        self.WriteAscii(ConversionHelpers.ToHexText(ton + 8, 1));
        self.WriteAscii(ConversionHelpers.ToHexText(npi, 1));
        self.WriteAscii(destination);
        self.WriteSingleByte(0);

        switch (coding)
        {
            case DataCoding.Default:
                y = ((byte)0);
                break;
            case DataCoding.Binary:
                y = ((byte)4);
                break;
            case DataCoding.Unicode:
                y = ((byte)8);
                break;
            case DataCoding.Latin1:
                y = ((byte)3);
                break;
            case DataCoding.Cyrillic:
                y = ((byte)6);
                break;
            case DataCoding.Hebrew:
                y = ((byte)7);
                break;
            case DataCoding.BinaryClass1:
                y = ((byte)245);
                break;
        }

        if (self.HasFlag(options, PacketFlags.ClassIndicator))
            y = (byte)(y | 16);

        if (self.HasFlag(options, PacketFlags.Class0))
            y = (byte)(y | 240);

        if (self.HasFlag(options, PacketFlags.Class1))
            y = (byte)(y | 241);

        if (self.HasFlag(options, PacketFlags.Class2))
            y = (byte)(y | 242);

        if (self.HasFlag(options, PacketFlags.Class3))
            y = (byte)(y | 243);

        self.WriteSingleByte(y);

        if (self.HasFlag(options, PacketFlags.ValidityPeriod))
        {
            self.WriteSingleByte((byte)(63));
        }
        else
        {
            self.WriteSingleByte((byte)(0));
        }

        self.WriteSingleByte((byte)(0));

        if (udh != "")
            self.WriteSingleByte((byte)(2));
        else
            self.WriteSingleByte((byte)(0));

        udhBytes = BinaryTextConverter.HexToBytes(udh);

        switch (coding)
        {
            case DataCoding.Default:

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

        self.WriteSingleByte((byte)(septets));
        self.WriteSingleByte((byte)(octets));
        self.WriteBytes(body);
        self.WriteUInt16((ushort)0);
        Buffer[8] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[0];
        Buffer[9] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[1];
    }

    protected internal void WriteNumericEntry(string destination, int ton, int npi)
    {
        MessagePacket self = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        self.WriteHeader(1, 0, 11, 0);
        self.WriteSingleByte((byte)((destination == null ? 0 : destination.Length) + 2));
        self.WriteAscii(ConversionHelpers.ToHexText(ton + 8, 1));
        self.WriteAscii(ConversionHelpers.ToHexText(npi, 1));
        self.WriteAscii(destination);
        self.WriteSingleByte(1);
        self.WriteSingleByte(0);
        Buffer[8] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[0];
        Buffer[9] = BitConverter.GetBytes((Buffer.GetUpperBound(0) + 1) - 10)[1];
    }

    protected internal override void Relay(PacketBase request)
    {
        MessagePacket self = this;
        int sequence = ((MessagePacket)request).ReadHeader().Length, command = ((MessagePacket)request).ReadHeader().Flags;

        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        self.WriteHeader(sequence, 0, (byte)command, 1);
        self.WriteSingleByte(0);
    }

    protected internal void ReadTextMessage(ref string source, ref int sourceTon, ref int sourceNpi,
        ref string destination, ref int destinationTon, ref int destinationNpi, ref string text,
        ref DataCoding coding, ref string udh, ref DateTime timestamp)
    {
        byte ak, ag;
        int m = 10;

        MessagePacket self = this;
        ak = self.ReadSingleByte(ref m);
        sourceTon = ConversionHelpers.ParseIntOrDefault(self.ReadString(ref m, 1), 0) - 8;
        sourceNpi = ConversionHelpers.ParseIntOrDefault(self.ReadString(ref m, 1), 0);
        source = self.ReadString(ref m, ak - 2);
        m = m + 4;
        ak = self.ReadSingleByte(ref m);
        destinationTon = ConversionHelpers.ParseIntOrDefault(self.ReadString(ref m, 1), 0) - 8;
        destinationNpi = ConversionHelpers.ParseIntOrDefault(self.ReadString(ref m, 1), 0);
        destination = self.ReadString(ref m, ak - 2);
        ak = self.ReadSingleByte(ref m);

        switch ((ak >> 2) & 3)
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

        m = m + 1;
        ak = self.ReadSingleByte(ref m);

        var hasUdh = ((ak & 2) > 0) == true;

        ak = self.ReadSingleByte(ref m);
        ag = self.ReadSingleByte(ref m);
        byte[] ag1 = self.ReadBytes(ref m, ag);
        byte[] ag2 = null;
        BinaryTextConverter.SplitSegment(ag1, (coding == DataCoding.Default), hasUdh, ak, ref ag2, ref ag1);
        udh = BinaryTextConverter.BytesToBinary(ag2);

        switch (coding)
        {
            case DataCoding.Default:
                text = Gsm7Encoding.DecodeGsmString(BinaryTextConverter.BytesToChars(ag1), 16, GsmOptions.Standard);
                break;
            case DataCoding.Binary:
                text = BinaryTextConverter.BytesToBinary(ag1);
                break;
            case DataCoding.Unicode:
                text = BinaryTextConverter.Utf16BytesToText(ag1);
                break;
        }
    }

    protected internal void ReadExtendedMessage(ref string messageId, ref DateTime submitTime, ref string address,
        ref int ton, ref int npi, ref string source, ref int sourceTon, ref int sourceNpi,
        ref int status, ref int reason, ref DateTime doneTime)
    {
        byte ak;
        int m = 10;

        MessagePacket self = this;
        ak = self.ReadSingleByte(ref m);
        ton = ConversionHelpers.ParseIntOrDefault(self.ReadString(ref m, 1), 0) - 8;
        npi = ConversionHelpers.ParseIntOrDefault(self.ReadString(ref m, 1), 0);
        address = self.ReadString(ref m, ak - 2);
        m = m + 1;
        m = m + 4;
        messageId = ConversionHelpers.ToText((int)self.ReadUInt32(ref m));
        submitTime = self.ParseDate(self.ReadString(ref m, 14));
        status = self.ReadSingleByte(ref m);
        doneTime = self.ParseDate(self.ReadString(ref m, 14));

        if ((status == 1) | (status == 6))
            reason = self.ReadSingleByte(ref m);
        else
            reason = -1;

        ak = self.ReadSingleByte(ref m);
        sourceTon = ConversionHelpers.ParseIntOrDefault(self.ReadString(ref m, 1), 0) - 8;
        sourceNpi = ConversionHelpers.ParseIntOrDefault(self.ReadString(ref m, 1), 0);
        source = self.ReadString(ref m, ak - 2);
    }

    protected internal override void ResetLength()
    {
        MessagePacket self = this;
        int m = 10;
        Offset = self.ReadSingleByte(ref m);
    }

    protected internal override void ResetIndex()
    {
        MessagePacket self = this;
        int m = 10;
        Offset = self.ReadSingleByte(ref m);

        if (Offset == 0)
        {
            Text = ConversionHelpers.ToText((int)self.ReadUInt32(ref m));
            Timestamp = self.ParseDate(self.ReadString(ref m, 14));
        }
        else
        {
            Text = "";
            Timestamp = DateTime.MinValue;
        }
    }

    private ushort ReadDatePart(int position, string s)
    {
        return (ushort)ConversionHelpers.ParseIntOrDefault(ConversionHelpers.Substring(s, position - 1, 2), 0);
    }
}
