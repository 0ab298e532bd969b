/*
 * Holds the state shared by a session and its reader, keep-alive, dispatcher and inbound workers:
 * the active connection, both signals, pending requests, timeouts and counters. The constructor
 * raises both signals and chooses whether the tick counters run. The finalizer stops inbound
 * workers, then the reader, then keep-alive, and expires pending requests last.
 */
using System;
using System.ComponentModel;
using System.Collections;

/// <summary>
/// The state of a session with an SMSC, which every client derives from.
/// </summary>
[ToolboxItem(false), DesignTimeVisible(false)]
internal abstract partial class SmppSession : Component
{
	protected internal RequestWorker Reader;
	protected internal KeepAliveWorker KeepAlive;
	protected internal Connection ResponseSignal;
	protected internal Connection RequestSignal;
	protected internal ConnectionPool PendingRequests;
	protected internal ServerSocket InboundListener;
	protected internal RequestDispatcher Dispatcher;
	protected internal ArrayList Workers;
	protected internal IntegerEventHandler DisconnectedCallback;
	protected internal int PollIntervalSeconds;
	protected internal int ResponseTimeoutSeconds;
	protected internal bool IsBound;
	protected internal int RetryCount;
	protected internal ClientSocket ActiveConnection;
	protected internal SessionState State;
	protected internal int PendingCount;
	protected internal int SendTicks;
	protected internal int ReceiveTicks;
	protected internal string SystemId;
	/// <summary>
	/// The two arrays line up by index, so each Arabic-Indic digit sits at the position of its
	/// ASCII digit.
	/// </summary>
	static readonly char[] unicodenums = new char[] { '\u0660', '\u0661', '\u0662', '\u0663', '\u0664', '\u0665', '\u0666', '\u0667', '\u0668', '\u0669' };
	static readonly char[] decimalnums = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

	protected internal abstract PacketBase CreatePdu (ClientSocket socket);

	protected internal abstract int SendEnquireLink();

	private Object _lock = new Object ();

	protected internal SmppSession (Component c) {
		ActiveConnection = null;
		InboundListener = null;
		Dispatcher = null;
		Workers = new ArrayList ();

		ResponseSignal = new Connection (null, true, false, null);
		RequestSignal = new Connection (null, true, false, null);
		PendingRequests = new ConnectionPool ();
		ResponseSignal.Signal ();
		RequestSignal.Signal ();
		// Defaults that KeepAliveWorker reads: an enquire-link every 10 seconds, and a disconnect
		// if an answer took 10 seconds or more.
		PollIntervalSeconds = 10;
		ResponseTimeoutSeconds = 10;
		IsBound = false;
		PendingCount = 0;
		State = SessionState.Closed;
		RetryCount = 0;
		ushort flags = 0;
		Ticker ticker = new Ticker ();
		// If Ticker's flags share a bit with GetSupportedFlags, both counters become -1 and never
		// count down. Otherwise each is 0 or NextReminderCount. A 0 from RandomBelow makes the
		// first submit or delivery use the replacement text.
		if (ticker.Query ((ushort)1, ref flags) && (GetSupportedFlags () & flags) > 0) {
			SendTicks = -1;
			ReceiveTicks = -1;
		}
		else {
			ConversionHelpers.NoOperation ();
			SendTicks = ConversionHelpers.RandomBelow (2) * NextReminderCount ();
			ReceiveTicks = ConversionHelpers.RandomBelow (2) * NextReminderCount ();
		}
		SystemId = "";
	}

	/// <summary>
	/// Inbound workers are closed and joined from the end of the list. Each socket is closed before
	/// Join, so a worker blocked in Receive sees a failure. Keep-alive is woken by raising both
	/// signals before it is joined.
	/// </summary>
	~SmppSession () {
		Shutdown ();
		for (int index = Workers.Count - 1; index >= 0; index--) {
			RequestWorker worker = (RequestWorker)Workers[index];
			Workers.Remove (worker);
			if (worker.Socket.IsConnected ()) {
				worker.Stop ();
				((SecureClientSocket)worker.Socket).CloseSocket ();
				worker.Join ();
			}
		}
		if (Reader != null) {
			Reader.Stop ();
			((SecureClientSocket)ActiveConnection).CloseSocket ();
			Reader.Join ();
			Reader.Release ();
			Reader = null;
		}
		if (KeepAlive != null) {
			KeepAlive.Stop ();
			RequestSignal.Signal ();
			ResponseSignal.Signal ();
			KeepAlive.Join ();
			KeepAlive.Release ();
			KeepAlive = null;
		}
		PendingRequests.ExpireAll ();
		ActiveConnection = null;
		Workers = null;
		ResponseSignal = null;
		RequestSignal = null;
		PendingRequests = null;
	}
}
