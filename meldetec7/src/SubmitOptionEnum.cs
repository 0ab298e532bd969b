/*
 * Bit flags, each a distinct power of two, so options combine with bitwise OR; no member uses the
 * 0x0400 bit.
 */
using System.Runtime.InteropServices;

namespace meldetec
{
    [ComVisible(true)]
    public enum SubmitOptionEnum : int
    {
        soRequestStatusReport = 0x0001,
        soDirectDisplay = 0x0002,
        soDeliveryTimeRelative = 0x0004,
        soDeliveryTimeAbsolute = 0x0008,
        soValidityPeriodRelative = 0x0010,
        soValidityPeriodAbsolute = 0x0020,
        soMessageClass0 = 0x0040,
        soMessageClass1 = 0x0080,
        soMessageClass2 = 0x0100,
        soMessageClass3 = 0x0200,
        soZeroSMS = 0x0800,

    }
     
}
