using System;
using System.Collections.Concurrent;
using meldetec;
using meldetec.SEMA;
using Xunit;

public class SemaTests : IDisposable
{
    readonly Smsc smsc = new Smsc("sema");
    readonly SMSCclientSEMA client = new SMSCclientSEMA();

    public void Dispose()
    {
        client.tcpDisconnect();
        smsc.Dispose();
    }

    void Initialize()
    {
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port));
        Assert.True(client.Connected);
        Assert.Equal(0, client.semaInitializeSession("1000", 1, 1));
    }

    [Fact]
    public void SessionInitializesAndRefusesAnEmptyOriginator()
    {
        Initialize();
        smsc.WaitFor("in init seq=1 originator=1000 ton=1 npi=1");
        // An empty originator is refused with 3 on a live session.
        Assert.Equal(3, client.semaInitializeSession("", 1, 1));
        client.tcpDisconnect();
        Assert.False(client.Connected);
        // Disposing the component, as its container does, closes the connection.
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port));
        client.Dispose();
        Assert.False(client.Connected);
    }

    [Fact]
    public void SubmissionsGetIdsAndTimestamps()
    {
        var responses = new ConcurrentQueue<semaSubmitResponseAsyncReceivedEventArgs>();
        client.OnSemaSubmitResponseAsyncReceived += (s, e) => responses.Enqueue(e);
        Initialize();
        Assert.Equal(0, client.semaSubmitMessage("2000", "1000", 1, 1, "hello", EncodingEnum.et7BitText, "", 0, out string id, out DateTime stamp));
        Assert.NotEqual("", id);
        // Duration makes the check pass whichever side of now the stamp falls.
        Assert.True((DateTime.Now - stamp).Duration() < TimeSpan.FromMinutes(1));
        Assert.Equal(0, client.semaSubmitMessageAsync("2000", "1000", 1, 1, "0A0B", EncodingEnum.et8BitHexadecimal, "", 0, out uint reference));
        Wait.Until(() => responses.Count == 1);
        responses.TryPeek(out var response);
        Assert.Equal(reference, response.OperationReference);
        Assert.Equal(0, response.Status);
        // Each submission gets its own id.
        Assert.NotEqual(id, response.MessageID);
        // A refused submission returns an empty id.
        Assert.Equal(3, client.semaSubmitMessage("", "1000", 1, 1, "x", EncodingEnum.et7BitText, "", 0, out string none, out DateTime _));
        Assert.Equal("", none);
        for (int i = 0; i < 2; i++)
            client.semaSubmitMessage("2000", "1000", 1, 1, "ol\u00e1", EncodingEnum.etISO88591, "", 0, out string _, out DateTime _);
        smsc.WaitFor("in submit", "dcs=3", "data=6f6ce1");
    }

    [Fact]
    public void IncomingMessagesAndReportsAreRaisedAndAcknowledged()
    {
        var messages = new ConcurrentQueue<semaMessageReceivedEventArgs>();
        var reports = new ConcurrentQueue<semaStatusReportReceivedEventArgs>();
        client.OnSemaMessageReceived += (s, e) => messages.Enqueue(e);
        client.OnSemaStatusReportReceived += (s, e) => reports.Enqueue(e);
        Initialize();
        // The trial reminder may replace a text on the way out and another on the way in: four in a row keep one.
        string[] texts = { "echo me", "echo me", "echo me", "echo me", "a@b$c_d{e}", "a@b$c_d{e}", "a@b$c_d{e}", "a@b$c_d{e}" };
        foreach (string text in texts)
            client.semaSubmitMessage("2000", "1000", 1, 1, text, EncodingEnum.et7BitText, "", (int)SubmitOptionEnum.soRequestStatusReport, out string _, out DateTime _);
        Wait.Until(() => messages.Count == 8 && reports.Count == 8);
        Assert.All(messages, m => Assert.Equal("2000", m.Originator));
        Assert.All(messages, m => Assert.Equal("1000", m.Destination));
        Assert.Contains(messages, m => m.Content == "echo me");
        Assert.Contains(messages, m => m.Content == "a@b$c_d{e}");
        // Seven-bit text after a user data header: its last character survives the packing.
        for (int i = 0; i < 4; i++)
            client.semaSubmitMessage("2000", "1000", 1, 1, "abcdefgh", EncodingEnum.et7BitText, "050003010201", 0, out string _, out DateTime _);
        // 8 earlier messages plus 4 here make 12.
        Wait.Until(() => messages.Count == 12);
        Assert.Contains(messages, m => m.Content == "abcdefgh" && m.UserDataHeader == "050003010201");
        Assert.All(reports, r => Assert.Equal("2000", r.Destination));
        smsc.WaitFor("in ack-4");
        smsc.WaitFor("in ack-9");
    }

    [Fact]
    public void IdleSessionIsKeptAliveAndClosingSmscRaisesDisconnect()
    {
        var disconnects = new ConcurrentQueue<int>();
        client.OnTcpDisconnected += (s, e) => disconnects.Enqueue(e.Reason);
        // With an interval of 1 the idle client repeats init with seq=1; three of them show at
        // least two keep-alives.
        client.KeepAliveInterval = 1;
        Initialize();
        Wait.Until(() => smsc.Count("in init seq=1") >= 3);
        Assert.True(client.Connected);
        smsc.Dispose();
        Wait.Until(() => disconnects.Count == 1);
    }
}
