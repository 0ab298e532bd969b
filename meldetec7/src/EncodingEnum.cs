/*
 * COM-visible list of seven content encodings, numbered 0 to 6, that the message code switches on.
 */
using System.Runtime.InteropServices;

namespace meldetec
{
    [ComVisible(true)]
    public enum EncodingEnum : int
    {
        et7BitText = 0,
        et8BitHexadecimal = 1,
        etUCS2Text = 2,
        etISO88591 = 3,
        etISO88595 = 4,
        etISO88598 = 5,
        etWAPPushOrMMS = 6,
    }
}
