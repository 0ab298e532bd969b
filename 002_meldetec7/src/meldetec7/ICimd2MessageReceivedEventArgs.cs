using System;
using System.Text;
using System.Runtime.InteropServices;

namespace meldetec.CIMD2
{
    [ComVisible(true), Guid("AC35AE25-1638-45e6-92F2-324854991CC5")]
    public interface ICimd2MessageReceivedEventArgs
    {
        string Destination { get; }
        string Originator { get; }
        string Content { get; }
        EncodingEnum Encoding { get; }
        string UserDataHeader { get; }
        DateTime TimeStamp { get; }
        string ExtendedParameters { get; }
    }
}
