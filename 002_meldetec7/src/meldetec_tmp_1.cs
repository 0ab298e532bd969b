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

    [ComVisible(true), Guid("970CA762-6550-419b-9C5F-9A99283DC979")]
    public interface ISemaMessageReceivedEventArgs
    {
        string Destination { get; }
        int DTON { get; }
        int DNPI { get; }
        string Originator { get; }
        int OTON { get; }
        int ONPI { get; }
        string Content { get; }
        EncodingEnum Encoding { get; }
        string UserDataHeader { get; }
        DateTime TimeStamp { get; }
    }

    [ComVisible(true), Guid("F5B787E3-AEEA-482f-9C3B-5F05A4E7EB05")]
    public interface ISemaStatusReportReceivedEventArgs
    {
        string MessageID { get; }
        DateTime MessageTimeStamp { get; }
        string Destination { get; }
        int DTON { get; }
        int DNPI { get; }
        string Originator { get; }
        int OTON { get; }
        int ONPI { get; }
        int MessageStatus { get; }
        int DeliveryFailureReason { get; }
        DateTime TimeStamp { get; }
    }

    [ComVisible(true), Guid("18725A61-EB8F-4a0b-B021-54ECA5E4441D")]
    public interface ISemaSubmitResponseAsyncReceivedEventArgs
    {
        uint OperationReference { get; }
        int Status { get; }
        string MessageID { get; }
        DateTime TimeStamp { get; }
    }

    public delegate void semaMessageReceivedEvent(object sender, semaMessageReceivedEventArgs e);

    public delegate void semaStatusReportReceivedEvent(object Sender, semaStatusReportReceivedEventArgs e);

    public delegate void semaSubmitResponseAsyncReceivedEvent(object Sender, semaSubmitResponseAsyncReceivedEventArgs e);
}
