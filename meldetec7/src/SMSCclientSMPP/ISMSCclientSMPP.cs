/*
 * Defines the COM-visible contract of the SMPP client: TCP connect and disconnect, session setup
 * and teardown, several submit variants, and query and cancel by message id. Each operation
 * returns an int, and its results come back through out parameters. Synchronous submits return a
 * MessageID. The asynchronous submit, query and cancel return a SequenceNumber, and their outcomes
 * are reported through the events. Settings such as keep-alive interval, response timeout and
 * throttle rate are plain properties.
 */
namespace meldetec.SMPP
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("4608601F-1996-4005-9064-71C15D9E39BF")]
    public interface ISMSCclientSMPP
    {
        /// <summary>
        /// DefaultParameterValue records an empty string as the default for ExtendedParameters in
        /// the metadata, so late-bound COM callers can pass just host and port.
        /// </summary>
        int tcpConnect(string RemoteHost, int RemotePort, [DefaultParameterValue("")] string ExtendedParameters);
        void tcpDisconnect();
        int smppInitializeSession(string SystemID, string Password, int TON, int NPI, string SystemType);
        /// <summary>
        /// Extends the basic initialization with an explicit bind mode from smppBindModeEnum, a
        /// protocol version and extended parameters.
        /// </summary>
        int smppInitializeSessionEx(string SystemID, string Password, int TON, int NPI, string SystemType, smppBindModeEnum BindMode, int ProtocolVersion, string ExtendedParameters);
        int smppFinalizeSession();
        int smppSubmitMessage(string Destination, int DTON, int DNPI, string Originator, int OTON, int ONPI, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, out string MessageID);
        int smppSubmitMessageEx(string Destination, int DTON, int DNPI, string Originator, int OTON, int ONPI, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, DateTime DeliveryTime, DateTime ValidityPeriod, string ServiceType, int ProtocolID, string ExtendedParameters, out string MessageID);
        /// <summary>
        /// Takes the same arguments as the Ex submit, but it hands back a uint SequenceNumber
        /// instead of a MessageID.
        /// </summary>
        int smppSubmitMessageAsync(string Destination, int DTON, int DNPI, string Originator, int OTON, int ONPI, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, DateTime DeliveryTime, DateTime ValidityPeriod, string ServiceType, int ProtocolID, string ExtendedParameters, out uint SequenceNumber);
        int smppSubmitData(string Destination, int DTON, int DNPI, string Originator, int OTON, int ONPI, string Data, int Options, string ServiceType, string ExtendedParameters, out string MessageID);
        int smppQueryMessage(string MessageID, out uint SequenceNumber);
        int smppCancelMessage(string MessageID, out uint SequenceNumber);
        event tcpDisconnectedEvent OnTcpDisconnected;
        event smppMessageReceivedEvent OnSmppMessageReceived;
        event smppSubmitResponseAsyncReceivedEvent OnSmppSubmitResponseAsyncReceived;
        event smppStatusReportReceivedEvent OnSmppStatusReportReceived;
        event smppQueryResponseReceivedEvent OnSmppQueryResponseReceived;
        event smppCancelResponseReceivedEvent OnSmppCancelResponseReceived;
        event smppTraceProtocolCallback OnSmppTraceProtocol;

        bool Connected { get; }
        int KeepAliveInterval { get; set; }
        int ResponseTimeOut { get; set; }
        bool ImmediateResponse { get; set; }
        int ThrottleRate { get; set; }
    }
}
