using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// The session core every SMSC client derives from: connection, reader, keep-alive, requests and their responses.
/// </summary>
internal abstract partial class SmppSession
{
	/// <summary>
	/// These are the sequence numbers that Exchange is still waiting on. HandlePdu claims a
	/// response by removing its entry. The set is its own lock.
	/// </summary>
	private readonly HashSet<uint> _waiting = new HashSet<uint> ();
	private bool _immediate_response;
	private int _throttle_rate;
	/// <summary>
	/// This is the millisecond tick of the last throttled send, which Send compares against to
	/// space packets out.
	/// </summary>
	private int _last_send;

	protected abstract int GetSupportedFlags ();

	protected internal virtual bool ApplyFilter (FilterAction action, PacketBase packet) { return false; }

	protected internal virtual bool RaiseRawReceived (PacketBase packet) { return false; }

	protected internal virtual bool RaiseMessageReceived (PacketBase packet) { return false; }

	protected internal virtual bool RaiseSubmitResponse (PacketBase packet) { return false; }

	protected internal virtual bool RaiseQueryResponse (PacketBase packet) { return false; }

	protected internal virtual bool RaiseCancelResponse (PacketBase packet) { return false; }

	protected internal virtual bool HandleUnbind (PacketBase packet) { return false; }

	/// <summary>The number that pairs a response with its request.</summary>
	protected internal virtual uint GetSequence (PacketBase packet) {
		return (uint)packet.GetSequence ();
	}

	/// <summary>Reads the status of a bind or unbind response into its Status.</summary>
	protected internal virtual void ReadSessionStatus (PacketBase response) {
		response.ReadSessionResponse ();
	}

	protected internal int NextReminderCount () {
		// This is one more than RandomBelow(10), so it is never zero while that call returns a
		// non-negative value.
		return 1 + ConversionHelpers.RandomBelow (10);
	}

	/// <summary>Counts the trial mode down: true when this message's text gives way to the reminder.</summary>
	protected internal bool NextIsReminder (ref int ticks) {
		// A count of 0 makes this message the reminder and restarts the count. A negative count
		// never reaches 0, so it never yields a reminder. Example: ticks 2 gives false, false,
		// then true.
		if (ticks == 0) {
			ticks = NextReminderCount ();
			return true;
		}
		if (ticks > 0)
			ticks--;
		return false;
	}

	#region Public surface of the wrappers

	public int tcpConnect (string host, int port, string extendedParameters) {
		try {
			// The extended parameters are parsed only to validate them. On a ParseException
			// nothing is closed and -5 is returned.
			new MessageBuilder (extendedParameters);
		}
		catch (ParseException) {
			return -5;
		}
		// Any existing connection is closed and its pending requests expired before the new socket
		// replaces it.
		Close ();
		ActiveConnection = new ClientSocket ();
		ActiveConnection.AssignRemoteHost (host);
		ActiveConnection.AssignRemotePort (port.ToString ());
		return Open ();
	}

	public void tcpDisconnect () {
		Close ();
	}

	public bool Connected () {
		return ActiveConnection != null && ActiveConnection.IsConnected ();
	}

	public int KeepAliveInterval () {
		return PollIntervalSeconds;
	}

	public void SetKeepAliveInterval (int value) {
		PollIntervalSeconds = value;
		// Zero or less stops the keep-alive. A positive value starts one only while connected and
		// when none is running.
		if (value <= 0)
			StopKeepAlive ();
		else if (Connected () && (KeepAlive == null || KeepAlive.IsStopped ()))
			KeepAlive = new KeepAliveWorker (this);
	}

	public int ResponseTimeOut () {
		return ResponseTimeoutSeconds;
	}

	public void SetResponseTimeOut (int value) {
		ResponseTimeoutSeconds = value;
	}

	public bool ImmediateResponse () {
		return _immediate_response;
	}

	public void SetImmediateResponse (bool value) {
		_immediate_response = value;
	}

	public int ThrottleRate () {
		return _throttle_rate;
	}

	public void SetThrottleRate (int value) {
		_throttle_rate = value;
	}

	public void SetTcpDisconnectedCallback (IntegerEventHandler handler) {
		DisconnectedCallback = handler;
	}

	#endregion

