/*
 * Declares the COM-facing pieces of the SMPP client's events. Two sink interfaces carry the same
 * eight callbacks, one bound through IUnknown and one through IDispatch. A set of read-only
 * argument interfaces is what COM clients see of each event's data. The file also has the
 * bind-mode enum and the .NET delegate types behind the client's events. The GUIDs, dispatch ids,
 * method order and enum order form the binary contract with registered COM code, so all of them
 * must stay stable.
 */
namespace meldetec.SMPP
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM calls an IUnknown-based interface by vtable slot, so inserting or reordering methods
    /// here shifts every later slot for existing sinks.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("D7BA9937-5EB0-4860-8EAD-31015A3529D5")]
    public interface ISMSCclientSMPPEvents
    {
        void OnTcpDisconnected(object sender, tcpDisconnectedEventArgs e);
        void OnSmppMessageReceived(object sender, smppMessageReceivedEventArgs e);
        void OnSmppSubmitResponseAsyncReceived(object sender, smppSubmitResponseAsyncReceivedEventArgs e);
        void OnSmppStatusReportReceived(object sender, smppStatusReportReceivedEventArgs e);
        void OnSmppQueryResponseReceived(object sender, smppQueryResponseReceivedEventArgs e);
        void OnSmppCancelResponseReceived(object sender, smppCancelResponseReceivedEventArgs e);
        void OnSmppRAWReceived(object sender, smppRAWReceivedEventArgs e);
        void OnSmppTraceProtocol(object sender, smppTraceProtocolCallbackArgs e);
    }

    /// <summary>
    /// Dispatch-based counterpart of the interface above; ids 0x3e8 to 0x3ef are 1000 to 1007, one
    /// per callback in the same order.
    /// </summary>
    [ComVisible(true), Guid("7023B340-E8CA-4789-AA54-B3879238FB2B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISMSCclientSMPPEventsDisp
    {
        [DispId(0x3e8)]
        void OnTcpDisconnected(object sender, tcpDisconnectedEventArgs e);
        [DispId(0x3e9)]
        void OnSmppMessageReceived(object sender, smppMessageReceivedEventArgs e);
        [DispId(0x3ea)]
        void OnSmppSubmitResponseAsyncReceived(object sender, smppSubmitResponseAsyncReceivedEventArgs e);
        [DispId(0x3eb)]
        void OnSmppStatusReportReceived(object sender, smppStatusReportReceivedEventArgs e);
        [DispId(0x3ec)]
        void OnSmppQueryResponseReceived(object sender, smppQueryResponseReceivedEventArgs e);
        [DispId(0x3ed)]
        void OnSmppCancelResponseReceived(object sender, smppCancelResponseReceivedEventArgs e);
        [DispId(0x3ee)]
        void OnSmppRAWReceived(object sender, smppRAWReceivedEventArgs e);
        [DispId(0x3ef)]
        void OnSmppTraceProtocol(object sender, smppTraceProtocolCallbackArgs e);
    }

    /// <summary>
    /// The argument interfaces give COM clients property access to event data. Their members are
    /// getters only, except on the trace interface.
    /// </summary>
    [ComVisible(true), Guid("1732DAAA-83E7-48db-ABEB-CA16894BE4D4")]
    public interface ISmppCancelResponseReceivedEventArgs
    {
        uint SequenceNumber { get; }
        int Status { get; }
    }

    [ComVisible(true), Guid("F2BDB0E1-4F00-4742-9818-F90224C654D0")]
    public interface ISmppMessageReceivedEventArgs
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
        string ServiceType { get; }
        string ExtendedParameters { get; }
    }

    /// <summary>
    /// Carries the outcome of an smppQueryMessage call: the SequenceNumber ties it to the value
    /// returned by that call, and the message state and network error code are exposed as raw ints.
    /// </summary>
    [ComVisible(true), Guid("73EEB8E2-5DB2-4f00-987F-B83090026376")]
    public interface ISmppQueryResponseReceivedEventArgs
    {
        uint SequenceNumber { get; }
        string MessageID { get; }
        DateTime FinalDate { get; }
        int MessageState { get; }
        int NetworkErrorCode { get; }
    }

    /// <summary>
    /// Exposes a received PDU as command id, command status and a string payload, alongside its
    /// sequence number.
    /// </summary>
    [ComVisible(true), Guid("4a312493-99b2-4933-bf54-880805194dbe")]
    public interface ISmppRAWReceivedEventArgs
    {
        uint SequenceNumber { get; }
        int CommandID { get; }
        int CommandStatus { get; }
        string Payload { get; }
    }

    [ComVisible(true), Guid("CAAFCE2C-B640-4125-8A22-BEA32EEBC915")]
    public interface ISmppStatusReportReceivedEventArgs
    {
        string MessageID { get; }
        string Destination { get; }
        int DTON { get; }
        int DNPI { get; }
        string Originator { get; }
        int OTON { get; }
        int ONPI { get; }
        int MessageState { get; }
        int NetworkErrorCode { get; }
        string Content { get; }
        string ExtendedParameters { get; }
    }

    [ComVisible(true), Guid("AA0D75E7-0EF2-49ce-8FF7-0DB5AC228E44")]
    public interface ISmppSubmitResponseAsyncReceivedEventArgs
    {
        uint SequenceNumber { get; }
        int Status { get; }
        string MessageID { get; }
    }

    /// <summary>
    /// FromAddress and ToAddress are read-only, but CommandID, SequenceNumber and PDU also have
    /// setters, so a handler can assign them.
    /// </summary>
    [ComVisible(true), Guid("B0076E5C-34A2-4338-ACDE-C253A086D402")]
    public interface ISmppTraceProtocolCallbackArgs
    {
        string FromAddress { get; }
        string ToAddress { get; }
        uint CommandID { get; set; }
        uint SequenceNumber { get; set; }
        string PDU { get; set; }
    }

    /// <summary>
    /// No explicit values are given, so bmTransceiver is 0, bmTransmitter 1 and bmReceiver 2; COM
    /// callers pass these integers, and reordering the members would change which mode a given
    /// number selects.
    /// </summary>
    [ComVisible(true)]
    public enum smppBindModeEnum
    {
        bmTransceiver,
        bmTransmitter,
        bmReceiver
    }

    /// <summary>
    /// Delegate types for the client's .NET events; their (sender, args) shape matches the sink
    /// interface methods above.
    /// </summary>
    public delegate void smppCancelResponseReceivedEvent(object Sender, smppCancelResponseReceivedEventArgs e);

    public delegate void smppMessageReceivedEvent(object sender, smppMessageReceivedEventArgs e);

    public delegate void smppQueryResponseReceivedEvent(object Sender, smppQueryResponseReceivedEventArgs e);

    public delegate void smppRAWReceivedEvent(object sender, smppRAWReceivedEventArgs e);

    public delegate void smppStatusReportReceivedEvent(object sender, smppStatusReportReceivedEventArgs e);

    public delegate void smppSubmitResponseAsyncReceivedEvent(object sender, smppSubmitResponseAsyncReceivedEventArgs e);

    public delegate void smppTraceProtocolCallback(object Sender, smppTraceProtocolCallbackArgs e);
}
