using System;

internal delegate void IntegerEventHandler(object sender, int value);
internal delegate void MessageReceivedHandler(object sender, string destination, string originator, string content, DataCoding coding, string userDataHeader, DateTime timeStamp, string extendedParameters);
internal delegate void SubmitResponseHandler(object sender, DateTime messageTimeStamp, string destination, int statusCode, int statusErrorCode, DateTime timeStamp);
internal delegate void Cimd2MessageHandler(object sender, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, string content, DataCoding coding, string userDataHeader, DateTime timeStamp);
internal delegate void StatusReportHandler(object sender, uint sequence, int status, string messageId, DateTime timeStamp);
internal delegate void DeliveryReportHandler(object sender, string messageId, DateTime submitTime, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, int state, int errorCode, DateTime timeStamp);
internal delegate void SessionAckHandler(object sender, uint sequence, int status, int commandId, string messageId);
internal delegate void SubmitMessageHandler(object sender, string destination, int destinationTon, int destinationNpi, string originator, int originatorTon, int originatorNpi, string content, DataCoding coding, string userDataHeader, string serviceType, string extendedParameters, ref int result);
internal delegate void ResponseHandler(object sender, uint sequence, int status, string messageId);
internal delegate void SubmitMessageExHandler(object sender, string destination, string originator, int destinationTon, int destinationNpi, string content, int encoding, int options, int protocolId, int dataCoding, string userDataHeader, string extendedParameters, ref int result);
internal delegate void ReportHandler(object sender, uint sequence, string messageId, DateTime timeStamp, int status, int errorCode);
internal delegate void AddressLookupHandler(object sender, string userId, string password, ref uint addressTon, ref uint addressNpi, ref string addressRange);
internal delegate void AckHandler(object sender, uint sequence, int status);
internal delegate void DeliveryHandler(object sender, uint sequence, int status, string messageId, DateTime timeStamp);
internal delegate void PushHandler(object sender, string destination, string originator, string content, DataCoding coding, string userDataHeader, DateTime timeStamp);
internal delegate void TimestampHandler(object sender, DateTime messageTimeStamp, string destination, string originator, int statusCode, int statusErrorCode, string extendedParameters, DateTime timeStamp);
internal delegate void NotifyHandler(object sender, uint sequence, int status, string text);
internal delegate void AlertHandler(object sender, uint sequence, int status, string text);
internal delegate void ParseHandler(object sender, string input, string extendedParameters, ref int first, ref int second, ref int third, ref string rest);

namespace meldetec
{
    using smsce;

    public delegate void tcpDisconnectedEvent(object sender, tcpDisconnectedEventArgs e);
}