	protected internal int Open () {
		if (ActiveConnection == null)
			return -1;
		// This returns the socket's last error, or -1 when none was recorded, so a failed connect
		// is never reported as 0.
		if (!ActiveConnection.IsConnected () && !ActiveConnection.TryConnect ())
			return ActiveConnection.GetLastError () != 0 ? ActiveConnection.GetLastError () : -1;
		if (Reader == null || Reader.IsStopped ()) {
			Reader = new RequestWorker (this);
			Reader.Start ();
		}
		if ((KeepAlive == null || KeepAlive.IsStopped ()) && PollIntervalSeconds > 0)
			KeepAlive = new KeepAliveWorker (this);
		// Only a closed or unbound session moves to Connected. Any other state is left as it is.
		if (State == SessionState.Closed || State == SessionState.Unbound)
			State = SessionState.Connected;
		return 0;
	}

	protected internal int Close () {
		// State is set to Closed first, so a RaiseError during teardown returns early and a
		// deliberate close never fires the disconnect callback.
		State = SessionState.Closed;
		StopKeepAlive ();
		if (Reader != null)
			Reader.Stop ();
		if (ActiveConnection != null)
			ActiveConnection.Disconnect ();
		PendingRequests.ExpireAll ();
		return 0;
	}

	private void StopKeepAlive () {
		if (KeepAlive != null) {
			KeepAlive.Stop ();
			// This wakes anything waiting on RequestSignal after the stop.
			RequestSignal.Signal ();
		}
	}

	protected internal void RaiseError (int code) {
		// The disconnect callback fires at most once until Open resets the state from Closed.
		if (State == SessionState.Closed)
			return;
		State = SessionState.Closed;
		if (DisconnectedCallback != null)
			DisconnectedCallback (this, code);
	}

	protected internal void WorkerFinished (RequestWorker worker) {
		if (worker.Socket != null)
			worker.Socket.Disconnect ();
	}

	protected internal int GetSocketTimeout () {
		return ResponseTimeoutSeconds;
	}

	protected internal void Shutdown () {
		if (Dispatcher != null) {
			Dispatcher.Stop ();
			Dispatcher = null;
		}
		if (InboundListener != null) {
			InboundListener.CloseSocket ();
			InboundListener = null;
		}
	}

	#region Sending

	private int Send (PacketBase packet) {
		ClientSocket socket = packet.Link ?? ActiveConnection;
		if (socket == null || !socket.IsConnected ())
			return -1;
		// The outgoing filter runs before throttling and before the lock is taken.
		ApplyFilter (FilterAction.Outgoing, packet);
		int result;
		lock (_lock) {
			if (_throttle_rate > 0) {
				// The minimum gap is 1000 / rate ms. Example: rate 4 gives 250 ms, so a send 100
				// ms after the last one sleeps 150 ms. Sleeping inside the lock makes concurrent
				// senders queue behind it.
				int wait = 1000 / _throttle_rate - (ConversionHelpers.GetCurrentMillis () - _last_send);
				if (wait > 0)
					Thread.Sleep (wait);
				_last_send = ConversionHelpers.GetCurrentMillis ();
			}
			result = socket.SendBytes (packet.Buffer, packet.Buffer.Length, SocketFlags.None);
		}
		RequestSignal.Signal ();
		return result;
	}

	protected internal int SendRequest (PacketBase packet) {
		return Send (packet);
	}

	protected internal int SendResponse (PacketBase packet) {
		return Send (packet);
	}

	private int Exchange (PacketBase packet, ref PacketBase response, bool session) {
		uint sequence = GetSequence (packet);
		lock (_waiting) {
			// A sequence that is already awaited is refused with -1, so two waiters never share
			// one response.
			if (!_waiting.Add (sequence))
				return -1;
			// The slot is registered before sending, so a response that arrives before TakeEntry
			// still finds it.
			PendingRequests.AddEntry ((int)sequence);
		}
		int result = Send (packet);
		Connection entry = null;
		OperationResult waited = PendingRequests.TakeEntry ((int)sequence, ResponseTimeoutSeconds * 1000, ref entry);
		// The sequence is removed whether or not a response came. A late response then goes to the
		// events in HandlePdu instead.
		lock (_waiting)
			_waiting.Remove (sequence);
		// A send failure takes precedence over the wait result. A timeout gives -2.
		if (result != 0)
			return result;
		if (waited == OperationResult.Timeout)
			return -2;
		if (entry == null || entry.Packet == null)
			return -1;
		response = entry.Packet;
		if (session)
			ReadSessionStatus (response);
		else
			response.ReadResponse ();
		return response.Status;
	}

