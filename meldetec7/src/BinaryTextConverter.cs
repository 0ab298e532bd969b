using System;
using System.Text;

/// <summary>
/// Converts between text, hex strings and byte arrays. The UTF-16 helpers use big-endian order,
/// high byte first.
/// </summary>
static class BinaryTextConverter
{
    /// <summary>
    /// Reads big-endian byte pairs into chars. Null or empty input gives "". An odd trailing byte
    /// is ignored. Example: {0x00, 0x41, 0x20} gives "A".
    /// </summary>
    static string DecodeUtf16(byte[] data)
    {
        int index;
        char ch;
        string result;
        int length = data == null ? 0 : data.Length;

        result = "";
        for (index = 0; index <= (length / 2 - 1); index++)
        {
            // The odd index holds the low byte and the even index the high byte; swapping these
            // two lines would make the decoding little-endian.
            ch = (char)(data[index * 2 + 1]);
            ch = (char)(ch + (data[index * 2] << 8));
            result = result + new string(ch, 1);
        }
        return result;
    }

    /// <summary>
    /// Writes each char as two bytes, high byte first, so the result is always 2 * text.Length
    /// long. Null text gives a zero-length array, not null.
    /// </summary>
    static byte[] EncodeUtf16(string text)
    {
        char ch;
        byte[] result = null;
        int length = text == null ? 0 : text.Length;
        ConversionHelpers.ResizeBuffer(ref result, length * 2);
        for (int index = 0; index <= (length - 1); index++)
        {
            ch = text[index];
            result[index * 2] = (byte)(ch >> 8);
            result[index * 2 + 1] = (byte)(ch);
        }
        return result;
    }

    public static string HexToUtf16Text(string hex)
    {
        return DecodeUtf16(HexToBytes(hex));
    }

    public static string Utf16ToHex(string text)
    {
        return BytesToHex(EncodeUtf16(text));
    }

    public static string Utf16BytesToText(byte[] data)
    {
        return DecodeUtf16(data);
    }

    public static byte[] TextToUtf16Bytes(string text)
    {
        return EncodeUtf16(text);
    }

    /// <summary>
    /// Each char becomes at least two uppercase hex digits. A char above 0xFF gives more digits, so
    /// the output is only fixed-width for codes 0-255. Null gives "".
    /// </summary>
    public static string CharsToHex(string text)
    {
        var result = new StringBuilder("");

        for (int i = 1; i <= (text ?? "").Length; i++)
        {
            result.Append(ConversionHelpers.ToHexText((int)text[i - 1], 2));
        }

        return result.ToString();
    }

    /// <summary>
    /// Reads the input two digits at a time. An odd trailing digit is dropped, and a pair that
    /// fails to parse becomes char 0.
    /// </summary>
    public static string HexToChars(string hex)
    {
        var result = new StringBuilder("");

        for (int i = 1; i <= (hex ?? "").Length / 2; i++)
        {
            result.Append(new string((char)(short)ConversionHelpers.ParseHexOrDefault(hex.Substring((i * 2) - 2, 2), 0), 1));
        }

        return result.ToString();
    }

    /// <summary>
    /// The starting resize makes null or empty input return a zero-length array instead of null. A
    /// pair that fails to parse becomes byte 0.
    /// </summary>
    public static byte[] HexToBytes(string hex)
    {
        byte[] result = null;
        ConversionHelpers.ResizeBuffer(ref result, 0);

        for (int i = 1; i <= (hex ?? "").Length / 2; i++)
        {
            ConversionHelpers.ResizeBuffer(ref result, (result == null ? 0 : result.Length) + 1);
            result[i - 1] = (byte)ConversionHelpers.ParseHexOrDefault(hex.Substring((i - 1) * 2, 2), 0);
        }
        return result;
    }

    /// <summary>
    /// Two uppercase digits per byte, for example {0x0A, 0xFF} gives "0AFF". Null gives "".
    /// </summary>
    public static string BytesToHex(byte[] data)
    {
        var result = new StringBuilder("");
        int length = data == null ? 0 : data.Length;

        for (int i = 0; i <= length - 1; i++)
        {
            result.Append(ConversionHelpers.ToHexText((int)data[i], 2));
        }
        return result.ToString();
    }

    /// <summary>
    /// Each byte becomes the char with the same code (0-255). No code page is applied.
    /// </summary>
    public static string BytesToChars(byte[] data)
    {
        var result = new StringBuilder("");
        int length = data == null ? 0 : data.Length;

        for (int i = 0; i <= length - 1; i++)
        {
            result.Append(new string((char)data[i], 1));
        }
        return result.ToString();
    }

    /// <summary>
    /// Characters outside code page 1252 become the encoding's replacement character. Null text
    /// throws.
    /// </summary>
    public static byte[] GetCp1252Bytes(string text)
    {
        return Encoding.GetEncoding(1252).GetBytes(text);
    }

