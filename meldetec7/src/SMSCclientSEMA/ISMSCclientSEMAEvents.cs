namespace meldetec.SEMA
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("5C0164CE-94C6-4158-9136-8E7680D510FD")]
    public interface ISMSCclientSEMAEvents
    {
        [DispId(0xfa0)]
        void OnSemaTcpDisconnected(object sender, tcpDisconnectedEventArgs e);
        [DispId(0xfa1)]
        void OnSemaMessageReceived(object sender, semaMessageReceivedEventArgs e);
        [DispId(0xfa2)]
        void OnSemaSubmitResponseAsyncReceived(object sender, semaSubmitResponseAsyncReceivedEventArgs e);
        [DispId(0xfa3)]
        void OnSemaStatusReportReceived(object sender, semaStatusReportReceivedEventArgs e);
    }

    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("441ECAF1-CE2C-440d-AD20-207243E973B6")]
    public interface ISMSCclientSEMAEventsDisp
    {
        [DispId(0xfa0)]
        void OnSemaTcpDisconnected(object sender, tcpDisconnectedEventArgs e);
        [DispId(0xfa1)]
        void OnSemaMessageReceived(object sender, semaMessageReceivedEventArgs e);
        [DispId(0xfa2)]
        void OnSemaSubmitResponseAsyncReceived(object sender, semaSubmitResponseAsyncReceivedEventArgs e);
        [DispId(0xfa3)]
        void OnSemaStatusReportReceived(object sender, semaStatusReportReceivedEventArgs e);
    }

    public delegate void semaMessageReceivedEvent(object sender, semaMessageReceivedEventArgs e);

    public delegate void semaStatusReportReceivedEvent(object Sender, semaStatusReportReceivedEventArgs e);

    public delegate void semaSubmitResponseAsyncReceivedEvent(object Sender, semaSubmitResponseAsyncReceivedEventArgs e);
}
