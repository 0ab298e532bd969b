/*
 * Holds one packet's bytes in Buffer, its socket in Link and a result code in Status, and gives
 * subclasses the primitives to build and parse Buffer. Write methods append at the end of Buffer
 * and grow it through ConversionHelpers.ResizeBuffer on each call, so a writer first empties
 * Buffer and then appends in wire order. Read methods take a position by reference and move it
 * past what they consumed. The default Receive reads a fixed header, then the rest, through
 * ReceiveExact, with sizes from virtual length methods; the other virtual hooks do nothing or
 * reset Status.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Text;



[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
internal class PacketBase
{
    /// <summary>
    /// Receive stores the socket here first, because ReceiveExact and CimdPacket.Receive query its
    /// last error after each read.
    /// </summary>
    protected internal ClientSocket Link;
    /// <summary>
    /// The whole packet as raw bytes; the methods that check for null treat a null Buffer as length
    /// 0.
    /// </summary>
    protected internal byte[] Buffer;
    /// <summary>
    /// Result code: the base hooks reset it to 0, and CimdPacket sets it from field 900.
    /// </summary>
    protected internal int Status;
    protected internal PacketBase(ClientSocket socket)
    {
        Link = socket;
    }
    /// <summary>
    /// Returns true as soon as a character is neither a digit nor '+'; null or empty text gives
    /// false. Example: "+123" gives false and "Info1" gives true.
    /// </summary>
    protected internal bool HasNonNumericChars(string text)
    {
        int position;
        bool found = false;
        int length = (text != null) ? text.Length : 0;
        for (position = 1; position <= length; position++)
        {
            length++;
            try
            {
                char c = text[position - 1];
                if ((c != '+' & (c < '0' | c > '9')))
                {
                    found = true;
                    break;
                }
            }
            finally
            {
                length--;
            }
        }
        return found;
    }
    /// <summary>
    /// True when any bit of flag is set in options.
    /// </summary>
    protected internal bool HasFlag(int options, PacketFlags flag)
    {
        return ((options & (int)flag) != 0);
    }
    /// <summary>
    /// ORs the flag's bits into options; the return value is always false.
    /// </summary>
    protected internal bool AddFlag(ref int options, PacketFlags flag)
    {
        options = options | (int)flag;
        return false;
    }
    /// <summary>
    /// Grows Buffer by count and copies the first count bytes of data to its end; count must not
    /// exceed data's length, or BlockCopy throws. Null data changes nothing.
    /// </summary>
    protected internal void AppendBytes(byte[] data, int count)
    {
        if (data == null)
        {
            return;
        }
        int length = (Buffer != null) ? Buffer.Length : 0;
        ConversionHelpers.ResizeBuffer(ref Buffer, length + count);
        System.Buffer.BlockCopy(data, 0, Buffer, length, count);
    }
    /// <summary>
    /// Overwrites count bytes from position and first grows Buffer when the write would run past
    /// its end.
    /// </summary>
    protected internal void WriteBytesAt(byte[] data, int count, int position)
    {
        int end = position + count;
        int length = (Buffer != null) ? Buffer.Length : 0;
        if (end > length)
        {
            ConversionHelpers.ResizeBuffer(ref Buffer, end);
        }
        System.Buffer.BlockCopy(data, 0, Buffer, position, count);
    }
    /// <summary>
    /// BitConverter gives the value's two bytes in machine byte order and only the first is kept,
    /// which on a little-endian machine is the value itself.
    /// </summary>
    protected internal void WriteByte(byte value)
    {
        AppendBytes(System.BitConverter.GetBytes((ushort)value), 1);
    }
    protected internal void WriteSingleByte(byte value)
    {
        AppendBytes(System.BitConverter.GetBytes((ushort)value), 1);
    }
    /// <summary>
    /// Written in machine byte order through BitConverter; subclasses may override it.
    /// </summary>
    protected internal virtual void WriteUInt16(ushort value)
    {
        AppendBytes(System.BitConverter.GetBytes(value), 2);
    }
    protected internal virtual void WriteUInt32(uint value)
    {
        AppendBytes(System.BitConverter.GetBytes(value), 4);
    }
    /// <summary>
    /// Encoding.ASCII writes one byte per character and '?' for any non-ASCII character, so the
    /// byte count equals text.Length; null text appends nothing.
    /// </summary>
    protected internal void WriteAscii(string text)
    {
        if (text == null)
        {
            return;
        }
        AppendBytes(System.Text.Encoding.ASCII.GetBytes(text), (text != null) ? text.Length : 0);
    }
    protected internal void WriteBytes(byte[] data)
    {
        AppendBytes(data, (data != null) ? data.Length : 0);
    }
    /// <summary>
    /// Resizes data to count, copies count bytes from Buffer at position and advances position. A
    /// null data returns at once with position unchanged, which is why ReadBytes allocates the
    /// array first.
    /// </summary>
    protected internal void ReadBytesInto(ref int position, ref byte[] data, int count)
    {
        if (data == null)
        {
            return;
        }
        ConversionHelpers.ResizeBuffer(ref data, count);
        System.Buffer.BlockCopy(Buffer, position, data, 0, count);
        position += count;
    }
    protected internal byte ReadByte(ref int position)
    {
        byte value = Buffer[position];
        position++;
        return value;
    }
    protected internal byte ReadSingleByte(ref int position)
    {
        byte value = Buffer[position];
        position++;
        return value;
    }
    /// <summary>
    /// Reads in machine byte order and moves position by 2; the signed read is cast back, so bytes
    /// FF FF give 65535.
    /// </summary>
    protected internal virtual ushort ReadUInt16(ref int position)
    {
        ushort value = (ushort)System.BitConverter.ToInt16(Buffer, position);
        position += 2;
        return value;
    }
    protected internal virtual uint ReadUInt32(ref int position)
    {
        uint value = (uint)System.BitConverter.ToInt32(Buffer, position);
        position += 4;
        return value;
    }
    /// <summary>
    /// Maps each byte to the char with the same code, up to count bytes or the end of Buffer,
    /// whichever comes first. position moves only by the bytes actually read, so a short Buffer
    /// gives a shorter string: count 2 at the last index returns one character.
    /// </summary>
    protected internal string ReadString(ref int position, int count)
    {
        string result = "";
        int end;
        int index = position;
        end = position + count;
        while (index < System.Math.Min(end, (Buffer != null ? Buffer.Length : 0)))
        {
            result += new string((char)Buffer[index], 1);
            position++;
            index++;
        }
        return result;
    }
    /// <summary>
    /// Collects characters up to terminator, which is consumed but not returned, so position ends
    /// just after it; with no terminator it reads to the end of Buffer. ReadHeader and ReadField
    /// use it with tab and ':'.
    /// </summary>
    protected internal string ReadStringUntil(ref int position, char terminator)
    {
        int index = position;
        string result = "";
        while (index < (Buffer != null ? Buffer.Length : 0))
        {
            position++;
            if (Buffer[index] == terminator)
            {
                break;
            }
            result += new string((char)Buffer[index], 1);
            index++;
        }
        return result;
    }
    protected internal byte[] ReadBytes(ref int position, int count)
    {
        byte[] result = default(byte[]);
        ConversionHelpers.ResizeBuffer(ref result, count);
        ReadBytesInto(ref position, ref result, count);
        return result;
    }
    /// <summary>
    /// Both lengths are 0 in the base class, so the base Receive reads nothing and succeeds with an
    /// empty Buffer.
    /// </summary>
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
    /// <summary>
    /// Reads GetHeaderLength bytes and copies them into Buffer, and only then asks GetTotalLength,
    /// so an override can compute the total from the header already in Buffer. The remaining total
    /// minus header bytes are placed after it. Returns false when either read comes up short; after
    /// a failed body read Buffer holds just the header.
    /// </summary>
    protected internal virtual bool Receive(ClientSocket socket)
    {
        int bodyLength;
        byte[] header = default(byte[]), body = default(byte[]);
        bool result = false;
        Link = socket;
        ConversionHelpers.ResizeBuffer(ref header, GetHeaderLength());
        if (ReceiveExact(ref header, GetHeaderLength(), socket))
        {
            ConversionHelpers.ResizeBuffer(ref Buffer, GetHeaderLength());
            System.Buffer.BlockCopy(header, 0, Buffer, 0, GetHeaderLength());
            ConversionHelpers.ResizeBuffer(ref body, GetTotalLength());
            bodyLength = GetTotalLength() - GetHeaderLength();
            if (ReceiveExact(ref body, bodyLength, socket))
            {
                ConversionHelpers.ResizeBuffer(ref Buffer, GetTotalLength());
                System.Buffer.BlockCopy(body, 0, Buffer, GetHeaderLength(), bodyLength);
                result = true;
            }
        }
        return result;
    }
    /// <summary>
    /// Empty hooks for subclasses to override.
    /// </summary>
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
    protected internal virtual void Relay(PacketBase request)
    {
    }
    /// <summary>
    /// This and the other reset and read hooks below only set Status to 0 in the base class.
    /// </summary>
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
    /// <summary>
    /// Loops until count bytes have arrived, asking the socket each time only for what is still
    /// missing and copying each chunk into data at the running offset. Returns true only when the
    /// total reaches count; a socket error or a read of zero or fewer bytes ends the loop with
    /// false. A count of 0 succeeds without reading, and data must hold at least count bytes.
    /// </summary>
    private bool ReceiveExact(ref byte[] data, int count, ClientSocket socket)
    {
        int received, read;
        byte[] chunk = default(byte[]);
        if (count == 0)
        {
            return true;
        }
        bool result = false;
        received = 0;
        ConversionHelpers.ResizeBuffer(ref chunk, count);
        for (; received < count; )
        {
            // Each read lands at the start of chunk and is copied on, so chunk only needs room for
            // a single read.
            read = socket.ReceiveBytes(ref chunk, count - received, System.Net.Sockets.SocketFlags.None);
            if (Link.GetLastError() != 0)
                break;
            if (read <= 0)
                break;
            System.Buffer.BlockCopy(chunk, 0, data, received, read);
            received += read;
            if (received == count)
            {
                result = true;
            }
        }
        return result;
    }
}
