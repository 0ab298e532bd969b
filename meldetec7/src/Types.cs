using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

internal enum DataCoding
{
    Default = 0,
    Binary = 1,
    Unicode = 2,
    Latin1 = 3,
    Cyrillic = 4,
    Hebrew = 5,
    BinaryClass1 = 6
}

// One member per bit of meldetec.SubmitOptionEnum; the packet classes name some bits differently.
[Flags]
internal enum PacketFlags
{
    DeliveryReceipt = 0x001,
    StatusReportRequest = 0x001,
    ValidityPeriod = 0x001,
    Flash = 0x002,
    ClassPresent = 0x002,
    ClassIndicator = 0x002,
    ScheduleRelative = 0x004,
    DeliveryTimeRelative = 0x004,
    ScheduleAbsolute = 0x008,
    DeliveryTimeAbsolute = 0x008,
    ValidityRelative = 0x010,
    ValidityAbsolute = 0x020,
    Class0 = 0x040,
    Class1 = 0x080,
    Class2 = 0x100,
    Class3 = 0x200,
    MessageWaitingDiscard = 0x800
}

internal enum MessageType
{
    Unknown,
    Bind,
    BindResponse,
    Unbind,
    UnbindResponse,
    Login,
    LoginResponse,
    Logout,
    LogoutResponse,
    Submit,
    SubmitResponse,
    Deliver,
    DeliverResponse,
    DeliveryReport,
    DeliveryRequestResponse,
    StatusReport,
    QueryResponse,
    CancelResponse,
    EnquireLink,
    EnquireLinkResponse,
    KeepAlive,
    KeepAliveResponse,
    GenericNack,
    GenericError,
    Nack
}

internal enum MessageClass { Request, Response }

internal enum BindKind { Transceiver = 0, Transmitter = 1, Receiver = 2 }

internal enum SessionState { Closed, Connected, Bound, Unbound }

internal enum FilterAction { Incoming, Outgoing }

internal enum MessageMode { ShortMessage, DeliveryReceipt, IntermediateNotification }

/// <summary>
/// Numbering starts at 1, so a raw 0 cast to this type matches no member.
/// </summary>
internal enum MessageState { Enroute = 1, Delivered, Expired, Deleted, Undeliverable, Accepted, Unknown, Rejected }

internal enum ResultCode { Success }

internal enum GsmOptions { None, Extended, Default, Standard, DoNotCheck }

internal enum OperationResult { Signaled, Timeout, SessionDestroyed }

internal enum UcpKeepAliveOperation { SMTAlert, PhantomCallInput }

internal enum AddressFamilyKind { INET = 2 }

internal enum SocketTypeKind { CCSTYPE_TCP = 0 }

internal class ParseException : Exception
{
    public ParseException(string message) : base(message) { }
}

internal class DestinationException : Exception
{
    public DestinationException(string message) : base(message) { }
}

// The ExtendedParameters string: one key=value entry a line.
internal sealed class MessageBuilder
{
    private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// Null text parses as empty and blank lines are skipped. A line without '=' throws
    /// ParseException. The key is trimmed, but the value is kept as written, spaces included.
    /// </summary>
    public MessageBuilder(string text)
    {
        foreach (string line in (text ?? "").Replace("\r\n", "\n").Split('\n'))
        {
            if (line.Trim() == "")
                continue;
            int index = line.IndexOf('=');
            if (index < 0)
                throw new ParseException("Bad ExtendedParameters syntax: " + line);
            SetValue(line.Substring(0, index).Trim(), line.Substring(index + 1));
        }
    }

    private int IndexOf(string key)
    {
        // Keys compare ordinally and case-insensitively, so "Foo" and "foo" are one entry.
        return entries.FindIndex(entry => string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    public bool HasKey(string key)
    {
        return IndexOf(key) >= 0;
    }

    public string GetValue(string key, string defaultValue)
    {
        int index = IndexOf(key);
        return index >= 0 ? entries[index].Value : defaultValue;
    }

    /// <summary>
    /// Replacing keeps the entry's position but takes the new key spelling. Parsing "A=1\nb =
    /// 2\na=3" serializes as "a=3\r\nb= 2\r\n".
    /// </summary>
    public void SetValue(string key, string value)
    {
        int index = IndexOf(key);
        if (index >= 0)
            entries[index] = new KeyValuePair<string, string>(key, value);
        else
            entries.Add(new KeyValuePair<string, string>(key, value));
    }

    public void Remove(string key)
    {
        int index = IndexOf(key);
        if (index >= 0)
            entries.RemoveAt(index);
    }

    /// <summary>
    /// Always ends every entry with CRLF, including the last one; the constructor accepts both CRLF
    /// and LF.
    /// </summary>
    public string Serialize()
    {
        var result = new StringBuilder();
        foreach (var entry in entries)
            result.Append(entry.Key).Append('=').Append(entry.Value).Append("\r\n");
        return result.ToString();
    }
}

// An event that also carries the packet that set it.
internal sealed class Connection
{
    private readonly EventWaitHandle handle;
    internal PacketBase Packet;

    public Connection(PacketBase packet, bool manualReset, bool initialState, string name)
    {
        Packet = packet;
        // A non-null name makes this a named system event, so other handles created with the same
        // name share its state.
        handle = new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset, name);
    }

    /// <summary>
    /// Signal and Notify both just set the event and are interchangeable.
    /// </summary>
    public void Signal()
    {
        handle.Set();
    }

    public void Notify()
    {
        handle.Set();
    }

    public void Reset()
    {
        handle.Reset();
    }

    /// <summary>
    /// Only Signaled or Timeout come from here; msec -1 waits without limit.
    /// </summary>
    public OperationResult Wait(int msec)
    {
        return handle.WaitOne(msec) ? OperationResult.Signaled : OperationResult.Timeout;
    }

    public void Close()
    {
        handle.Close();
    }
}

namespace smsce
{
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("2B7C1D3E-5F60-4A1B-9C2D-3E4F5A6B7C8D")]
    public interface INotInterestingMessage
    {
    }
}
