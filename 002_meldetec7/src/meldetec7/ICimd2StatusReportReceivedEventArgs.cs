using System;
using System.Runtime.InteropServices;

namespace meldetec.CIMD2
{
    [ComVisible(true),Guid("217BC44D-A18F-4188-A88D-6A8147CAB4BB")]
    public interface ICimd2StatusReportReceivedEventArgs
    {
        DateTime  MessageTimeStamp { get; }
        string Destination { get; }
        int StatusCode { get; }
        int StatusErrorCode { get; }
        DateTime TimeStamp { get; }
    }
}
