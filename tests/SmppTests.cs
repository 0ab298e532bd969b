using System;
using System.Collections.Concurrent;
using System.Linq;
using meldetec;
using meldetec.SMPP;
using Xunit;

public class SmppTests : IDisposable
{
    readonly Smsc smsc = new Smsc("smpp", "--user", "esme", "--password", "secret");
    readonly SMSCclientSMPP client = new SMSCclientSMPP();

    public void Dispose()
    {
        client.tcpDisconnect();
        smsc.Dispose();
    }

    void Bind(smppBindModeEnum mode = smppBindModeEnum.bmTransceiver)
    {
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port, ""));
        // 0x34 is the SMPP 3.4 interface version.
        Assert.Equal(0, client.smppInitializeSessionEx("esme", "secret", 1, 1, "", mode, 0x34, ""));
    }

    int Submit(string destination, string text, int options, out string id) =>
        client.smppSubmitMessage(destination, 1, 1, "1000", 1, 1, text, EncodingEnum.et7BitText, "", options, out id);

    [Fact]
    public void SessionBindsAndEnds()
    {
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port, ""));
        Assert.True(client.Connected);
        // This call binds as transmitter.
        Assert.Equal(0, client.smppInitializeSession("esme", "secret", 0, 0, ""));
        smsc.WaitFor("in bind_transmitter", "\"system_id\":\"esme\"");
        Assert.Equal(0, client.smppFinalizeSession());
        smsc.WaitFor("in unbind");
        client.tcpDisconnect();
        Assert.False(client.Connected);

        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port, ""));
        // Extended parameters are key=value lines; smpp.sequence-number sets the first sequence,
        // seen as seq=500 on the bind.
        Assert.Equal(0, client.smppInitializeSessionEx("esme", "secret", 1, 1, "", smppBindModeEnum.bmReceiver, 0x34,
            "smpp.address-range=123\nsmpp.sequence-number=500\nsmpp.smsc-encoding=iso-8859-1\nsmpp.7bit-packing=0"));
        smsc.WaitFor("in bind_receiver seq=500");
    }

    [Fact]
    public void WrongPasswordAndBadParametersAreRefused()
    {
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port, ""));
        // A failed bind returns the SMSC's SMPP status, here 0x0E (invalid password).
        Assert.Equal(0x0E, client.smppInitializeSessionEx("esme", "wrong", 1, 1, "", smppBindModeEnum.bmTransceiver, 0x34, ""));
        // A parameter line without '=' is refused with -5.
        Assert.Equal(-5, client.smppInitializeSessionEx("esme", "secret", 1, 1, "", smppBindModeEnum.bmTransceiver, 0x34, "no equals sign"));
        // A client that never connected returns -1.
        Assert.Equal(-1, new SMSCclientSMPP().smppInitializeSession("esme", "secret", 0, 0, ""));
    }

    [Fact]
    public void SubmissionsGetMessageIds()
    {
        Bind(smppBindModeEnum.bmTransmitter);
        Assert.Equal(0, Submit("2000", "hello", 0, out string first));
        Assert.Equal(0, client.smppSubmitMessageEx("2001", 1, 1, "1000", 1, 1, "hi", EncodingEnum.et7BitText, "", 0,
            DateTime.MinValue, DateTime.MinValue, "", 0, "", out string second));
        // Destinations joined by ';' go out as one submit_multi.
        Assert.Equal(0, Submit("2000;2001", "to both", 0, out string multi));
        smsc.WaitFor("in submit_multi", "\"dest_address\":[\"2000\",\"2001\"]");
        Assert.Equal(0, client.smppSubmitData("2000", 1, 1, "1000", 1, 1, "", 0, "", "", out string data));
        smsc.WaitFor("in data_sm");
        // All four ids are non-empty and distinct.
        Assert.Equal(4, new[] { first, second, multi, data }.Where(id => id != "").Distinct().Count());
        // 0x0B is the SMPP status for an invalid destination; the id stays empty.
        Assert.Equal(0x0B, Submit("", "nowhere", 0, out string none));
        Assert.Equal("", none);
    }

    [Fact]
    public void TrialModeRemindsWithinTwelveMessagesButNeverTwiceInARow()
    {
        Bind(smppBindModeEnum.bmTransmitter);
        var kept = new bool[12];
        for (int i = 0; i < kept.Length; i++)
            Submit("2000", "text" + i, 0, out string _);
        Wait.Until(() => smsc.Count("in submit_sm") == kept.Length);
        for (int i = 0; i < kept.Length; i++)
            kept[i] = smsc.Count("in submit_sm", "\"text" + i + "\"") == 1;
        // At least one of twelve is replaced, and never two in a row.
        Assert.Contains(false, kept);
        for (int i = 1; i < kept.Length; i++)
            Assert.True(kept[i - 1] || kept[i]);
    }

    [Fact]
    public void AsyncSubmissionReportsItsSequenceNumber()
    {
        var responses = new ConcurrentQueue<smppSubmitResponseAsyncReceivedEventArgs>();
        client.OnSmppSubmitResponseAsyncReceived += (s, e) => responses.Enqueue(e);
        Bind();
        Assert.Equal(0, client.smppSubmitMessageAsync("2000", 1, 1, "1000", 1, 1, "later", EncodingEnum.et7BitText, "", 0,
            DateTime.MinValue, DateTime.MinValue, "", 0, "", out uint sequence));
        Wait.Until(() => responses.Count == 1);
        Assert.True(responses.TryPeek(out var response));
        // The async call's out sequence number identifies its response event.
        Assert.Equal(sequence, response.SequenceNumber);
        Assert.Equal(0, response.Status);
        Assert.NotEqual("", response.MessageID);
    }

    [Fact]
    public void QueryAndCancelAnswerForKnownAndUnknownIds()
    {
        var queries = new ConcurrentQueue<smppQueryResponseReceivedEventArgs>();
        var cancels = new ConcurrentQueue<smppCancelResponseReceivedEventArgs>();
        client.OnSmppQueryResponseReceived += (s, e) => queries.Enqueue(e);
        client.OnSmppCancelResponseReceived += (s, e) => cancels.Enqueue(e);
        Bind(smppBindModeEnum.bmTransmitter);
        Submit("2000", "hello", 0, out string id);
        Assert.Equal(0, client.smppQueryMessage(id, out uint querySequence));
        Wait.Until(() => queries.Count == 1);
        queries.TryPeek(out var query);
        Assert.Equal(querySequence, query.SequenceNumber);
        Assert.Equal(id, query.MessageID);
        // In SMPP, message_state 2 means delivered.
        Assert.Equal(2, query.MessageState);
        Assert.Equal(0, client.smppCancelMessage(id, out uint cancelSequence));
        Assert.Equal(0, client.smppCancelMessage("nope", out uint unknownSequence));
        Wait.Until(() => cancels.Count == 2);
        var answers = cancels.ToArray();
        Assert.Equal(0, answers.Single(a => a.SequenceNumber == cancelSequence).Status);
        // 0x11 is the SMPP status for a failed cancel.
        Assert.Equal(0x11, answers.Single(a => a.SequenceNumber == unknownSequence).Status);
        Assert.Equal(0, client.smppQueryMessage("nope", out uint unknownQuery));
        // A query for an unknown id still raises a response event.
        Wait.Until(() => queries.Any(q => q.SequenceNumber == unknownQuery));
    }

    [Fact]
    public void IncomingMessagesAndReceiptsRaiseEvents()
    {
        var messages = new ConcurrentQueue<smppMessageReceivedEventArgs>();
        var reports = new ConcurrentQueue<smppStatusReportReceivedEventArgs>();
        // The status set in the handler goes back in deliver_sm_resp: 0x45 is the status=69
        // awaited below.
        client.OnSmppMessageReceived += (s, e) => { messages.Enqueue(e); e.CommandStatus = 0x45; };
        client.OnSmppStatusReportReceived += (s, e) => reports.Enqueue(e);
        Bind();
        Assert.Equal(0, Submit("2000", "ping", (int)SubmitOptionEnum.soRequestStatusReport, out string id));
        Wait.Until(() => messages.Count == 1 && reports.Count == 1);
        messages.TryPeek(out var message);
        Assert.Equal("2000", message.Originator);
        Assert.Equal("1000", message.Destination);
        smsc.WaitFor("in deliver_sm_resp", "status=69");
        reports.TryPeek(out var report);
        Assert.Equal(id, report.MessageID);
        // The report handler sets no status, so its deliver_sm_resp carries 0.
        smsc.WaitFor("in deliver_sm_resp", "status=0");
        // The trial reminder may replace a text on the way out and another on the way in: four in a row keep one.
        for (int i = 0; i < 4; i++)
            client.smppSubmitMessage("2000", 1, 1, "1000", 1, 1, "ol\u00e1", EncodingEnum.etISO88591, "", 0, out string _);
        Wait.Until(() => messages.Count == 5);
        Assert.Contains(messages, m => m.Content == "ol\u00e1");
    }

    [Fact]
    public void ImmediateResponseAcknowledgesBeforeTheEvent()
    {
        client.ImmediateResponse = true;
        string seenBefore = null;
        // With ImmediateResponse the deliver_sm_resp is already out when the event runs; otherwise
        // WaitFor throws and seenBefore stays null.
        client.OnSmppMessageReceived += (s, e) => seenBefore = smsc.WaitFor("in deliver_sm_resp");
        Bind();
        Submit("2000", "ping", 0, out string _);
        Wait.Until(() => seenBefore != null);
    }

    [Fact]
    public void RawPdusGoOutAndUninterpretedOnesComeIn()
    {
        var raw = new ConcurrentQueue<smppRAWReceivedEventArgs>();
        client.OnSmppRAWReceived += (s, e) => raw.Enqueue(e);
        Bind();
        uint sequence = 77;
        // 0x15 is enquire_link; the given sequence number 77 is used as is.
        Assert.Equal(0, client.smppSendRAW(0x15, 0, "", ref sequence));
        smsc.WaitFor("in enquire_link seq=77");
        // An unknown command id comes back as generic_nack (0x80000000) with status 3 through the
        // raw event.
        Assert.Equal(0, client.smppSendRAW(0x7777, 0, "00", ref sequence));
        Wait.Until(() => raw.Count == 1);
        raw.TryPeek(out var nack);
        Assert.Equal(unchecked((int)0x80000000), nack.CommandID);
        Assert.Equal(3, nack.CommandStatus);
    }

    [Fact]
    public void TraceSeesAndRewritesEveryPdu()
    {
        var trace = new ConcurrentQueue<string>();
        client.OnSmppTraceProtocol += (s, e) =>
        {
            trace.Enqueue(e.FromAddress + ">" + e.ToAddress + " " + e.CommandID.ToString("x"));
            // Command 4 is submit_sm; the PDU text holds the short message as upper-case hex.
            if (e.CommandID == 4)
                e.PDU = e.PDU.Replace(BinaryText("original"), BinaryText("replaced"));
        };
        Bind(smppBindModeEnum.bmTransmitter);
        Submit("2000", "original", 0, out string _);
        // Sent twice because the trial reminder may replace one.
        Submit("2000", "original", 0, out string _);
        smsc.WaitFor("in submit_sm", "replaced");
        string local = "127.0.0.1:" + smsc.Port;
        Assert.Contains(trace, t => t.EndsWith(local + " 4"));
        Assert.Contains(trace, t => t.StartsWith(local + ">") && t.EndsWith(" 80000004"));
    }

    static string BinaryText(string text) => string.Concat(text.Select(c => ((int)c).ToString("X2")));

    [Fact]
    public void KeepAliveAndDisconnects()
    {
        var disconnects = new ConcurrentQueue<int>();
        client.OnTcpDisconnected += (s, e) => disconnects.Enqueue(e.Reason);
        client.KeepAliveInterval = 1;
        client.ResponseTimeOut = 1;
        Bind();
        smsc.WaitFor("in enquire_link");
        smsc.Pause();
        Assert.Equal(-2, Submit("2000", "lost", 0, out string _));
        Wait.Until(() => disconnects.Count == 1 && !client.Connected);
    }

    [Fact]
    public void ClosingSmscRaisesDisconnect()
    {
        var disconnects = new ConcurrentQueue<int>();
        client.OnTcpDisconnected += (s, e) => disconnects.Enqueue(e.Reason);
        Bind();
        smsc.Dispose();
        Wait.Until(() => disconnects.Count == 1);
        // After a disconnect, submitting returns -1, as on a client never connected.
        Assert.Equal(-1, Submit("2000", "gone", 0, out string _));
    }
}