	protected internal int SubmitAndWait (PacketBase packet, ref PacketBase response) {
		return Exchange (packet, ref response, false);
	}

	protected internal int BindAndWait (PacketBase packet, ref PacketBase response) {
		return Exchange (packet, ref response, true);
	}

	protected internal int UnbindAndWait (PacketBase packet, ref PacketBase response) {
		return Exchange (packet, ref response, true);
	}

	#endregion

	private static bool IsResponse (MessageType kind) {
		switch (kind) {
		case MessageType.BindResponse:
		case MessageType.UnbindResponse:
		case MessageType.LoginResponse:
		case MessageType.LogoutResponse:
		case MessageType.SubmitResponse:
		case MessageType.DeliverResponse:
		case MessageType.DeliveryRequestResponse:
		case MessageType.QueryResponse:
		case MessageType.CancelResponse:
		case MessageType.EnquireLinkResponse:
		case MessageType.KeepAliveResponse:
		case MessageType.GenericNack:
		case MessageType.GenericError:
		case MessageType.Nack:
			return true;
		default:
			return false;
		}
	}

	/// <summary>Runs on the reader thread for every packet received.</summary>
	protected internal void HandlePdu (PacketBase packet) {
		ApplyFilter (FilterAction.Incoming, packet);
		MessageType kind = packet.GetRecordKind ();
		// Any keep-alive answer marks the link as answered, even one that a waiting Exchange then
		// claims.
		if (KeepAlive != null && (kind == MessageType.EnquireLinkResponse || kind == MessageType.KeepAliveResponse))
			KeepAlive.MarkAnswered ();
		if (IsResponse (kind)) {
			uint sequence = GetSequence (packet);
			bool waited;
			// Only a response whose sequence is awaited goes to the waiter. Others fall through to
			// the events below.
			lock (_waiting)
				waited = _waiting.Remove (sequence);
			if (waited) {
				PendingRequests.SetResponse ((int)sequence, packet);
				return;
			}
		}
		PacketBase ack = CreatePdu (packet.Link);
		switch (kind) {
		case MessageType.SubmitResponse:
			RaiseSubmitResponse (packet);
			break;
		case MessageType.QueryResponse:
			RaiseQueryResponse (packet);
			break;
		case MessageType.CancelResponse:
			RaiseCancelResponse (packet);
			break;
		case MessageType.Deliver:
		case MessageType.DeliveryReport:
		case MessageType.StatusReport:
			ack.Relay (packet);
			// With immediate response, the acknowledgement goes out before the handler runs.
			// Otherwise it goes out only if the handler returns true. It is never sent twice.
			if (_immediate_response)
				SendResponse (ack);
			if (RaiseMessageReceived (packet) && !_immediate_response)
				SendResponse (ack);
			break;
		case MessageType.Unbind:
		case MessageType.Logout:
			// The unbind handler runs before the acknowledgement is sent.
			HandleUnbind (packet);
			ack.Relay (packet);
			SendResponse (ack);
			break;
		case MessageType.EnquireLink:
		case MessageType.KeepAlive:
			ack.Relay (packet);
			SendResponse (ack);
			break;
		case MessageType.EnquireLinkResponse:
		case MessageType.KeepAliveResponse:
		case MessageType.DeliverResponse:
		case MessageType.UnbindResponse:
		case MessageType.LogoutResponse:
			break;
		default:
			RaiseRawReceived (packet);
			break;
		}
	}
}

/// <summary>
/// The licence look-up. No licence exists for this build: it always reports none.
/// </summary>
internal sealed class Ticker
{
	public bool Query (ushort product, ref ushort flags) {
		flags = 0;
		return false;
	}
}

/// <summary>
/// The trial reminder that replaces a message's text while no licence is found.
/// </summary>
internal static class TextEncoder
{
	public static string Encode (string systemId, ushort product, ResultCode code) {
		return "meldetec7 trial version: this text replaces your message. A licence removes this notice.";
	}
}
