using System;
using System.Net;

/// <summary>
/// UCP (EMI) protocol client on the session core, with UcpPacket; it also takes deliveries over inbound connections.
/// </summary>
internal sealed class UcpSession : SmppSession {
	/// <summary>
	/// Each callback field holds a single handler. Calling a setter again replaces the previous
	/// one.
	/// </summary>
	PushHandler _message_received;
	DeliveryHandler _submit_responded;
	TimestampHandler _status_reported;
	AlertHandler _query_responded;
	NotifyHandler _delete_responded;
	ParseHandler _trace;
	/// <summary>
	/// The next transaction reference is always in the range 0 to 99.
	/// </summary>
	int _transaction;
	string _originator;

	internal UcpKeepAliveOperation KeepAliveOperation;

	/// <summary>
	/// _originator starts empty, so a keep-alive sent before ucpInitializeSession builds its frame
	/// with an empty originator.
	/// </summary>
	protected internal UcpSession () : base (null) {
		_originator = "";
	}

	/// <summary>Transaction reference numbers run from 00 to 99.</summary>
	private int TransactionNumber () {
		// The lock stops two senders from getting the same reference. Numbers wrap, for example
		// 98, 99, 0, 1. After 100 requests a reference is reused.
		lock (this) {
			int result = _transaction;
			_transaction = (_transaction + 1) % 100;
			return result;
		}
	}

	/// <summary>
	/// Every connection this session reads from or writes to is framed as a UcpPacket.
	/// </summary>
	protected internal override PacketBase CreatePdu (ClientSocket socket) {
		return new UcpPacket (socket);
	}

	protected override int GetSupportedFlags () {
		return 1;
	}

	/// <summary>
	/// KeepAliveOperation picks the frame. PhantomCallInput sends operation 1; any other value
	/// sends operation 31. Each keep-alive uses up one transaction reference.
	/// </summary>
	protected internal override int SendEnquireLink () {
		UcpPacket packet = new UcpPacket (ActiveConnection);
		if (KeepAliveOperation == UcpKeepAliveOperation.PhantomCallInput)
			packet.WriteFrame (TransactionNumber (), 'O', 1, "/" + _originator + "//3//");
		else
			packet.WriteFrame (TransactionNumber (), 'O', 31, _originator + "/0539/");
		return SendRequest (packet);
	}

	public void SetMessageReceivedCallback (PushHandler handler) { _message_received = handler; }

	public void SetSubmitResponseAsyncCallback (DeliveryHandler handler) { _submit_responded = handler; }

	public void SetStatusReportCallback (TimestampHandler handler) { _status_reported = handler; }

	public void SetQueryResponseCallback (AlertHandler handler) { _query_responded = handler; }

	public void SetDeleteResponseCallback (NotifyHandler handler) { _delete_responded = handler; }

	public void SetTraceProtocolCallback (ParseHandler handler) { _trace = handler; }

	/// <summary>
	/// extendedParameters is only checked by building a MessageBuilder from it. A parse error
	/// returns -5 before any connection is opened.
	/// </summary>
	public int ucpInitializeSession (string originator, int ton, int npi, string password, bool useAuthentication, string extendedParameters) {
		try {
			new MessageBuilder (extendedParameters);
		}
		catch (ParseException) {
			return -5;
		}
		// _originator is set before Open, so keep-alives sent from then on carry it.
		_originator = originator;
		int result = Open ();
		// Operation 60 is sent only if Open returned 0 and authentication was requested. The
		// password goes hex-encoded through CharsToHex.
		if (result == 0 && useAuthentication) {
			UcpPacket packet = new UcpPacket (ActiveConnection);
			packet.WriteFrame (TransactionNumber (), 'O', 60, originator + "/" + ton + "/" + npi + "/1/" + BinaryTextConverter.CharsToHex (password) + "//0100//////");
			PacketBase response = null;
			result = BindAndWait (packet, ref response);
		}
		// Bound is set only when Open succeeded and, if requested, authentication also returned 0.
		if (result == 0)
			State = SessionState.Bound;
		return result;
	}

