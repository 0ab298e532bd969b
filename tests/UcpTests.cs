using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using meldetec;
using meldetec.UCP;
using Xunit;

public class UcpTests : IDisposable
{
    readonly int inboundPort = FreePort();
    readonly Smsc smsc;
    readonly SMSCclientUCP client = new SMSCclientUCP();
    readonly ConcurrentQueue<ucpMessageReceivedEventArgs> messages = new ConcurrentQueue<ucpMessageReceivedEventArgs>();
    readonly ConcurrentQueue<ucpStatusReportReceivedEventArgs> reports = new ConcurrentQueue<ucpStatusReportReceivedEventArgs>();

    public UcpTests()
    {
        smsc = new Smsc("ucp", "--user", "1000", "--password", "secret", "--inbound", "127.0.0.1:" + inboundPort);
        client.OnUcpMessageReceived += (s, e) => messages.Enqueue(e);
        client.OnUcpStatusReportReceived += (s, e) => reports.Enqueue(e);
    }

    public void Dispose()
    {
        client.ucpFinalizeInbound();
        client.tcpDisconnect();
        smsc.Dispose();
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    void Login()
    {
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port, ""));
        // With false, as in the test without inbound, deliveries come over this same session.
        Assert.Equal(0, client.ucpInitializeSession("1000", 1, 1, "secret", true, ""));
    }

    int Submit(string destination, string text, int options, out string systemMessage, out DateTime stamp) =>
        client.ucpSubmitMessage(destination, "1000", text, EncodingEnum.et7BitText, "", options, out systemMessage, out stamp);

    [Fact]
    public void SessionLogsInOrGivesTheNackErrorCode()
    {
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port, ""));
        Assert.True(client.Connected);
        // A refused login returns the NACK's error code, here 7; the session can then log in
        // again.
        Assert.Equal(7, client.ucpInitializeSession("1000", 1, 1, "wrong", true, ""));
        Assert.Equal(0, client.ucpInitializeSession("1000", 1, 1, "secret", true, ""));
        // The accepted login is an operation 60 from 1000.
        smsc.WaitFor("/O/60/1000/1/1/1/736563726574//0100/");
        client.tcpDisconnect();
        Assert.False(client.Connected);
    }

    [Fact]
    public void SubmissionsGetTheAckOrTheNack()
    {
        var responses = new ConcurrentQueue<ucpSubmitResponseAsyncReceivedEventArgs>();
        client.OnUcpSubmitResponseAsyncReceived += (s, e) => responses.Enqueue(e);
        Login();
        Assert.Equal(0, Submit("2000", "hello", 0, out string message, out DateTime stamp));
        // The system message begins with the destination and a colon.
        Assert.StartsWith("2000:", message);
        Assert.True((DateTime.Now - stamp).Duration() < TimeSpan.FromMinutes(1));
        var when = new DateTime(2030, 5, 6, 7, 8, 0);
        for (int i = 0; i < 2; i++)
            Assert.Equal(0, client.ucpSubmitMessageEx("2001", "1000", "0A0B", EncodingEnum.et8BitHexadecimal, "", (int)(SubmitOptionEnum.soRequestStatusReport |
                SubmitOptionEnum.soDeliveryTimeAbsolute | SubmitOptionEnum.soValidityPeriodAbsolute), when, when.AddDays(1), "", out string _, out DateTime _));
        // Absolute times are ddMMyyHHmm: 6 May 2030 07:08 gives 0605300708, a day later
        // 0705300708; 2 octets of data give 16 bits.
        smsc.WaitFor("/O/51/2001/1000/", "/1//3/", "/1/0605300708/0705300708/", "/4/16/0A0B/");
        Assert.Equal(0, client.ucpSubmitMessageAsync("2000", "1000", "later", EncodingEnum.et7BitText, "", 0, DateTime.MinValue, DateTime.MinValue, "", out int transaction));
        Wait.Until(() => responses.Count == 1);
        responses.TryPeek(out var response);
        // The async call's transaction number identifies its response event.
        Assert.Equal((uint)transaction, response.TransactionNumber);
        Assert.Equal(0, response.Status);
        // An empty destination gets NACK 6 with "AdC invalid" as system message.
        Assert.Equal(6, Submit("", "nowhere", 0, out string refusal, out DateTime _));
        Assert.Equal("AdC invalid", refusal);
    }

    [Fact]
    public void QueryAndDeleteAnswerForKnownAndUnknownMessages()
    {
        var queries = new ConcurrentQueue<ucpQueryResponseReceivedEventArgs>();
        var deletes = new ConcurrentQueue<ucpDeleteResponseReceivedEventArgs>();
        client.OnUcpQueryResponseReceived += (s, e) => queries.Enqueue(e);
        client.OnUcpDeleteResponseReceived += (s, e) => deletes.Enqueue(e);
        Login();
        Submit("2000", "hello", 0, out string _, out DateTime stamp);
        Assert.Equal(0, client.ucpQueryMessage("2000", "1000", out uint known));
        Assert.Equal(0, client.ucpQueryMessage("3000", "1000", out uint unknown));
        Wait.Until(() => queries.Count == 2);
        Assert.Contains(queries, q => q.TransactionNumber == known && q.ErrorCode == 0 && q.SystemMessage.StartsWith("2000:"));
        Assert.Contains(queries, q => q.TransactionNumber == unknown && q.ErrorCode == 4);
        Assert.Equal(0, client.ucpDeleteMessage("2000", "1000", stamp, out uint deleted));
        Wait.Until(() => deletes.Count == 1);
        // Deleting the same message again is answered with error 4.
        client.ucpDeleteMessage("2000", "1000", stamp, out uint again);
        Wait.Until(() => deletes.Count == 2);
        Assert.Contains(deletes, d => d.TransactionNumber == deleted && d.ErrorCode == 0);
        Assert.Contains(deletes, d => d.TransactionNumber == again && d.ErrorCode == 4);
    }

    [Fact]
    public void DeliveriesComeOverTheSessionWithoutInbound()
    {
        using (var plain = new Smsc("ucp"))
        {
            Assert.Equal(0, client.tcpConnect("127.0.0.1", plain.Port, ""));
            Assert.Equal(0, client.ucpInitializeSession("1000", 1, 1, "", false, ""));
            Submit("2000", "ping", (int)SubmitOptionEnum.soRequestStatusReport, out string _, out DateTime _);
            Wait.Until(() => messages.Count == 1 && reports.Count == 1);
            // The client acknowledges the delivery with a positive response to operation 53 on the
            // session.
            plain.WaitFor("/R/53/A//1000:");
        }
    }

    [Fact]
    public void DeliveriesAndNotificationsComeOverTheInboundConnection()
    {
        Login();
        Assert.Equal(0, client.ucpInitializeInbound("127.0.0.1", inboundPort));
        Submit("2000", "ping", (int)SubmitOptionEnum.soRequestStatusReport, out string _, out DateTime _);
        Wait.Until(() => messages.Count == 1 && reports.Count == 1);
        messages.TryPeek(out var message);
        Assert.Equal("1000", message.Destination);
        Assert.Equal("2000", message.Originator);
        reports.TryPeek(out var report);
        Assert.Equal("2000", report.Destination);
        Assert.Equal(0, report.DeliveryStatus);
        Assert.Equal("Message for 2000 delivered", report.Content);
        // Delivery (52) and notification (53) are both acknowledged positively over the inbound
        // connection.
        smsc.WaitFor("/R/52/A//1000:");
        smsc.WaitFor("/R/53/A//1000:");
        client.ucpFinalizeInbound();
        // After ucpFinalizeInbound nothing listens on the port, so connecting throws.
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", inboundPort));
    }

    [Fact]
    public void KeepAliveTraceAndDisconnect()
    {
        var disconnects = new ConcurrentQueue<int>();
        client.OnTcpDisconnected += (s, e) => disconnects.Enqueue(e.Reason);
        var trace = new ConcurrentQueue<string>();
        client.OnUcpTraceProtocol += (s, e) =>
        {
            trace.Enqueue(e.FromAddress + " " + e.Operation + "/" + e.OperationType);
            // Operation 51 type 0 is the outgoing submit; changing PDU changes what is sent.
            if (e.Operation == 51 && e.OperationType == 0)
                e.PDU = e.PDU.Replace("/6F726967696E616C/", "/7265706C61636564/");
        };
        client.KeepAliveInterval = 1;
        Login();
        smsc.WaitFor("/O/31/1000/0539/");
        // The new keep-alive operation takes effect for the next keep-alive, shown as operation
        // 01.
        client.KeepAliveOperation = ucpKeepAliveOperationEnum.aoPhantomCallInput;
        smsc.WaitFor("/O/01//1000//3//");
        Submit("2000", "original", 0, out string _, out DateTime _);
        // Sent twice because the trial reminder may replace one.
        Submit("2000", "original", 0, out string _, out DateTime _);
        smsc.WaitFor("/O/51/", "/7265706C61636564/");
        Assert.Contains("127.0.0.1:" + smsc.Port + " 51/1", trace);
        smsc.Dispose();
        Wait.Until(() => disconnects.Count == 1);
    }
}
