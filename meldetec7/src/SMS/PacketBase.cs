using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Text;



[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
internal class PacketBase
{
    protected internal ClientSocket Link;
    protected internal byte[] Buffer;
    protected internal int Status;
    protected internal PacketBase(ClientSocket e)
    {
        Link = e;
    }
    protected internal bool HasNonNumericChars(string e)
    {
        int l;
        bool @as = false;
        string @if = e;
        int @in = (e != null) ? @if.Length : 0;
        int by = @in;
        for (l = 1; l <= by; l++)
        {
            by++;
            try
            {
                char @do = e[l - 1];
                if ((@do != '+' & (@do < '0' | @do > '9')))
                {
                    @as = true;
                    break;
                }
            }
            finally
            {
                by--;
            }
        }
        return @as;
    }
    protected internal bool HasFlag(int e, PacketFlags l)
    {
        return ((e & (int)l) != 0);
    }
    protected internal bool AddFlag(ref int e, PacketFlags l)
    {
        e = e | (int)l;
        return false;
    }
    protected internal void AppendBytes(byte[] e, int l)
    {
        if (e == null)
        {
            return;
        }
        byte[] by = Buffer;
        int @do = (by != null) ? by.Length : 0;
        int @as = @do;
        ConversionHelpers.ResizeBuffer(ref Buffer, @as + l);
        System.Buffer.BlockCopy(e, 0, Buffer, @as, l);
    }
    protected internal void WriteBytesAt(byte[] e, int l, int @as)
    {
        int by = @as + l;
        byte[] @do = Buffer;
        int @if = (@do != null) ? @do.Length : 0;
        if (by > @if)
        {
            ConversionHelpers.ResizeBuffer(ref Buffer, by);
        }
        System.Buffer.BlockCopy(e, 0, Buffer, @as, l);
    }
    protected internal void WriteByte(byte e)
    {
        AppendBytes(System.BitConverter.GetBytes((ushort)e), 1);
    }
    protected internal void WriteSingleByte(byte e)
    {
        AppendBytes(System.BitConverter.GetBytes((ushort)e), 1);
    }
    protected internal virtual void WriteUInt16(ushort e)
    {
        AppendBytes(System.BitConverter.GetBytes(e), 2);
    }
    protected internal virtual void WriteUInt32(uint e)
    {
        AppendBytes(System.BitConverter.GetBytes(e), 4);
    }
    protected internal void WriteAscii(string e)
    {
        if (e == null)
        {
            return;
        }
        AppendBytes(System.Text.Encoding.ASCII.GetBytes(e), (e != null) ? e.Length : 0);
    }
    protected internal void WriteBytes(byte[] e)
    {
        AppendBytes(e, (e != null) ? e.Length : 0);
    }
    protected internal void ReadBytesInto(ref int e, ref byte[] l, int @as)
    {
        if (l == null)
        {
            return;
        }
        ConversionHelpers.ResizeBuffer(ref l, @as);
        System.Buffer.BlockCopy(Buffer, e, l, 0, @as);
        e += @as;
    }
    protected internal byte ReadByte(ref int e)
    {
        byte l = Buffer[e];
        e++;
        return l;
    }
    protected internal byte ReadSingleByte(ref int e)
    {
        byte l = Buffer[e];
        e++;
        return l;
    }
    protected internal virtual ushort ReadUInt16(ref int e)
    {
        ushort l = (ushort)System.BitConverter.ToInt16(Buffer, e);
        e += 2;
        return l;
    }
    protected internal virtual uint ReadUInt32(ref int e)
    {
        uint l = (uint)System.BitConverter.ToInt32(Buffer, e);
        e += 4;
        return l;
    }
    protected internal string ReadString(ref int e, int l)
    {
        string result = "";
        int @as;
        int by = e;
        @as = e + l;
        while (by < System.Math.Min(@as, (Buffer != null ? Buffer.Length : 0)))
        {
            result += new string((char)Buffer[by], 1);
            e++;
            by++;
        }
        return result;
    }
    protected internal string ReadStringUntil(ref int e, char l)
    {
        int @as = e;
        string result = "";
        while (@as < (Buffer != null ? Buffer.Length : 0))
        {
            e++;
            if (Buffer[@as] == l)
            {
                break;
            }
            result += new string((char)Buffer[@as], 1);
            @as++;
        }
        return result;
    }
    protected internal byte[] ReadBytes(ref int e, int l)
    {
        PacketBase by = this;
        byte[] result = default(byte[]);
        ConversionHelpers.ResizeBuffer(ref result, l);
        by.ReadBytesInto(ref e, ref result, l);
        return result;
    }
    protected internal virtual int GetHeaderLength()
    {
        return 0;
    }
    protected internal virtual int GetTotalLength()
    {
        return 0;
    }
    protected internal virtual MessageClass GetMessageClass()
    {
        return default(MessageClass);
    }
    protected internal virtual MessageType GetRecordKind()
    {
        return default(MessageType);
    }
    protected internal virtual int GetSequence()
    {
        return -1;
    }
    protected internal virtual bool Receive(ClientSocket e)
    {
        PacketBase l = this;
        int by;
        byte[] @as = default(byte[]), @do = default(byte[]);
        bool result = false;
        Link = e;
        ConversionHelpers.ResizeBuffer(ref @as, GetHeaderLength());
        if (l.ReceiveExact(ref @as, GetHeaderLength(), e))
        {
            ConversionHelpers.ResizeBuffer(ref Buffer, GetHeaderLength());
            System.Buffer.BlockCopy(@as, 0, Buffer, 0, GetHeaderLength());
            ConversionHelpers.ResizeBuffer(ref @do, GetTotalLength());
            by = GetTotalLength() - GetHeaderLength();
            if (l.ReceiveExact(ref @do, by, e))
            {
                ConversionHelpers.ResizeBuffer(ref Buffer, GetTotalLength());
                System.Buffer.BlockCopy(@do, 0, Buffer, GetHeaderLength(), by);
                result = true;
            }
        }
        return result;
    }
    protected internal virtual void OnPrepare()
    {
    }
    protected internal virtual void OnDisconnected()
    {
    }
    protected internal virtual void OnFlush()
    {
    }
    protected internal virtual void OnBeginRead()
    {
    }
    protected internal virtual void OnEndRead()
    {
    }
    protected internal virtual void OnBeginWrite()
    {
    }
    protected internal virtual void Relay(PacketBase e)
    {
    }
    protected internal virtual void ResetOffset()
    {
        Status = 0;
    }
    protected internal virtual void OnStart()
    {
    }
    protected internal virtual void OnFinish()
    {
    }
    protected internal virtual void ReadInitializeResponse()
    {
        Status = 0;
    }
    protected internal virtual void ResetState()
    {
        Status = 0;
    }
    protected internal virtual void ReadResponse()
    {
        Status = 0;
    }
    protected internal virtual void ReadSessionResponse()
    {
        Status = 0;
    }
    protected internal virtual void ResetPadding()
    {
        Status = 0;
    }
    protected internal virtual void ResetCounter()
    {
        Status = 0;
    }
    protected internal virtual void ResetCursor()
    {
        Status = 0;
    }
    private bool ReceiveExact(ref byte[] e, int l, ClientSocket @as)
    {
        int by, @do;
        byte[] @if = default(byte[]);
        if (l == 0)
        {
            return true;
        }
        bool result = false;
        by = 0;
        ConversionHelpers.ResizeBuffer(ref @if, l);
        for (; by < l; )
        {
            @do = @as.ReceiveBytes(ref @if, l - by, System.Net.Sockets.SocketFlags.None);
            if (Link.GetLastError() != 0)
                break;
            if (@do <= 0)
                break;
            System.Buffer.BlockCopy(@if, 0, e, by, @do);
            by += @do;
            if (by == l)
            {
                result = true;
            }
        }
        return result;
    }
}