	/// <summary>
	/// Shutdown runs first, so calling this again replaces any earlier listener. If listening
	/// fails, everything is shut down again, and -1 is returned when the socket reports error 0. A
	/// failure is therefore never returned as 0.
	/// </summary>
	public int ucpInitializeInbound (string localHost, int localPort) {
		Shutdown ();
		InboundListener = new ServerSocket ();
		InboundListener.AssignLocalHost (localHost);
		InboundListener.AssignLocalPort (localPort.ToString ());
		InboundListener.AssignOpenState (true);
		if (!InboundListener.IsListening ()) {
			int error = InboundListener.GetLastError ();
			Shutdown ();
			return error != 0 ? error : -1;
		}
		// The dispatcher is created only after the listener is confirmed to be listening.
		Dispatcher = new RequestDispatcher (this);
		return 0;
	}

	public void ucpFinalizeInbound () {
		Shutdown ();
	}

	private UcpPacket WriteSubmit (string destination, string originator, string content, DataCoding coding, string userDataHeader, int options, DateTime deliveryTime, DateTime validityPeriod) {
		if (NextIsReminder (ref ReceiveTicks)) {
			content = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
			coding = DataCoding.Default;
			userDataHeader = "";
		}
		UcpPacket packet = new UcpPacket (ActiveConnection);
		packet.WriteSubmit (TransactionNumber (), destination, originator, content, coding, userDataHeader, options, deliveryTime, validityPeriod);
		return packet;
	}

	/// <summary>
	/// DateTime.MinValue is passed for delivery time and validity period when the caller gives
	/// none.
	/// </summary>
	public int ucpSubmitMessage (string destination, string originator, string content, DataCoding coding, string userDataHeader, int options, out string systemMessage, out DateTime timeStamp) {
		return ucpSubmitMessage (destination, originator, content, coding, userDataHeader, options, DateTime.MinValue, DateTime.MinValue, "", out systemMessage, out timeStamp);
	}

	public int ucpSubmitMessage (string destination, string originator, string content, DataCoding coding, string userDataHeader, int options, DateTime deliveryTime, DateTime validityPeriod, string extendedParameters, out string systemMessage, out DateTime timeStamp) {
		PacketBase response = null;
		int result = SubmitAndWait (WriteSubmit (destination, originator, content, coding, userDataHeader, options, deliveryTime, validityPeriod), ref response);
		// With no response, SystemMessage is "" and Timestamp is DateTime.MinValue, while result
		// still carries the status.
		systemMessage = response != null ? ((UcpPacket)response).SystemMessage : "";
		timeStamp = response != null ? ((UcpPacket)response).Timestamp : DateTime.MinValue;
		return result;
	}

	public int ucpSubmitMessageAsync (string destination, string originator, string content, DataCoding coding, string userDataHeader, int options, DateTime deliveryTime, DateTime validityPeriod, string extendedParameters, out int transactionNumber) {
		UcpPacket packet = WriteSubmit (destination, originator, content, coding, userDataHeader, options, deliveryTime, validityPeriod);
		// The reference is read from the built packet, so it matches the transaction in the
		// eventual submit response.
		transactionNumber = (int)packet.GetTransaction ();
		return SendRequest (packet);
	}

	/// <summary>
	/// All fields start as "" so unset fields are sent empty rather than null. SCTS is set only for
	/// a real timestamp. It is formatted as six two-digit parts, day, month, year, hour, minute and
	/// second, giving 12 characters.
	/// </summary>
	private int SendInquiry (int operation, string destination, string originator, DateTime timeStamp, out uint transactionNumber) {
		string[] fields = new string[UcpPacket.FieldCount];
		for (int i = 0; i < fields.Length; i++)
			fields[i] = "";
		fields[UcpPacket.AdC] = destination;
		fields[UcpPacket.OAdC] = originator;
		if (timeStamp != DateTime.MinValue)
			fields[UcpPacket.SCTS] = timeStamp.ToString ("ddMMyyHHmmss");
		UcpPacket packet = new UcpPacket (ActiveConnection);
		packet.Write5x (TransactionNumber (), operation, fields);
		transactionNumber = packet.GetTransaction ();
		return SendRequest (packet);
	}

	public int ucpQueryMessage (string destination, string originator, out uint transactionNumber) {
		// Query uses operation 55 and never sends SCTS.
		return SendInquiry (55, destination, originator, DateTime.MinValue, out transactionNumber);
	}

	public int ucpDeleteMessage (string destination, string originator, DateTime timeStamp, out uint transactionNumber) {
		// Delete uses operation 56 and sends SCTS unless timeStamp is DateTime.MinValue.
		return SendInquiry (56, destination, originator, timeStamp, out transactionNumber);
	}

