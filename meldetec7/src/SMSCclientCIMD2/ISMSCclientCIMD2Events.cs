/*
 * Declares the COM event contracts for the CIMD2 client: the same three callbacks appear once on
 * an IUnknown-based interface and once on an IDispatch-based one, plus .NET delegate types for
 * message and status-report handlers. The GUIDs and the method order fix what registered COM
 * clients bind to.
 */
namespace meldetec.CIMD2
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("8B4BBDF6-6116-4b9a-ABF1-DA61DC0B31E3")]
    public interface ISMSCclientCIMD2Events
    {
        void OnTcpDisconnected(object sender, tcpDisconnectedEventArgs e);
        void OnCimd2MessageReceived(object sender, cimd2MessageReceivedEventArgs e);
        void OnCimd2StatusReportReceived(object sender, cimd2StatusReportReceivedEventArgs e);
    }

    [ComVisible(true), Guid("855C22A5-B015-4a52-9321-B2D896107A18"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISMSCclientCIMD2EventsDisp
    {
        /// <summary>
        /// Dispatch ids 0xbb8 to 0xbba are 3000 to 3002; late-bound sinks call by these numbers, so
        /// renumbering one breaks them.
        /// </summary>
        [DispId(0xbb8)]
        void OnTcpDisconnected(object sender, tcpDisconnectedEventArgs e);
        [DispId(0xbb9)]
        void OnCimd2MessageReceived(object sender, cimd2MessageReceivedEventArgs e);
        [DispId(0xbba)]
        void OnCimd2StatusReportReceived(object sender, cimd2StatusReportReceivedEventArgs e);
    }

    public delegate void cimd2MessageReceivedEvent(object Sender, cimd2MessageReceivedEventArgs e);

    public delegate void cimd2StatusReportReceivedEvent(object Sender, cimd2StatusReportReceivedEventArgs e);
}
