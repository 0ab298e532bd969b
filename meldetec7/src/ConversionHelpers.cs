using System;
using System.Diagnostics;
using System.Threading;

internal static class ConversionHelpers
{
    internal static string ToText(int v)
    {
        return v.ToString();
    }

    internal static int ParseIntOrDefault(string v, int def_val)
    {
        int lResult = def_val;
        
        try
        {
            lResult = int.Parse(v, System.Globalization.NumberStyles.Integer);
        }
        catch
        {
            lResult = def_val;
        }
        return lResult;
    }
    
    internal static string ToHexText(int v, int d)
    {
        string lResult = v.ToString("X" + d.ToString());
        return lResult;
    }

    internal static int ParseHexOrDefault(string v, int def_val)
    {
        int lResult = def_val;

        try
        {
            lResult = int.Parse(v, System.Globalization.NumberStyles.HexNumber);
        }
        catch
        {
            lResult = def_val;
        }

        return lResult;
    }

    internal static void TrimToLength(ref string lpString, int nNewLength)
    {
        var sb = new System.Text.StringBuilder(lpString, 0, Math.Min(lpString.Length, nNewLength), nNewLength);
        lpString = sb.ToString();
    }

    internal static void ResizeBuffer(ref byte[] p, int nNewLength)
    {
        if (p == default(byte[]) || p.Length != nNewLength && p != default(byte[]))
        {
            byte[] r = new byte[nNewLength];
            if (p != default(byte[]) && p.Length > 0)
            {
                Array.Copy(p as Array, r as Array, Math.Min(nNewLength, p.Length));
            }

            p = r;
        }
    }

    internal static int GetCurrentMillis()
    {
        return (int)(DateTime.Now.Ticks / 10000L);
    }

    internal static void Delay(int n)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        long w = n * Stopwatch.Frequency / 1000000;
        while (sw.ElapsedTicks < w)
        {
            Thread.Sleep(0);
        }
        sw.Stop();
    }

    internal static string Substring(string p, int start, int len)
    {
        return ((Math.Min(len, p.Length - start) > 0)) ? p.Substring(start, Math.Min(len, p.Length - start)) : "";
    }

    internal static byte[] SliceBytes(byte[] p, int start, int len)
    {
        byte[] lpResult = default(byte[]);

        ResizeBuffer(ref lpResult, Math.Min(len, p.Length - start));
        Array.Copy(p as Array, start, lpResult as Array, 0, Math.Min(len, p.Length - start));
        
        return lpResult;
    }

    internal static int IndexOfText(string SubString, string Source)
    {
        return Source.IndexOf(SubString);
    }

    internal static string TrimText(string p)
    {
        return p.Trim();
    }

    internal static string ToLowerText(string p)
    {
        return p.ToLower();
    }
    internal static string ToUpperText(string p)
    {
        return p.ToUpper();
    }

    internal static string EmptyIfNull(string p)
    {
        return string.IsNullOrEmpty(p) ? "" : p;
    }

    // Unsigned 16-bit reversal of bytes
    internal static ushort SwapBytes16(ushort W)
    {
        ushort Hi = Convert.ToUInt16((byte)W << 8);
        W = Convert.ToUInt16(W >> 8);
        return Convert.ToUInt16(Hi + (byte)W);
    }

    // Unsigned 32-bit reversal of bytes
    internal static uint SwapBytes32(uint LW)
    {
        uint Hi = Convert.ToUInt32((byte)LW);
        Hi = Convert.ToUInt32(Hi << 8);
        LW = Convert.ToUInt32(LW >> 8);
        Hi = Convert.ToUInt32(Hi + (byte)LW);
        Hi = Convert.ToUInt32(Hi << 8);
        LW = Convert.ToUInt32(LW >> 8);
        Hi = Convert.ToUInt32(Hi + (byte)LW);
        Hi = Convert.ToUInt32(Hi << 8);
        LW = Convert.ToUInt32(LW >> 8);
        return Convert.ToUInt32(Hi + (byte)LW);
    }

    internal static int RandomBelow(int n)
    {
        Random random = new Random();
        return random.Next(n);
    }

    internal static void NoOperation()
    {
    }
}