	/// <summary>
	/// With no trace handler, this returns false and the frame is left as it is. With a handler, it
	/// returns true only when the frame was rewritten.
	/// </summary>
	protected internal override bool ApplyFilter (FilterAction action, PacketBase packet) {
		if (_trace == null)
			return false;
		UcpPacket ucp = (UcpPacket)packet;
		int transaction = 0, operation = 0;
		char kind = ' ';
		ucp.ReadHeader (ref transaction, ref kind, ref operation);
		string frame = ucp.GetFrame ();
		// data runs from just after the fourth '/' up to and including the last '/'. For
		// "a/b/c/d/e/f/g", data is "e/f/".
		int start = frame.IndexOf ('/', frame.IndexOf ('/', frame.IndexOf ('/', frame.IndexOf ('/') + 1) + 1) + 1) + 1;
		string data = frame.Substring (start, frame.LastIndexOf ('/') + 1 - start);
		// The handler sees 1 for a response ('R') and 0 for an operation. WriteFrame maps it back
		// the same way.
		int type = kind == 'R' ? 1 : 0;
		try {
			IPEndPoint local = (IPEndPoint)packet.Link.NetSocket.LocalEndPoint, remote = (IPEndPoint)packet.Link.NetSocket.RemoteEndPoint;
			string here = local.Address + ":" + local.Port, there = remote.Address + ":" + remote.Port;
			// For incoming packets the remote end is passed as the from-address. For outgoing
			// packets the local end is.
			if (action == FilterAction.Incoming)
				_trace (this, there, here, ref transaction, ref operation, ref type, ref data);
			else
				_trace (this, here, there, ref transaction, ref operation, ref type, ref data);
			// The frame is always rebuilt from the values after the handler returns, even if none
			// were changed.
			ucp.WriteFrame (transaction, type == 1 ? 'R' : 'O', operation, data);
			return true;
		}
		catch {
			return false;
		}
	}

	/// <summary>
	/// The response is always parsed and true returned, whether or not a handler is set.
	/// </summary>
	protected internal override bool RaiseSubmitResponse (PacketBase packet) {
		UcpPacket response = (UcpPacket)packet;
		response.ReadResponse ();
		if (_submit_responded != null)
			_submit_responded (this, response.GetTransaction (), response.Status, response.SystemMessage, response.Timestamp);
		return true;
	}

	protected internal override bool RaiseQueryResponse (PacketBase packet) {
		UcpPacket response = (UcpPacket)packet;
		response.ReadResponse ();
		if (_query_responded != null)
			_query_responded (this, response.GetTransaction (), response.Status, response.SystemMessage);
		return true;
	}

	protected internal override bool RaiseCancelResponse (PacketBase packet) {
		UcpPacket response = (UcpPacket)packet;
		response.ReadResponse ();
		if (_delete_responded != null)
			_delete_responded (this, response.GetTransaction (), response.Status, response.SystemMessage);
		return true;
	}

	protected internal override bool RaiseMessageReceived (PacketBase packet) {
		UcpPacket message = (UcpPacket)packet;
		string[] fields = message.ReadFields ();
		// Frames with too few fields are consumed and dropped. Returning true means no event is
		// raised for them.
		if (fields.Length < UcpPacket.FieldCount)
			return true;
		string text = "", udh = "";
		DataCoding coding = DataCoding.Default;
		message.ReadContent (fields, ref text, ref coding, ref udh);
		DateTime timestamp = UcpPacket.ParseTime (fields[UcpPacket.SCTS]);
		// Only Deliver records raise the message event. Every other record kind is treated as a
		// status report.
		if (message.GetRecordKind () == MessageType.Deliver) {
			if (NextIsReminder (ref SendTicks)) {
				text = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
				coding = DataCoding.Default;
				udh = "";
			}
			if (_message_received != null)
				_message_received (this, fields[UcpPacket.AdC], fields[UcpPacket.OAdC], text, coding, udh, timestamp);
		}
		else if (_status_reported != null)
			_status_reported (this, UcpPacket.ParseTime (fields[UcpPacket.DSCTS]), fields[UcpPacket.OAdC], fields[UcpPacket.AdC],
				ConversionHelpers.ParseIntOrDefault (fields[UcpPacket.Dst], -1), ConversionHelpers.ParseIntOrDefault (fields[UcpPacket.Rsn], -1), text, timestamp);
		return true;
	}
}
