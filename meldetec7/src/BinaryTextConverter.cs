using System;
using System.Text;

static class BinaryTextConverter
{
    static string DecodeUtf16(byte[] c)
    {
        int k;
        char ag;
        string m1;
        int length = c == null ? 0 : c.Length;

        m1 = "";
        for (k = 0; k <= (length / 2 - 1); k++)
        {
            ag = (char)(c[k * 2 + 1]);
            ag = (char)(ag + (c[k * 2] << 8));
            m1 = m1 + new string(ag, 1);
        }
        return m1;
    }

    static byte[] EncodeUtf16(string s)
    {
        char ag;
        byte[] x = null;
        int length = s == null ? 0 : s.Length;
        ConversionHelpers.ResizeBuffer(ref x, length * 2);
        for (int k = 0; k <= (length - 1); k++)
        {
            ag = s[k];
            x[k * 2] = (byte)(ag >> 8);
            x[k * 2 + 1] = (byte)(ag);
        }
        return x;
    }

    public static string HexToUtf16Text(string s)
    {
        return DecodeUtf16(HexToBytes(s));
    }

    public static string Utf16ToBinaryString(string s)
    {
        return BytesToBinary(EncodeUtf16(s));
    }

    public static string Utf16BytesToText(byte[] x)
    {
        return DecodeUtf16(x);
    }

    public static byte[] TextToUtf16Bytes(string s)
    {
        return EncodeUtf16(s);
    }

    public static string CharsToBinary(string s)
    {
        var x = new StringBuilder("");

        for (int i = 1; i <= (s ?? "").Length; i++)
        {
            x.Append(ConversionHelpers.ToHexText((int)s[i - 1], 2));
        }

        return x.ToString();
    }

    public static string BinaryToChars(string s)
    {
        var x = new StringBuilder("");

        for (int i = 1; i <= (s ?? "").Length / 2; i++)
        {
            x.Append(new string((char)(short)ConversionHelpers.ParseHexOrDefault(s.Substring((i * 2) - 2, 2), 0), 1));
        }

        return x.ToString();
    }

    public static byte[] HexToBytes(string s)
    {
        byte[] x = null;
        ConversionHelpers.ResizeBuffer(ref x, 0);

        for (int i = 1; i <= (s ?? "").Length / 2; i++)
        {
            ConversionHelpers.ResizeBuffer(ref x, (x == null ? 0 : x.Length) + 1);
            x[i - 1] = (byte)ConversionHelpers.ParseHexOrDefault(s.Substring((i - 1) * 2, 2), 0);
        }
        return x;
    }

    public static string BytesToBinary(byte[] x)
    {
        var s = new StringBuilder("");
        int length = x == null ? 0 : x.Length;

        for (int i = 0; i <= length - 1; i++)
        {
            s.Append(ConversionHelpers.ToHexText((int)x[i], 2));
        }
        return s.ToString();
    }

    public static string BytesToChars(byte[] x)
    {
        var s = new StringBuilder("");
        int length = x == null ? 0 : x.Length;

        for (int i = 0; i <= length - 1; i++)
        {
            s.Append(new string((char)x[i], 1));
        }
        return s.ToString();
    }

    public static byte[] GetCp1252Bytes(string s)
    {
        return Encoding.GetEncoding(1252).GetBytes(s);
    }

    public static void SplitSegment(byte[] x, bool unpack, bool has_udh, int coding, ref byte[] out_udh, ref byte[] out_data)
    {
        int a, octats;
        string s = "";

        out_data = GetCp1252Bytes(s);
        if (x == null || x.GetUpperBound(0) == -1)
        {
            return;
        }

        if (has_udh)
        {
            a = Math.Min(x[0] + 1, x.Length);
            ConversionHelpers.ResizeBuffer(ref out_udh, a);
            Array.Copy(x, 0, out_udh, 0, a);
        }
        else
        {
            a = 0;
        }

        if (unpack)
        {
            if ((a * 8) % 7 == 0)
                octats = a * 8 / 7;
            else
                octats = a * 8 / 7 + 1;

            s = Gsm7Encoding.UnpackSeptets(x, coding, GsmOptions.Standard);
            s = s.Remove(0, Math.Min(octats, s.Length));
            ConversionHelpers.ResizeBuffer(ref out_data, s.Length);
            out_data = GetCp1252Bytes(s.Substring(0, (s.Length - 1 + 1)));
        }
        else
        {
            ConversionHelpers.ResizeBuffer(ref out_data, x.GetUpperBound(0) + 1 - a);
            Array.Copy(x, a, out_data, 0, x.GetUpperBound(0) + 1 - a);
        }
    }

    public static byte[] AppendSegment(byte[] head, byte[] body, bool pack, ref int total_length)
    {
        int len_x = head == null ? 0 : head.Length; int i;
        int len_body = body == null ? 0 : body.Length;
        string s;
        byte[] msg;

        byte[] rx = null;
        ConversionHelpers.ResizeBuffer(ref rx, len_x);

        for (i = 0; i <= (len_x - 1); i++)
        {
            rx[i] = head[i];
        }

        if (pack)
        {
            s = "";
            for (i = 0; i <= len_body - 1; i++)
            {
                s = s + new string((char)body[i], 1);
            }

            int skip;
            int len_s;

            if (((len_x * 8) % 7) == 0)
            {
                skip = 0;
                len_s = (len_x * 8 / 7);
            }
            else
            {
                skip = 7 - ((len_x * 8 + 7) % 7);
                len_s = ((len_x * 8 + 7) / 7);
            }

            msg = Gsm7Encoding.PackSeptets(s, ref total_length, skip, GsmOptions.Standard);
            total_length = total_length + len_s;
            int len_msg = msg == null ? 0 : msg.Length;
            ConversionHelpers.ResizeBuffer(ref rx, len_x + len_msg);

            for (i = 0; i <= len_msg - 1; i++)
            {
                rx[len_x + i] = msg[i];
            }
        }
        else
        {
            ConversionHelpers.ResizeBuffer(ref rx, len_x + len_body);
            for (i = 0; i <= len_body - 1; i++)
            {
                rx[len_x + i] = body[i];
            }
            total_length = rx == null ? 0 : rx.Length;
        }
        return rx;
    }
}
