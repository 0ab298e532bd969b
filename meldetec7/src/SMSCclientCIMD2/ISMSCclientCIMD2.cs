/*
 * COM-visible contract for a client that connects over TCP, opens a session with a user ID and
 * password, submits messages, and raises events for disconnection, received messages and status
 * reports. The methods report results as int codes, and each submit also returns a timestamp
 * through an out parameter.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using meldetec;
namespace meldetec.CIMD2
{
    [ComVisible(true), Guid("052C0A70-E8EA-4fea-8964-1FF27A5BEF3D")]
    public interface ISMSCclientCIMD2
    {
        int tcpConnect (string RemoteHost, int RemotePort);
        void tcpDisconnect();
        int cimd2InitializeSession(string UserID, string Password);
        int cimd2SubmitMessage(string Destination, string Originator, string Content, meldetec.EncodingEnum Encoding, string UserDataHeader, int Options, string ExtendedParameters, out DateTime TimeStamp);
        /// <summary>
        /// Takes the same arguments as cimd2SubmitMessage, plus TariffClass and ServiceDescription.
        /// </summary>
        int cimd2SubmitMessageEx(string Destination, string Originator, string Content, meldetec.EncodingEnum Encoding, string UserDataHeader, int Options, string TariffClass, string ServiceDescription, string ExtendedParameters, out DateTime TimeStamp);
        event tcpDisconnectedEvent OnTcpDisconnected;
        event cimd2MessageReceivedEvent OnCimd2MessageReceived;
        event cimd2StatusReportReceivedEvent OnCimd2StatusReportReceived;
        bool Connected
        {
            get;
        }
        int KeepAliveInterval
        {
            get;
            set;
        }
        int ResponseTimeOut
        {
            get;
            set;
        }
        bool ImmediateResponse
        {
            get;
            set;
        }
    }
}
