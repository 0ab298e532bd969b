/*
 * Defines the COM-facing contract of the UCP client and its events. The client interface covers
 * TCP connect, session setup with optional password authentication, and an inbound listener on a
 * local host and port. It also covers synchronous, Ex and asynchronous submits, plus query and
 * delete requests that return a transaction number. Responses arrive through two sink interfaces:
 * an IUnknown-bound one and an IDispatch-bound one, which share dispatch ids. Read-only argument
 * interfaces, a keep-alive operation enum and .NET delegate types complete the set. The GUIDs,
 * ids, method order and enum order are what registered COM clients depend on.
 */
namespace meldetec.UCP
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("CA5DA749-D10C-412f-8FE5-A3FC4EDBB223")]
    public interface ISMSCclientUCP
    {
        /// <summary>
        /// As with the SMPP client, ExtendedParameters carries an empty-string default in metadata
        /// for late-bound callers.
        /// </summary>
        int tcpConnect(string RemoteHost, int RemotePort, [DefaultParameterValue("")] string ExtendedParameters);
        void tcpDisconnect();
        int ucpInitializeSession(string Originator, int TON, int NPI, string Password, bool UseAuthentication, string ExtendedParameters);
        /// <summary>
        /// Opens an inbound endpoint on the given local host and port; ucpFinalizeInbound is its
        /// counterpart, with no arguments.
        /// </summary>
        int ucpInitializeInbound(string LocalHost, int LocalPort);
        void ucpFinalizeInbound();
        /// <summary>
        /// The synchronous submit returns a SystemMessage string and a TimeStamp through out
        /// parameters, together with the int result.
        /// </summary>
        int ucpSubmitMessage(string Destination, string Originator, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, out string SystemMessage, out DateTime TimeStamp);
        int ucpSubmitMessageEx(string Destination, string Originator, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, DateTime DeliveryTime, DateTime ValidityPeriod, string ExtendedParameters, out string SystemMessage, out DateTime TimeStamp);
        /// <summary>
        /// The asynchronous submit returns TransactionNumber as an int. The query and delete
        /// methods below, and the response argument interfaces, use uint for their transaction
        /// numbers.
        /// </summary>
        int ucpSubmitMessageAsync(string Destination, string Originator, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, DateTime DeliveryTime, DateTime ValidityPeriod, string ExtendedParameters, out int TransactionNumber);
        int ucpQueryMessage(string Destination, string Originator, out uint TransactionNumber);
        /// <summary>
        /// Delete identifies the message by destination, originator and a time stamp, and returns a
        /// transaction number for matching the later delete response.
        /// </summary>
        int ucpDeleteMessage(string Destination, string Originator, DateTime TimeStamp, out uint TransactionNumber);
        event tcpDisconnectedEvent OnTcpDisconnected;
        event ucpMessageReceivedEvent OnUcpMessageReceived;
        event ucpSubmitResponseAsyncReceivedEvent OnUcpSubmitResponseAsyncReceived;
        event ucpStatusReportReceivedEvent OnUcpStatusReportReceived;
        event ucpQueryResponseReceivedEvent OnUcpQueryResponseReceived;
        event ucpDeleteResponseReceivedEvent OnUcpDeleteResponseReceived;

        bool Connected { get; }
        int KeepAliveInterval { get; set; }
        int ResponseTimeOut { get; set; }
        bool ImmediateResponse { get; set; }
        int ThrottleRate { get; set; }
    }

    /// <summary>
    /// On an IUnknown-based interface, COM calls go by vtable position rather than by the DispId
    /// values, so the method order is what existing sinks rely on.
    /// </summary>
    [ComVisible(true), Guid("84886DA2-D217-4302-9263-D947BCE77622"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISMSCclientUCPEvents
    {
        /// <summary>
        /// Ids run 0x7d0 to 0x7d5 (2000 to 2005), then 0x7d7 (2007) for the trace callback, and
        /// they are identical to the dispatch interface below.
        /// </summary>
        [DispId(0x7d0)]
        void OnTcpDisconnected(object sender, tcpDisconnectedEventArgs e);
        [DispId(0x7d1)]
        void OnUcpMessageReceived(object sender, ucpMessageReceivedEventArgs e);
        [DispId(0x7d2)]
        void OnUcpSubmitResponseAsyncReceived(object sender, ucpSubmitResponseAsyncReceivedEventArgs e);
        [DispId(0x7d3)]
        void OnUcpStatusReportReceived(object sender, ucpStatusReportReceivedEventArgs e);
        [DispId(0x7d4)]
        void OnUcpQueryResponseReceived(object sender, ucpQueryResponseReceivedEventArgs e);
        [DispId(0x7d5)]
        void OnUcpDeleteResponseReceived(object sender, ucpDeleteResponseReceivedEventArgs e);
        [DispId(0x7d7)]
        void OnUcpTraceProtocol(object sender, ucpTraceProtocolCallbackArgs e);
    }

    /// <summary>
    /// Late-bound clients sink events through this interface by the dispatch ids. These ids have to
    /// stay the same as the ones above, and they have to stay unchanged for existing clients.
    /// </summary>
    [ComVisible(true), Guid("7AFB7311-B0CF-45a3-83AA-DB7EDFB284C1"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISMSCclientUCPEventsDisp
    {
        [DispId(0x7d0)]
        void OnTcpDisconnected(object sender, tcpDisconnectedEventArgs e);
        [DispId(0x7d1)]
        void OnUcpMessageReceived(object sender, ucpMessageReceivedEventArgs e);
        [DispId(0x7d2)]
        void OnUcpSubmitResponseAsyncReceived(object sender, ucpSubmitResponseAsyncReceivedEventArgs e);
        [DispId(0x7d3)]
        void OnUcpStatusReportReceived(object sender, ucpStatusReportReceivedEventArgs e);
        [DispId(0x7d4)]
        void OnUcpQueryResponseReceived(object sender, ucpQueryResponseReceivedEventArgs e);
        [DispId(0x7d5)]
        void OnUcpDeleteResponseReceived(object sender, ucpDeleteResponseReceivedEventArgs e);
        [DispId(0x7d7)]
        void OnUcpTraceProtocol(object sender, ucpTraceProtocolCallbackArgs e);
    }

    /// <summary>
    /// The delete, query and async-submit response interfaces all expose a uint TransactionNumber
    /// for correlation. Each one also carries an int code and a SystemMessage string; the
    /// async-submit one adds a TimeStamp.
    /// </summary>
    [ComVisible(true), Guid("EBC1C3A7-D6FF-4218-95B1-0E7C8BFFEA27")]
    public interface IUcpDeleteResponseReceivedEventArgs
    {
        uint TransactionNumber { get; }
        int ErrorCode { get; }
        string SystemMessage { get; }
    }

    [ComVisible(true), Guid("74538579-B402-4634-A2BF-02CABA77F248")]
    public interface IUcpMessageReceivedEventArgs
    {
        string Destination { get; }
        string Originator { get; }
        string Content { get; }
        EncodingEnum Encoding { get; }
        string UserDataHeader { get; }
        DateTime TimeStamp { get; }
    }

    [ComVisible(true), Guid("676194D5-EC05-4bb2-9573-BE8C492EFF95")]
    public interface IUcpQueryResponseReceivedEventArgs
    {
        uint TransactionNumber { get; }
        int ErrorCode { get; }
        string SystemMessage { get; }
    }

    /// <summary>
    /// Exposes a status report with two times, DeliveryTimeStamp and TimeStamp. It also exposes
    /// DeliveryStatus and ReasonCode as raw ints, together with the addresses and content.
    /// </summary>
    [ComVisible(true), Guid("31CC1552-CE01-415f-9CBD-6D2E6885D468")]
    public interface IUcpStatusReportReceivedEventArgs
    {
        DateTime DeliveryTimeStamp { get; }
        string Destination { get; }
        string Originator { get; }
        int DeliveryStatus { get; }
        int ReasonCode { get; }
        string Content { get; }
        DateTime TimeStamp { get; }
    }

    [ComVisible(true), Guid("3F612EA9-41BE-4b56-A4EE-92EE23A10C48")]
    public interface IUcpSubmitResponseAsyncReceivedEventArgs
    {
        uint TransactionNumber { get; }
        int Status { get; }
        string SystemMessage { get; }
        DateTime TimeStamp { get; }
    }

    /// <summary>
    /// In the same way as the SMPP trace arguments, the addresses here are read-only, while
    /// Operation, OperationType and PDU can be set.
    /// </summary>
    [ComVisible(true), Guid("1D3ADD87-6A34-4f46-ABDA-12ED83BCBEFB")]
    public interface IUcpTraceProtocolCallbackArgs
    {
        string FromAddress { get; }
        string ToAddress { get; }
        int Operation { get; set; }
        int OperationType { get; set; }
        string PDU { get; set; }
    }

    public delegate void ucpDeleteResponseReceivedEvent(object Sender, ucpDeleteResponseReceivedEventArgs e);

    /// <summary>
    /// Implicit values apply, so aoSMTAlert is 0 and aoPhantomCallInput is 1; reordering the
    /// members would swap what COM callers get.
    /// </summary>
    [ComVisible(true)]
    public enum ucpKeepAliveOperationEnum
    {
        aoSMTAlert,
        aoPhantomCallInput
    }

    /// <summary>
    /// Delegate types for the UCP client's .NET events, each taking a sender and the matching
    /// argument class.
    /// </summary>
    public delegate void ucpMessageReceivedEvent(object Sender, ucpMessageReceivedEventArgs e);

    public delegate void ucpQueryResponseReceivedEvent(object Sender, ucpQueryResponseReceivedEventArgs e);

    public delegate void ucpStatusReportReceivedEvent(object Sender, ucpStatusReportReceivedEventArgs e);

    public delegate void ucpSubmitResponseAsyncReceivedEvent(object Sender, ucpSubmitResponseAsyncReceivedEventArgs e);

    public delegate void ucpTraceProtocolCallback(object Sender, ucpTraceProtocolCallbackArgs e);
}
