using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;



[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
internal sealed class CimdPacket : PacketBase
{
    protected internal System.DateTime Timestamp;
    protected internal CimdPacket(ClientSocket e) : base(e)
    {
    }
    internal static readonly char[] GsmCharset = new char[] {'|', '^', '€', '{', '}', '[', ']', '~', '\\', '_', '£', '@', 'Ä', 'Ö', 'Ñ', 'Ü', '§', 'ä', 'ö', 'ñ', 'ü', 'ß', 'Δ', 'Φ', 'Γ', 'Λ', 'Ω', 'Π', 'Ψ', 'Σ', 'Θ', 'Ξ', '"', '¥', 'è', 'é', 'ù', 'ì', 'ò', 'Ç', 'Ø', 'ø', 'Å', 'å', (char)(27), 'Æ', 'æ', 'É', '¤', '¡', '¿', 'à', 'ä', 'ö', 'å', 'ü', 'Ä', 'Ö', 'Å', 'Ü'};
    internal static readonly string[] GsmEscapes = new string[]{"_XX_!!", "_XX_gl", "_XXe", "_XX(", "_XX)", "_XX<", "_XX>", "_XX=", "_XX/", "_--", "_L-", "_Oa", "_A\"", "_O\"", "_N~", "_U\"", "_so", "_a\"", "_o\"", "_n~", "_u\"", "_ss", "_gd", "_gf", "_gg", "_gl", "_go", "_gp", "_gi", "_gs", "_gt", "_gx", "_qq", "_Y-", "_e`", "_e'", "_u`", "_i`", "_o`", "_C,", "_O/", "_o/", "_A*", "_a*", "_XX", "_AE", "_ae", "_E'", "_ox", "_!!", "_??", "_a`", "{", "|", "}", "~", "[", "\\", "]", "^"};
    protected internal int ComputeChecksum()
    {
        int e;
        int result = 0;
        int @do = (Buffer != null ? Buffer.Length : 0) - 1;
        for (e = 0; e <= @do; e++)
        {
            @do++;
            try
            {
                result += Buffer[e];
            }
            finally
            {
                @do--;
            }
        }
        return result & 0xff;
    }
    protected internal System.DateTime ParseTimestamp(string e)
    {
        CimdPacket @as = this;
        return(e == "" ? System.DateTime.MinValue : new System.DateTime(2000 + @as.ReadTwoDigits(1, e), @as.ReadTwoDigits(3, e), @as.ReadTwoDigits(5, e), @as.ReadTwoDigits(7, e), @as.ReadTwoDigits(9, e), @as.ReadTwoDigits(11, e), ((int)0)));
    }
    protected internal System.DateTime ParseRelativePeriod(string e)
    {
        int l = ConversionHelpers.ParseIntOrDefault(e, 0);
        System.DateTime @as = new System.DateTime(2000, 1, 1);
        return l <= 143 ? @as.AddMinutes((l + 1) * 5) : l <= 167 ? @as.AddMinutes(720 + (l - 143) * 30) : l <= 196 ? @as.AddDays(l - 166) : @as.AddDays((l - 192) * 7);
    }
    protected internal string FormatTimestamp(System.DateTime e)
    {
        string l = "";
        string @do = l;
        int @as;
        System.DateTime by = e;
        @as = (by.Year % 100);
        l = @do + @as.ToString("00");
        string @if = l;
        by = e;
        @as = by.Month;
        l = @if + @as.ToString("00");
        string @in = l;
        by = e;
        @as = by.Day;
        l = @in + @as.ToString("00");
        string @is = l;
        by = e;
        @as = by.Hour;
        l = @is + @as.ToString("00");
        string on = l;
        by = e;
        @as = by.Minute;
        l = on + @as.ToString("00");
        string @or = l;
        by = e;
        @as = by.Second;
        return (@or + @as.ToString("00"));
    }
    protected internal void WriteNumberPair(int e, int l)
    {
        CimdPacket @as = this;
        @as.WriteAscii(e.ToString("D2"));
        @as.WriteAscii(":");
        @as.WriteAscii(l.ToString("D3"));
        @as.WriteSingleByte((byte)9);
    }
    protected internal void WriteTaggedString(int e, string l)
    {
        CimdPacket @do = this;
        @do.WriteAscii(e.ToString("D3"));
        @do.WriteAscii(":");
        @do.WriteAscii(l);
        @do.WriteSingleByte((byte)9);
    }
    protected internal void WriteTextField(int e, string l)
    {
        CimdPacket @as = this;
        @as.WriteTaggedString(e, l);
    }
    protected internal void WriteIntField(int e, int l)
    {
        CimdPacket @as = this;
        @as.WriteTaggedString(e, ConversionHelpers.ToText(l));
    }
    protected internal void ReadHeader(ref int e, ref int l, ref int @as)
    {
        CimdPacket @do = this;
        e = 0;
        @do.ReadSingleByte(ref e);
        string by = @do.ReadString(ref e, 2);
        l = ConversionHelpers.ParseIntOrDefault(by, -1);
        @do.ReadSingleByte(ref e);
        by = @do.ReadStringUntil(ref e, '\t');
        @as = ConversionHelpers.ParseIntOrDefault(by, -1);
    }
    protected internal bool ReadField(ref int e, ref int l, ref string @as)
    {
        CimdPacket @or = this;
        string by = @or.ReadStringUntil(ref e, ':');
        l = ConversionHelpers.ParseIntOrDefault(by, -1);
        bool @if = !(l == -1);
        if (@if)
        {
            int @do;
            for (@do = e; @do < (Buffer != null ? Buffer.Length : 0); @do++)
            {
                if (Buffer[@do] == 9)
                {
                    break;
                }
            }
            @as = @or.ReadString(ref e, @do - e);
            e++;
        }
        return @if;
    }
    protected internal string EscapeGsm(string e)
    {
        int l, @as;
        bool by;
        string @do = "";
        int @if = (e != null) ? e.Length : 0;
        for (l = 1; l <= @if; l++)
        {
            @if++;
            try
            {
                by = false;
                int @in = (GsmCharset != null ? GsmCharset.Length : 0) - 1;
                for (@as = 0; @as <= @in; @as++)
                {
                    @in++;
                    try
                    {
                        if (e[l - 1] == GsmCharset[@as])
                        {
                            @do += GsmEscapes[@as];
                            by = true;
                            break;
                        }
                    }
                    finally
                    {
                        @in--;
                    }
                }
                if (!by)
                {
                    @do += new string(e[l - 1], 1);
                }
            }
            finally
            {
                @if--;
            }
        }
        return @do;
    }
    protected internal string UnescapeGsm(string e)
    {
        int l, @as;
        string by = "";
        int @do = (GsmEscapes != null ? GsmEscapes.Length : 0) - 1;
        for (l = 0; l < e.Length; l++)
        {
            for (@as = 0; @as <= @do; @as++)
            {
                if (string.CompareOrdinal(e, l, GsmEscapes[@as], 0, GsmEscapes[@as].Length) == 0)
                {
                    break;
                }
            }
            if (@as <= @do)
            {
                by += new string(GsmCharset[@as], 1);
                l += GsmEscapes[@as].Length - 1;
            }
            else
            {
                by += new string(e[l], 1);
            }
        }
        return by;
    }
    protected internal override bool Receive(ClientSocket e)
    {
        byte[] l = default(byte[]);
        int @as, by;
        bool result = false;
        Link = e;
        ConversionHelpers.ResizeBuffer(ref Buffer, 1024);
        ConversionHelpers.ResizeBuffer(ref l, 1);
        @as = 0;
        do
        {
            by = e.ReceiveBytes(ref l, 1, System.Net.Sockets.SocketFlags.None);
            Buffer[0] = l[0];
            if (Link.GetLastError() != 0)
            {
                return result;
            }
            if (by <= 0)
            {
                return result;
            }
        }
        while (Buffer[0] != 2);
        @as++;
        do
        {
            if (@as >= Buffer.Length)
            {
                return result;
            }
            by = e.ReceiveBytes(ref l, 1, System.Net.Sockets.SocketFlags.None);
            Buffer[@as] = l[0];
            if (Link.GetLastError() != 0)
                break;
            if (by <= 0)
                break;
            @as++;
        }
        while (Buffer[@as - 1] != 3);
        ConversionHelpers.ResizeBuffer(ref Buffer, @as);
        return true;
    }
    protected internal override MessageType GetRecordKind()
    {
        CimdPacket @do = this;
        int e = default(int), l = default(int), @as = default(int);
        @do.ReadHeader(ref e, ref l, ref @as);
        MessageType result = l == 1 ? MessageType.Login : l == 2 ? MessageType.Logout : l == 3 ? MessageType.Submit : l == 51 ? MessageType.LoginResponse : l == 52 ? MessageType.LogoutResponse : l == 53 ? MessageType.SubmitResponse : l == 55 ? MessageType.DeliveryRequestResponse : l == 20 ? MessageType.Deliver : l == 23 ? MessageType.StatusReport : l == 40 ? MessageType.KeepAlive : l == 70 ? MessageType.DeliverResponse : l == 73 ? MessageType.DeliverResponse : l == 90 ? MessageType.KeepAliveResponse : l == 98 ? MessageType.GenericError : l == 99 ? MessageType.Nack : MessageType.Unknown;
        return result;
    }
    protected internal uint ReadSequenceNumber()
    {
        CimdPacket by = this;
        int e = default(int), l = default(int), @as = default(int);
        by.ReadHeader(ref e, ref l, ref @as);
        return (uint)@as;
    }
    protected internal uint GetSequenceNumber()
    {
        CimdPacket e = this;
        return e.ReadSequenceNumber();
    }
    protected internal override void OnPrepare()
    {
    }
    protected internal void WriteRequest(int e, int l, string @as)
    {
        CimdPacket by = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        by.WriteSingleByte((byte)2);
        by.WriteNumberPair(l, e);
        by.WriteBytes(BinaryTextConverter.HexToBytes(@as));
        by.WriteSingleByte((byte)3);
    }
    protected internal void ParseHeader(ref int e, ref int l, ref string @as)
    {
        CimdPacket @do = this;
        int by = default(int);
        @do.ReadHeader(ref by, ref l, ref e);
    }
    protected internal void WriteCredentials(uint e, string l, string @as)
    {
        CimdPacket by = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        by.WriteSingleByte((byte)2);
        by.WriteNumberPair(1, (int)e);
        by.WriteTextField(10, l);
        by.WriteTextField(11, @as);
        by.WriteAscii(ConversionHelpers.ToHexText(by.ComputeChecksum(), 2));
        by.WriteSingleByte((byte)3);
    }
    protected internal void ReadCredentials(ref string e, ref string l)
    {
        CimdPacket @in = this;
        int @as = default(int), by = default(int), @do = default(int);
        @in.ReadHeader(ref @as, ref by, ref @do);
        string @if = default(string);
        for (; @in.ReadField(ref @as, ref by, ref @if); )
        {
            switch (by)
            {
                case 10:
                    {
                        e = @if;
                        break;
                    }
                case 11:
                    {
                        l = @if;
                        break;
                    }
            }
        }
    }
    protected internal void WriteQuery(uint e, uint l, string @as)
    {
        CimdPacket by = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        by.WriteSingleByte((byte)2);
        by.WriteNumberPair(51, (int)e);
        if (l != 0)
        {
            by.WriteIntField(900, (int)l);
            by.WriteTextField(901, @as);
        }
        by.WriteAscii(ConversionHelpers.ToHexText(by.ComputeChecksum(), 2));
        by.WriteSingleByte((byte)3);
    }
    protected internal void WriteSmsMessage(uint e, string l, string @as, string by, DataCoding @do, string @if, int @in, string @is, string on, string @or)
    {
        CimdPacket vv = this;
        byte vt;
        MessageBuilder vu = new MessageBuilder(@or);
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        vv.WriteSingleByte((byte)2);
        vv.WriteNumberPair(3, (int)e);
        vv.WriteTextField(21, l);
        if (vv.HasNonNumericChars(@as))
        {
            if (@as != "")
            {
                vv.WriteTextField(27, @as);
            }
        }
        else
        {
            if (@as != "")
            {
                vv.WriteTextField(23, @as);
            }
        }
        vt = 0;
        switch (@do)
        {
            case DataCoding.Default:
                {
                    vt = 0;
                    break;
                }
            case DataCoding.Binary:
                {
                    vt = 4;
                    break;
                }
            case DataCoding.Unicode:
                {
                    vt = 8;
                    break;
                }
            case DataCoding.Latin1:
                {
                    vt = 3;
                    break;
                }
            case DataCoding.Cyrillic:
                {
                    vt = (byte)6;
                    break;
                }
            case DataCoding.Hebrew:
                {
                    vt = (byte)7;
                    break;
                }
            case DataCoding.BinaryClass1:
                {
                    vt = 245;
                    break;
                }
        }
        if (vv.HasFlag(@in, PacketFlags.ClassPresent))
        {
            vt |= 16;
        }
        if (vv.HasFlag(@in, PacketFlags.Class0))
        {
            vt |= (byte)240;
        }
        if (vv.HasFlag(@in, PacketFlags.Class1))
        {
            vt |= (byte)241;
        }
        if (vv.HasFlag(@in, PacketFlags.Class2))
        {
            vt |= (byte)242;
        }
        if (vv.HasFlag(@in, PacketFlags.Class3))
        {
            vt |= (byte)243;
        }
        if (vt != 0)
        {
            vv.WriteIntField(30, vt);
        }
        if (@if != "")
        {
            vv.WriteTextField(32, @if);
        }
        if (@do == DataCoding.Default)
        {
            vv.WriteTextField(33, vv.EscapeGsm(by));
        }
        else
        {
            if (@do == DataCoding.Binary)
            {
                vv.WriteTextField(34, by);
            }
            else
            {
                if (@do == DataCoding.Unicode)
                {
                    vv.WriteTextField(34, BinaryTextConverter.Utf16ToBinaryString(by));
                }
                else
                {
                    if (@do == DataCoding.BinaryClass1)
                    {
                        vv.WriteTextField(34, by);
                    }
                    else
                    {
                        vv.WriteTextField(34, BinaryTextConverter.BytesToBinary(BinaryTextConverter.GetCp1252Bytes(by)));
                    }
                }
            }
        }
        if (vv.HasFlag(@in, PacketFlags.StatusReportRequest))
        {
            vv.WriteIntField(56, 63);
        }
        if (@is != "")
        {
            vv.WriteTextField(64, @is);
        }
        if (on != "")
        {
            vv.WriteTextField(65, on);
        }
        vv.WriteAscii(ConversionHelpers.ToHexText(vv.ComputeChecksum(), 2));
        vv.WriteSingleByte((byte)3);
        vu = null;
    }
    protected internal void ReadSmsMessage(ref string e, ref string l, ref string @as, ref DataCoding by, ref string @do, ref int @if, ref System.DateTime @in, ref System.DateTime @is, ref string on)
    {
        int @or = default(int), vt = default(int), vu = default(int);
        string vv = default(string), vw = default(string);
        CimdPacket vz = this;
        int vx = 0;
        @if = 0;
        @do = "";
        @is = System.DateTime.Now;
        @in = System.DateTime.Now;
        vz.ReadHeader(ref @or, ref vt, ref vu);
        for (; vz.ReadField(ref @or, ref vt, ref vv); )
        {
            switch (vt)
            {
                case 32:
                    {
                        @do = vv;
                        break;
                    }
                case 33:
                    {
                        by = DataCoding.Default;
                        vw = vz.UnescapeGsm(vv);
                        break;
                    }
                case 34:
                    {
                        by = DataCoding.Binary;
                        vw = vv;
                        break;
                    }
                case 50:
                    {
                        @is = vz.ParseRelativePeriod(vv);
                        vz.AddFlag(ref @if, PacketFlags.ValidityRelative);
                        break;
                    }
                case 51:
                    {
                        @is = vz.ParseTimestamp(vv);
                        vz.AddFlag(ref @if, PacketFlags.ValidityAbsolute);
                        break;
                    }
                case 53:
                    {
                        @in = vz.ParseRelativePeriod(vv);
                        vz.AddFlag(ref @if, PacketFlags.DeliveryTimeRelative);
                        break;
                    }
                case 54:
                    {
                        @in = vz.ParseTimestamp(vv);
                        vz.AddFlag(ref @if, PacketFlags.DeliveryTimeAbsolute);
                        break;
                    }
                case 56:
                    {
                        vz.AddFlag(ref @if, PacketFlags.StatusReportRequest);
                        break;
                    }
                default:
                    {
                        switch (vt)
                        {
                            case 21:
                                {
                                    e = vv;
                                    break;
                                }
                            case 23:
                                {
                                    l = vv;
                                    break;
                                }
                            case 27:
                                {
                                    l = vv;
                                    break;
                                }
                            case 30:
                                {
                                    vx = ConversionHelpers.ParseIntOrDefault(vv, -1);
                                    break;
                                }
                        }
                        break;
                    }
            }
        }
        if (vx != 0)
        {
            switch (vx >> 2 & 3)
            {
                case 0:
                    {
                        by = DataCoding.Default;
                        break;
                    }
                case 1:
                    {
                        by = DataCoding.Binary;
                        break;
                    }
                case 2:
                    {
                        by = DataCoding.Unicode;
                        break;
                    }
            }
            if (by == DataCoding.Unicode)
            {
                @as = BinaryTextConverter.HexToUtf16Text(vw);
            }
            else
            {
                @as = vw;
            }
        }
        else
        {
            by = DataCoding.Default;
            @as = vw;
        }
        if ((vx & 16) == 16)
        {
            vz.AddFlag(ref @if, PacketFlags.ClassPresent);
        }
        if ((vx & 243) == 240)
        {
            vz.AddFlag(ref @if, PacketFlags.Class0);
        }
        if ((vx & 243) == 241)
        {
            vz.AddFlag(ref @if, PacketFlags.Class1);
        }
        if ((vx & 243) == 242)
        {
            vz.AddFlag(ref @if, PacketFlags.Class2);
        }
        if ((vx & 243) == 243)
        {
            vz.AddFlag(ref @if, PacketFlags.Class3);
        }
    }
    protected internal void WriteScheduledMessage(uint e, string l, System.DateTime @as, uint by, string @do)
    {
        CimdPacket @if = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        @if.WriteSingleByte((byte)2);
        @if.WriteNumberPair(53, (int)e);
        @if.WriteTextField(21, l);
        @if.WriteTextField(60, @if.FormatTimestamp(@as));
        if (by != 0)
        {
            @if.WriteIntField(900, (int)by);
            @if.WriteTextField(901, @do);
        }
        @if.WriteAscii(ConversionHelpers.ToHexText(@if.ComputeChecksum(), 2));
        @if.WriteSingleByte((byte)3);
    }
    protected internal void ReadScheduledMessage(ref string e, ref System.DateTime l, ref uint @as, ref string by)
    {
        CimdPacket on = this;
        @as = 0;
        int @do = default(int), @if = default(int), @in = default(int);
        on.ReadHeader(ref @do, ref @if, ref @in);
        string @is = default(string);
        for (; on.ReadField(ref @do, ref @if, ref @is); )
        {
            switch (@if)
            {
                case 21:
                    {
                        e = @is;
                        break;
                    }
                case 60:
                    {
                        l = on.ParseTimestamp(@is);
                        break;
                    }
                case 900:
                    {
                        @as = (uint)ConversionHelpers.ParseIntOrDefault(@is, 0);
                        break;
                    }
                case 901:
                    {
                        by = @is;
                        break;
                    }
            }
        }
    }
    protected internal void WriteOutboundMessage(uint e, string l, string @as, string by, DataCoding @do, string @if, int @in, System.DateTime @is, string on)
    {
        CimdPacket vt = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        vt.WriteSingleByte((byte)2);
        vt.WriteNumberPair(20, (int)e);
        vt.WriteTextField(21, l);
        if (vt.HasNonNumericChars(@as))
        {
            if (@as != "")
            {
                vt.WriteTextField(27, @as);
            }
        }
        else
        {
            if (@as != "")
            {
                vt.WriteTextField(23, @as);
            }
        }
        byte @or;
        @or = 0;
        switch (@do)
        {
            case DataCoding.Default:
                {
                    @or = 0;
                    break;
                }
            case DataCoding.Binary:
                {
                    @or = 4;
                    break;
                }
            case DataCoding.Unicode:
                {
                    @or = 8;
                    break;
                }
            case DataCoding.Latin1:
                {
                    @or = 3;
                    break;
                }
            case DataCoding.Cyrillic:
                {
                    @or = (byte)6;
                    break;
                }
            case DataCoding.Hebrew:
                {
                    @or = (byte)7;
                    break;
                }
            case DataCoding.BinaryClass1:
                {
                    @or = 245;
                    break;
                }
        }
        if (vt.HasFlag(@in, PacketFlags.ClassPresent))
        {
            @or |= 16;
        }
        if (vt.HasFlag(@in, PacketFlags.Class0))
        {
            @or |= (byte)240;
        }
        if (vt.HasFlag(@in, PacketFlags.Class1))
        {
            @or |= (byte)241;
        }
        if (vt.HasFlag(@in, PacketFlags.Class2))
        {
            @or |= (byte)242;
        }
        if (vt.HasFlag(@in, PacketFlags.Class3))
        {
            @or |= (byte)243;
        }
        if (@or != 0)
        {
            vt.WriteIntField(30, @or);
        }
        if (@if != "")
        {
            vt.WriteTextField(32, @if);
        }
        if (@do == DataCoding.Default)
        {
            vt.WriteTextField(33, vt.EscapeGsm(by));
        }
        else
        {
            if (@do == DataCoding.Binary)
            {
                vt.WriteTextField(34, by);
            }
            else
            {
                if (@do == DataCoding.Unicode)
                {
                    vt.WriteTextField(34, BinaryTextConverter.Utf16ToBinaryString(by));
                }
                else
                {
                    if (@do == DataCoding.BinaryClass1)
                    {
                        vt.WriteTextField(34, by);
                    }
                    else
                    {
                        vt.WriteTextField(34, BinaryTextConverter.BytesToBinary(BinaryTextConverter.GetCp1252Bytes(by)));
                    }
                }
            }
        }
        vt.WriteTextField(60, vt.FormatTimestamp(@is));
        vt.WriteAscii(ConversionHelpers.ToHexText(vt.ComputeChecksum(), 2));
        vt.WriteSingleByte((byte)3);
    }
    protected internal void WriteStatusReport(uint e, System.DateTime l, string @as, int by, int @do, System.DateTime @if, string @in)
    {
        CimdPacket @is = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        @is.WriteSingleByte((byte)2);
        @is.WriteNumberPair(23, (int)e);
        @is.WriteTextField(21, @as);
        @is.WriteTextField(60, @is.FormatTimestamp(l));
        @is.WriteTextField(61, ConversionHelpers.ToText(by));
        @is.WriteTextField(62, ConversionHelpers.ToText(@do));
        @is.WriteTextField(63, @is.FormatTimestamp(@if));
        @is.WriteAscii(ConversionHelpers.ToHexText(@is.ComputeChecksum(), 2));
        @is.WriteSingleByte((byte)3);
    }
    protected internal void WriteCommand(uint e)
    {
        CimdPacket l = this;
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        l.WriteSingleByte((byte)2);
        l.WriteNumberPair(40, (int)e);
        l.WriteAscii(ConversionHelpers.ToHexText(l.ComputeChecksum(), 2));
        l.WriteSingleByte((byte)3);
    }
    protected internal override void Relay(PacketBase e)
    {
        CimdPacket @do = this;
        int l = default(int), @as = default(int), by = default(int);
        ((CimdPacket)e).ReadHeader(ref l, ref @as, ref by);
        ConversionHelpers.ResizeBuffer(ref Buffer, 0);
        @do.WriteSingleByte((byte)2);
        if (@as < 50)
        {
            @do.WriteNumberPair(@as + 50, by);
        }
        else
        {
            @do.WriteNumberPair(@as, by);
        }
        @do.WriteAscii(ConversionHelpers.ToHexText(@do.ComputeChecksum(), 2));
        @do.WriteSingleByte((byte)3);
    }
    protected internal void ReadOutboundMessage(ref string e, ref string l, ref string @as, ref DataCoding by, ref string @do, ref System.DateTime @if, ref string @in)
    {
        int @is = default(int), on = default(int), @or = default(int);
        string vt = default(string), vu = default(string);
        CimdPacket vx = this;
        vx.ReadHeader(ref @is, ref on, ref @or);
        int vv = -1;
        @do = "";
        @in = "";
        for (; vx.ReadField(ref @is, ref on, ref vt); )
        {
            switch (on)
            {
                case 32:
                    {
                        @do = vt;
                        break;
                    }
                case 33:
                    {
                        by = DataCoding.Default;
                        vu = vx.UnescapeGsm(vt);
                        break;
                    }
                case 34:
                    {
                        by = DataCoding.Binary;
                        vu = vt;
                        break;
                    }
                case 60:
                    {
                        @if = vx.ParseTimestamp(vt);
                        break;
                    }
                default:
                    {
                        switch (on)
                        {
                            case 21:
                                {
                                    e = vt;
                                    break;
                                }
                            case 23:
                                {
                                    l = vt;
                                    break;
                                }
                            case 26:
                                {
                                    @in = "cimd2.imsi=" + vt;
                                    break;
                                }
                            case 30:
                                {
                                    vv = ConversionHelpers.ParseIntOrDefault(vt, -1);
                                    break;
                                }
                        }
                        break;
                    }
            }
        }
        if (vv != -1)
        {
            switch (vv >> 2 & 3)
            {
                case 0:
                    {
                        by = DataCoding.Default;
                        break;
                    }
                case 1:
                    {
                        by = DataCoding.Binary;
                        break;
                    }
                case 2:
                    {
                        by = DataCoding.Unicode;
                        break;
                    }
            }
        }
        if (by == DataCoding.Unicode)
        {
            @as = BinaryTextConverter.HexToUtf16Text(vu);
        }
        else
        {
            @as = vu;
        }
    }
    protected internal void ReadStatusReport(ref System.DateTime e, ref string l, ref int @as, ref int by, ref System.DateTime @do)
    {
        CimdPacket @or = this;
        by = -1;
        int @if = default(int), @in = default(int), @is = default(int);
        @or.ReadHeader(ref @if, ref @in, ref @is);
        string on = default(string);
        for (; @or.ReadField(ref @if, ref @in, ref on); )
        {
            switch (@in)
            {
                case 21:
                    {
                        l = on;
                        break;
                    }
                case 60:
                    {
                        e = @or.ParseTimestamp(on);
                        break;
                    }
                case 61:
                    {
                        @as = ConversionHelpers.ParseIntOrDefault(on, -1);
                        break;
                    }
                case 62:
                    {
                        by = ConversionHelpers.ParseIntOrDefault(on, -1);
                        break;
                    }
                case 63:
                    {
                        @do = @or.ParseTimestamp(on);
                        break;
                    }
            }
        }
    }
    protected internal override void ReadSessionResponse()
    {
        CimdPacket @do = this;
        Status = 0;
        int e = default(int), l = default(int), @as = default(int);
        @do.ReadHeader(ref e, ref l, ref @as);
        string by = default(string);
        for (; @do.ReadField(ref e, ref l, ref by); )
        {
            if (l != 900)
                continue;
            Status = ConversionHelpers.ParseIntOrDefault(by, 0);
        }
    }
    protected internal override void ReadResponse()
    {
        CimdPacket @do = this;
        Status = 0;
        int e = default(int), l = default(int), @as = default(int);
        @do.ReadHeader(ref e, ref l, ref @as);
        string by = default(string);
        for (; @do.ReadField(ref e, ref l, ref by); )
        {
            switch (l)
            {
                case 60:
                    {
                        Timestamp = @do.ParseTimestamp(by);
                        break;
                    }
                case 900:
                    {
                        Status = ConversionHelpers.ParseIntOrDefault(by, 0);
                        break;
                    }
            }
        }
    }
    protected internal override void ResetState()
    {
        Status = 0;
    }
    private ushort ReadTwoDigits(int e, string l)
    {
        return (ushort)ConversionHelpers.ParseIntOrDefault(ConversionHelpers.Substring(l, e - 1, 2), 0);
    }
}