    /// <summary>
    /// Splits a segment into its header and its payload. out_data starts empty, so null or empty
    /// input returns an empty payload. out_udh is only written when has_udh is set and data is
    /// non-empty.
    /// </summary>
    public static void SplitSegment(byte[] data, bool unpack, bool has_udh, int coding, ref byte[] out_udh, ref byte[] out_data)
    {
        int udhLength, udhSeptets;
        string text = "";

        out_data = GetCp1252Bytes(text);
        if (data == null || data.GetUpperBound(0) == -1)
        {
            return;
        }

        if (has_udh)
        {
            // The first byte counts the header bytes that follow it, so the header is that value
            // plus one. It is clamped to the data length.
            udhLength = Math.Min(data[0] + 1, data.Length);
            ConversionHelpers.ResizeBuffer(ref out_udh, udhLength);
            Array.Copy(data, 0, out_udh, 0, udhLength);
        }
        else
        {
            udhLength = 0;
        }

        if (unpack)
        {
            // The header length in septets is rounded up to cover the fill bits. Example: a 6-byte
            // header is 48 bits, so 7 septets; a 7-byte header is 56 bits, so exactly 8.
            if ((udhLength * 8) % 7 == 0)
                udhSeptets = udhLength * 8 / 7;
            else
                udhSeptets = udhLength * 8 / 7 + 1;

            // The whole segment, header included, is unpacked. Then the header's septets are
            // removed from the front, clamped in case the text is shorter.
            text = Gsm7Encoding.UnpackSeptets(data, coding, GsmOptions.Standard);
            text = text.Remove(0, Math.Min(udhSeptets, text.Length));
            ConversionHelpers.ResizeBuffer(ref out_data, text.Length);
            // Unpacked septets are 0-127, and code page 1252 maps these codes to the same byte
            // values, so out_data holds the raw septet codes.
            out_data = GetCp1252Bytes(text.Substring(0, (text.Length - 1 + 1)));
        }
        else
        {
            // Unpacked mode: the payload is the raw bytes that follow the header.
            ConversionHelpers.ResizeBuffer(ref out_data, data.GetUpperBound(0) + 1 - udhLength);
            Array.Copy(data, udhLength, out_data, 0, data.GetUpperBound(0) + 1 - udhLength);
        }
    }

    /// <summary>
    /// Returns head followed by body. When pack is set, the body is packed as septets that start on
    /// the first septet boundary after the head. total_length is then the septet count including
    /// the head; otherwise it is the byte count of the result.
    /// </summary>
    public static byte[] AppendSegment(byte[] head, byte[] body, bool pack, ref int total_length)
    {
        int len_head = head == null ? 0 : head.Length; int i;
        int len_body = body == null ? 0 : body.Length;
        string text;
        byte[] packed;

        byte[] result = null;
        ConversionHelpers.ResizeBuffer(ref result, len_head);

        for (i = 0; i <= (len_head - 1); i++)
        {
            result[i] = head[i];
        }

        if (pack)
        {
            text = "";
            for (i = 0; i <= len_body - 1; i++)
            {
                // Each body byte becomes one char. PackSeptets keeps only its low 7 bits.
                text = text + new string((char)body[i], 1);
            }

            int skip;
            int len_head_septets;

            if (((len_head * 8) % 7) == 0)
            {
                skip = 0;
                len_head_septets = (len_head * 8 / 7);
            }
            else
            {
                // skip is the number of fill bits that pad the head to a septet boundary. Example:
                // a 6-byte head is 48 bits, skip is 1, and 49 bits make 7 septets. A 5-byte head
                // is 40 bits, skip is 2, and 42 bits make 6 septets.
                skip = 7 - ((len_head * 8 + 7) % 7);
                len_head_septets = ((len_head * 8 + 7) / 7);
            }

            // PackSeptets sets total_length to the body's char count, so the head's septets are
            // added afterwards.
            packed = Gsm7Encoding.PackSeptets(text, ref total_length, skip, GsmOptions.Standard);
            total_length = total_length + len_head_septets;
            int len_packed = packed == null ? 0 : packed.Length;
            // An empty body gives a null packed array, so the result is just the head.
            ConversionHelpers.ResizeBuffer(ref result, len_head + len_packed);

            for (i = 0; i <= len_packed - 1; i++)
            {
                result[len_head + i] = packed[i];
            }
        }
        else
        {
            ConversionHelpers.ResizeBuffer(ref result, len_head + len_body);
            for (i = 0; i <= len_body - 1; i++)
            {
                result[len_head + i] = body[i];
            }
            // Unpacked mode: total_length counts bytes of head plus body.
            total_length = result == null ? 0 : result.Length;
        }
        return result;
    }
}
