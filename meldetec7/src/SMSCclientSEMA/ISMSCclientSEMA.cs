/*
 * Defines the COM-visible contract of the SEMA client, which covers TCP connect and disconnect,
 * session setup with an originator address and TON/NPI, and message submission. A synchronous
 * submit returns the message id and time stamp through out parameters, and an asynchronous one
 * returns an operation reference. Four events report disconnects, incoming messages, asynchronous
 * submit responses and status reports. With no InterfaceType attribute the interface is exposed to
 * COM as dual.
 */
namespace meldetec.SEMA
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("78F328A6-66DA-4a64-8772-A7B401427AAA")]
    public interface ISMSCclientSEMA
    {
        int tcpConnect(string RemoteHost, int RemotePort);
        void tcpDisconnect();
        int semaInitializeSession(string Originator, int TON, int NPI);
        int semaSubmitMessage(string Destination, string Originator, int OTON, int ONPI, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, out string MessageID, out DateTime TimeStamp);
        int semaSubmitMessageAsync(string Destination, string Originator, int OTON, int ONPI, string Content, EncodingEnum Encoding, string UserDataHeader, int Options, out uint OperationReference);
        event tcpDisconnectedEvent OnTcpDisconnected;
        event semaMessageReceivedEvent OnSemaMessageReceived;
        event semaSubmitResponseAsyncReceivedEvent OnSemaSubmitResponseAsyncReceived;
        event semaStatusReportReceivedEvent OnSemaStatusReportReceived;
        bool Connected { get; }
        int KeepAliveInterval { get; set; }
        int ResponseTimeOut { get; set; }
        bool ImmediateResponse { get; set; }
    }
}
