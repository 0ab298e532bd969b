using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using meldetec;
using meldetec.CIMD2;
using Xunit;

/// <summary>
/// Each test gets a fresh fake SMSC and client. Dispose closes the client before the SMSC.
/// </summary>
public class Cimd2Tests : IDisposable
{
    readonly Smsc smsc = new Smsc("cimd2", "--user", "esme", "--password", "secret");
    readonly SMSCclientCIMD2 client = new SMSCclientCIMD2();

    public void Dispose()
    {
        client.tcpDisconnect();
        smsc.Dispose();
    }

    void Login()
    {
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port));
        Assert.True(client.Connected);
        Assert.Equal(0, client.cimd2InitializeSession("esme", "secret"));
    }

    [Fact]
    public void LoginSucceedsOrGivesTheSmscErrorCode()
    {
        Assert.Equal(0, client.tcpConnect("127.0.0.1", smsc.Port));
        // A rejected login returns the SMSC's error code and leaves the connection usable for a
        // retry.
        Assert.Equal(100, client.cimd2InitializeSession("esme", "wrong"));
        Assert.Equal(0, client.cimd2InitializeSession("esme", "secret"));
        smsc.WaitFor("in 01:003 010:esme 011:secret");
        client.tcpDisconnect();
        Assert.False(client.Connected);
    }

    [Fact]
    public void SubmissionsReachTheSmscAsGivenAndGetTimestamps()
    {
        Login();
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(0, client.cimd2SubmitMessage("2000", "1000", "hello", EncodingEnum.et7BitText, "", 0, "", out DateTime stamp));
            Assert.True((DateTime.Now - stamp).Duration() < TimeSpan.FromMinutes(1));
        }
        smsc.WaitFor("in 03:", "021:2000", "023:1000", "033:hello");
        // Two copies of each submission, so WaitFor can find one even if the other reaches the
        // SMSC changed, as the reminder note in the next test describes.
        client.cimd2SubmitMessageEx("2000", "1000", "0A0B", EncodingEnum.et8BitHexadecimal, "", 0, "7", "news", "", out DateTime _);
        client.cimd2SubmitMessageEx("2000", "1000", "0A0B", EncodingEnum.et8BitHexadecimal, "", 0, "7", "news", "", out DateTime _);
        smsc.WaitFor("in 03:", "030:4", "034:0A0B", "064:7", "065:news");
        client.cimd2SubmitMessage("2000", "1000", "\u0416", EncodingEnum.etUCS2Text, "", 0, "", out DateTime _);
        client.cimd2SubmitMessage("2000", "1000", "\u0416", EncodingEnum.etUCS2Text, "", 0, "", out DateTime _);
        smsc.WaitFor("in 03:", "030:8", "034:0416");
        client.cimd2SubmitMessage("2000", "1000", "ol\u00e1", EncodingEnum.etISO88591, "", 0, "", out DateTime _);
        client.cimd2SubmitMessage("2000", "1000", "ol\u00e1", EncodingEnum.etISO88591, "", 0, "", out DateTime _);
        // ISO-8859-1 gives one byte per character: o, l and á become 6F, 6C and E1.
        smsc.WaitFor("in 03:", "030:3", "034:6F6CE1");
        // A rejected submission returns the error code and leaves the timestamp at
        // DateTime.MinValue.
        Assert.Equal(300, client.cimd2SubmitMessage("", "1000", "x", EncodingEnum.et7BitText, "", 0, "", out DateTime none));
        Assert.Equal(DateTime.MinValue, none);
    }

    [Fact]
    public void IncomingMessagesAndReportsAreRaisedAndAcknowledged()
    {
        var messages = new ConcurrentQueue<cimd2MessageReceivedEventArgs>();
        var reports = new ConcurrentQueue<cimd2StatusReportReceivedEventArgs>();
        client.OnCimd2MessageReceived += (s, e) => messages.Enqueue(e);
        client.OnCimd2StatusReportReceived += (s, e) => reports.Enqueue(e);
        Login();
        // The trial reminder may replace a text on the way out and another on the way in: four in a row keep one.
        for (int i = 0; i < 4; i++)
            client.cimd2SubmitMessage("2000", "1000", "a@b$c_d{e}", EncodingEnum.et7BitText, "", (int)SubmitOptionEnum.soRequestStatusReport, "", out DateTime _);
        Wait.Until(() => messages.Count == 4 && reports.Count == 4);
        messages.TryPeek(out var message);
        // The fake SMSC sends each submission back with the addresses swapped.
        Assert.Equal("1000", message.Destination);
        Assert.Equal("2000", message.Originator);
        // Checked across all four messages, since any one of them may carry the reminder instead.
        Assert.Contains(messages, m => m.Content == "a@b$c_d{e}");
        reports.TryPeek(out var report);
        Assert.Equal("2000", report.Destination);
        Assert.Equal(4, report.StatusCode);
        smsc.WaitFor("in 70:002");
        smsc.WaitFor("in 73:004");
    }

    [Fact]
    public void MessageCutOffByAClosedConnectionIsNotRaised()
    {
        var messages = new ConcurrentQueue<cimd2MessageReceivedEventArgs>();
        client.OnCimd2MessageReceived += (s, e) => messages.Enqueue(e);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Assert.Equal(0, client.tcpConnect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
        // A frame that starts but never ends; the connection closes before the rest can arrive.
        byte[] cut = Encoding.ASCII.GetBytes("\u000220:002\t021:1000\t023:2000\t033:cut");
        using (var peer = listener.AcceptTcpClient())
            peer.GetStream().Write(cut, 0, cut.Length);
        listener.Stop();
        Wait.Until(() => !client.Connected);
        Assert.Empty(messages);
    }

    [Fact]
    public void IdleSessionSendsAliveAndClosingSmscRaisesDisconnect()
    {
        var disconnects = new ConcurrentQueue<int>();
        client.OnTcpDisconnected += (s, e) => disconnects.Enqueue(e.Reason);
        // A short interval so alive messages appear within the test; waiting for two of them shows
        // they repeat.
        client.KeepAliveInterval = 1;
        Login();
        smsc.WaitFor("out 90:");
        Wait.Until(() => smsc.Count("in 40:") >= 2);
        Assert.True(client.Connected);
        smsc.Dispose();
        // Closing the SMSC side must raise the disconnect event.
        Wait.Until(() => disconnects.Count == 1);
    }
}
