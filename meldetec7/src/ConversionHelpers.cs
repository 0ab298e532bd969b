using System;
using System.Diagnostics;
using System.Threading;

internal static class ConversionHelpers
{
    internal static string ToText(int value)
    {
        return value.ToString();
    }

    /// <summary>
    /// Any failure gives defaultValue: null, bad format or overflow. Surrounding whitespace and a
    /// leading sign are accepted.
    /// </summary>
    internal static int ParseIntOrDefault(string text, int defaultValue)
    {
        int result = defaultValue;
        
        try
        {
            result = int.Parse(text, System.Globalization.NumberStyles.Integer);
        }
        catch
        {
            result = defaultValue;
        }
        return result;
    }
    
    internal static string ToHexText(int value, int digits)
    {
        // "X" plus digits sets a minimum width and never truncates. Example: (10, 2) gives "0A". A
        // negative value gives its full 8-digit two's complement, so (-1, 2) gives "FFFFFFFF".
        string result = value.ToString("X" + digits.ToString());
        return result;
    }

    internal static int ParseHexOrDefault(string text, int defaultValue)
    {
        int result = defaultValue;

        try
        {
            // No "0x" prefix and no sign are accepted; "0xFF" fails and returns defaultValue.
            // Eight digits above 7FFFFFFF parse as negative, so "FFFFFFFF" gives -1.
            result = int.Parse(text, System.Globalization.NumberStyles.HexNumber);
        }
        catch
        {
            result = defaultValue;
        }

        return result;
    }

    internal static void TrimToLength(ref string text, int length)
    {
        // Cuts text to at most length chars; shorter text is unchanged. A negative length throws.
        var builder = new System.Text.StringBuilder(text, 0, Math.Min(text.Length, length), length);
        text = builder.ToString();
    }

    internal static void ResizeBuffer(ref byte[] buffer, int length)
    {
        // A new zeroed array is made when buffer is null or its length differs, and the shared
        // prefix is copied across. The same length keeps the same instance. Null with length 0
        // gives a zero-length array.
        if (buffer == default(byte[]) || buffer.Length != length && buffer != default(byte[]))
        {
            byte[] resized = new byte[length];
            if (buffer != default(byte[]) && buffer.Length > 0)
            {
                Array.Copy(buffer, resized, Math.Min(length, buffer.Length));
            }

            buffer = resized;
        }
    }

    internal static int GetCurrentMillis()
    {
        // Local-time ticks divided by 10000 are milliseconds, truncated to 32 bits. Only
        // differences between two calls mean anything, and changes to the local clock shift them.
        return (int)(DateTime.Now.Ticks / 10000L);
    }

    internal static void Delay(int microseconds)
    {
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
        // Frequency is a long, so the product does not overflow int. Example: 500 us at 10 MHz is
        // 5000 ticks. Sleep(0) only yields, so this loop keeps the CPU busy for the whole delay.
        long ticks = microseconds * Stopwatch.Frequency / 1000000;
        while (stopwatch.ElapsedTicks < ticks)
        {
            Thread.Sleep(0);
        }
        stopwatch.Stop();
    }

    internal static string Substring(string text, int start, int length)
    {
        // The length is clamped to the end of the text. A start at or past the end gives "", and a
        // negative start throws.
        return ((Math.Min(length, text.Length - start) > 0)) ? text.Substring(start, Math.Min(length, text.Length - start)) : "";
    }

    internal static byte[] SliceBytes(byte[] data, int start, int length)
    {
        byte[] result = default(byte[]);

        // The length is clamped to the end of data. A start greater than data.Length makes a
        // negative size and throws.
        ResizeBuffer(ref result, Math.Min(length, data.Length - start));
        Array.Copy(data, start, result, 0, Math.Min(length, data.Length - start));
        
        return result;
    }

    internal static int IndexOfText(string value, string text)
    {
        // The arguments are in the reverse order of string.IndexOf: this finds value inside text,
        // using culture-sensitive comparison.
        return text.IndexOf(value);
    }

    internal static string TrimText(string text)
    {
        return text.Trim();
    }

    internal static string ToLowerText(string text)
    {
        // Uses the current culture's casing rules.
        return text.ToLower();
    }
    internal static string ToUpperText(string text)
    {
        // Uses the current culture's casing rules.
        return text.ToUpper();
    }

    internal static string EmptyIfNull(string text)
    {
        return string.IsNullOrEmpty(text) ? "" : text;
    }

    // Unsigned 16-bit reversal of bytes
    internal static ushort SwapBytes16(ushort value)
    {
        // Example: 0x1234 gives 0x3412.
        ushort high = Convert.ToUInt16((byte)value << 8);
        value = Convert.ToUInt16(value >> 8);
        return Convert.ToUInt16(high + (byte)value);
    }

    // Unsigned 32-bit reversal of bytes
    internal static uint SwapBytes32(uint value)
    {
        // Each step moves the collected bytes up one byte and appends the next byte from the low
        // end. Example: 0x12345678 gives 0x78563412.
        uint result = Convert.ToUInt32((byte)value);
        result = Convert.ToUInt32(result << 8);
        value = Convert.ToUInt32(value >> 8);
        result = Convert.ToUInt32(result + (byte)value);
        result = Convert.ToUInt32(result << 8);
        value = Convert.ToUInt32(value >> 8);
        result = Convert.ToUInt32(result + (byte)value);
        result = Convert.ToUInt32(result << 8);
        value = Convert.ToUInt32(value >> 8);
        return Convert.ToUInt32(result + (byte)value);
    }

    internal static int RandomBelow(int n)
    {
        Random random = new Random();
        // The result is in 0..n-1. A negative n throws.
        return random.Next(n);
    }

    internal static void NoOperation()
    {
    }
}
