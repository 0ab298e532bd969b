/*
 * Delegate signatures for event handlers. Every delegate takes the sender first, followed by
 * message fields such as addresses with TON and NPI, content, coding, UDH, status codes and
 * timestamps. The delegates at file scope are in the global namespace and are internal to the
 * assembly. The single public one sits in meldetec and is used by ISMSCclientCIMD2.
 */
using System;

internal delegate void IntegerEventHandler(object sender, int reason);
internal delegate void MessageReceivedHandler(object sender, string destination, string originator, string content, DataCoding coding, string userDataHeader, DateTime timeStamp, string extendedParameters);
internal delegate void SubmitResponseHandler(object sender, DateTime messageTimeStamp, string destination, int statusCode, int statusErrorCode, DateTime timeStamp);
internal delegate void Cimd2MessageHandler(object sender, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, string content, DataCoding coding, string userDataHeader, DateTime timeStamp);
internal delegate void StatusReportHandler(object sender, uint sequence, int status, string messageId, DateTime timeStamp);
internal delegate void DeliveryReportHandler(object sender, string messageId, DateTime submitTime, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, int state, int errorCode, DateTime timeStamp);
internal delegate void SessionAckHandler(object sender, uint sequence, int commandId, int commandStatus, string payload);
/// <summary>
/// Because result is a ref parameter, the handler can pass a value back; the code raising the event
/// reads it after the call returns.
/// </summary>
internal delegate void SubmitMessageHandler(object sender, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, string content, DataCoding coding, string userDataHeader, string serviceType, string extendedParameters, ref int result);
internal delegate void ResponseHandler(object sender, uint sequence, int status, string messageId);
/// <summary>
/// Like SubmitMessageHandler, this delegate returns a value to the raiser through ref result.
/// </summary>
internal delegate void SubmitMessageExHandler(object sender, string messageId, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, int messageState, int networkErrorCode, string content, string extendedParameters, ref int result);
internal delegate void ReportHandler(object sender, uint sequence, string messageId, DateTime finalDate, int messageState, int errorCode);
/// <summary>
/// commandId, sequence and pdu are ref parameters, so a handler can replace them before the raiser
/// goes on.
/// </summary>
internal delegate void AddressLookupHandler(object sender, string fromAddress, string toAddress, ref uint commandId, ref uint sequence, ref string pdu);
internal delegate void AckHandler(object sender, uint sequence, int status);
internal delegate void DeliveryHandler(object sender, uint transactionNumber, int status, string systemMessage, DateTime timeStamp);
internal delegate void PushHandler(object sender, string destination, string originator, string content, DataCoding coding, string userDataHeader, DateTime timeStamp);
internal delegate void TimestampHandler(object sender, DateTime deliveryTimeStamp, string destination, string originator, int deliveryStatus, int reasonCode, string content, DateTime timeStamp);
internal delegate void NotifyHandler(object sender, uint transactionNumber, int errorCode, string systemMessage);
internal delegate void AlertHandler(object sender, uint transactionNumber, int errorCode, string systemMessage);
/// <summary>
/// Like AddressLookupHandler, a handler can rewrite the transaction number, operation, operation
/// type and PDU through ref.
/// </summary>
internal delegate void ParseHandler(object sender, string fromAddress, string toAddress, ref int transactionNumber, ref int operation, ref int operationType, ref string pdu);

namespace meldetec
{
    using smsce;

    /// <summary>
    /// ISMSCclientCIMD2.OnTcpDisconnected uses this delegate, passing a tcpDisconnectedEventArgs.
    /// </summary>
    public delegate void tcpDisconnectedEvent(object sender, tcpDisconnectedEventArgs e);
}
