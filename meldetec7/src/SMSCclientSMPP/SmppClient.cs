/*
 * Implements SMPP client operations on top of SmppSession: bind, unbind, enquire-link, submit,
 * data, query, cancel and raw PDUs. Each request is numbered from a shared wrapping counter and is
 * either sent and awaited, or sent with its sequence number returned. Incoming PDUs reach the
 * Raise overrides, which decode them and call handlers registered through the Add and Remove
 * pairs. InitializeSessionEx parses options that set the starting sequence number and the encoding
 * flags used by all submits. Submits and deliveries also count down tick counters, and at zero
 * they replace the message text.
 */
using System;
using System.Net;
using System.ComponentModel;

#region Overrides

internal sealed class SmppClient : SmppSession {
	/// <summary>
	/// Bit flags passed to every submit writer and to ReadMessageFields. InitializeSessionEx
	/// rebuilds them from 15, 16, 32 and 64.
	/// </summary>
	int _encoding_options;
	/// <summary>
	/// Handler fields stay null until something is added. Each Raise method checks its field for
	/// null first and skips the call when it is unset.
	/// </summary>
	SessionAckHandler _raw_received;
	SubmitMessageHandler _message_received;
	ResponseHandler _submit_responded;
	SubmitMessageExHandler _status_reported;
	ReportHandler _query_responded;
	AckHandler _cancel_responded;
	AddressLookupHandler _trace_protocol;
	/// <summary>
	/// Next sequence number to issue. It starts at 1 and can be reset by the smpp.sequence-number
	/// option.
	/// </summary>
	uint _sequence_number;

	protected internal SmppClient (Component component): base (component) {
		_sequence_number = 1;
		_encoding_options = 0;
	}

	/// <summary>
	/// Returns the current number and advances it under a lock, so concurrent senders such as
	/// keep-alive and submit never get the same value.
	/// </summary>
	private uint SequenceNumber () {
		uint result;
		lock (this)
		{
			result = _sequence_number;
			// Example: when the counter holds Int32.MaxValue, this call returns 2147483647 and the
			// next returns 1, so wrapping never yields 0.
			if (_sequence_number == Int32.MaxValue)
				 _sequence_number = 1;
			else
				 _sequence_number++;
		}
		return result;
	}

	/// <summary>
	/// Every received PDU, on the main or an accepted socket, is built as an SmppPdu, which the
	/// Raise methods cast back to.
	/// </summary>
	protected internal override PacketBase CreatePdu (ClientSocket socket) {
		return new SmppPdu (socket);
	}

	/// <summary>
	/// The SmppSession constructor ANDs this 8 with the Ticker flags to choose whether the tick
	/// counters run.
	/// </summary>
	protected override int GetSupportedFlags() {
		return 8;
	}

	/// <summary>
	/// Acts only when a trace handler is set. It reads the header and the hex body, calls the
	/// handler with source then destination endpoints, and lets it change the command id, sequence
	/// and body by ref. It then rewrites the packet with those values and the unchanged status. It
	/// returns true only if that rewrite finishes; any exception inside the try gives false.
	/// </summary>
	protected internal override bool ApplyFilter (FilterAction action, PacketBase packet) {
		string local, remote, body;
		uint cmd_id, cmd_status, seq_num;
		bool result = false;
		if (_trace_protocol != null) {
			cmd_id = (uint)(packet as SmppPdu).GetCommandId();
			cmd_status = (uint)(packet as SmppPdu).GetCommandStatus();
			seq_num = (packet as SmppPdu).GetSequenceNumber();
			body = BinaryTextConverter.BytesToHex((packet as SmppPdu).Buffer);
			try {
				local = (ActiveConnection.NetSocket.LocalEndPoint as IPEndPoint).Address.ToString() + ":" + (ActiveConnection.NetSocket.LocalEndPoint as IPEndPoint).Port.ToString();
				remote = (ActiveConnection.NetSocket.RemoteEndPoint as IPEndPoint).Address.ToString() + ":" + (ActiveConnection.NetSocket.RemoteEndPoint as IPEndPoint).Port.ToString();
				switch (action) {
				  case FilterAction.Incoming:
					_trace_protocol(this, remote, local, ref cmd_id, ref seq_num, ref body);
					break;
				  case FilterAction.Outgoing:
					_trace_protocol(this, local, remote, ref cmd_id, ref seq_num, ref body);
					break;
				}
				((SmppPdu)packet).WriteHeaderWithBody(cmd_id, cmd_status, seq_num, body);
				result = true;
			}
			catch {
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Passes the header fields and the hex of the buffer sliced from the header length onward. It
	/// returns true even when no raw handler is set.
	/// </summary>
	protected internal override bool RaiseRawReceived (PacketBase packet) {
		string hexpdu;
		SmppPdu pdu = (SmppPdu)packet;
		byte[] flatpdu = pdu.Buffer;
		int offset = pdu.GetHeaderLength();
		byte[] data = pdu.Buffer;
		int length = (data != null) ? data.Length : 0;
		hexpdu = BinaryTextConverter.BytesToHex(ConversionHelpers.SliceBytes(flatpdu, offset, length));
		if (_raw_received != null)
			_raw_received(this, pdu.GetSequenceNumber(), pdu.GetCommandId(), pdu.GetCommandStatus(), hexpdu);
		return true;
	}

	/// <summary>
	/// KeepAliveWorker calls this every poll interval. A nonzero result there reports an error and
	/// tears the connection down.
	/// </summary>
	protected internal override int SendEnquireLink() {
		SmppPdu pdu = new SmppPdu(ActiveConnection);
		pdu.WriteEnquireLink(SequenceNumber());
		return SendRequest(pdu);
	}

	/// <summary>
	/// Blocks in BindAndWait. The response PDU is discarded and only the result code is returned,
	/// where 0 is what callers treat as bound.
	/// </summary>
	protected internal int Bind (string systemId, string password, int ton, int npi, string systemType, BindKind kind, int version, string options) {
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteBindPdu (SequenceNumber (), systemId, password, ton, npi, systemType, kind, version, options);
		PacketBase response = null;
		return BindAndWait (pdu, ref response);
	}

	/// <summary>
	/// Like Bind, this waits for the peer's reply and returns only the code, which FinalizeSession
	/// checks before closing.
	/// </summary>
	protected internal int Unbind () {
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteUnbind (SequenceNumber ());
		PacketBase response = null;
		return UnbindAndWait (pdu, ref response);
	}

	/// <summary>
	/// Decodes the PDU once with the current encoding flags, then routes it. Deliveries go to the
	/// message handler and every other type goes to the status handler. Handlers may set status by
	/// ref.
	/// </summary>
	protected internal override bool RaiseMessageReceived (PacketBase packet) {
		MessageType type = default (MessageType);
		string message_id = null, destination = null;
		int dest_ton = 0, dest_npi = 0;
		string source = null;
		int source_ton = 0, source_npi = 0;
		string text = null;
		DataCoding coding = default (DataCoding);
		string user_data_header = null, service_type = null, optional_parameters = null;
		int status = 0, message_state = 0, error_code = 0;
		DateTime done_date = DateTime.MinValue;
		SmppPdu response;
		bool result = false;
		((SmppPdu)packet).ReadMessageFields (ref type, ref message_id, ref destination, ref dest_ton, ref dest_npi, ref source, ref source_ton, ref source_npi,
		                                     ref text, ref coding, ref user_data_header, ref service_type, ref optional_parameters, ref message_state, ref error_code, ref done_date, _encoding_options);
		// A delivery with no message handler is neither reported nor answered here, because status
		// stays 0.
		if (type == MessageType.Deliver) {
			if (_message_received != null) {
				// SendTicks counts deliveries. At 0 the text is replaced by an encoded string
				// built from SystemId and the counter is reloaded, while -1 never changes.
				// Example: starting at 2, the third delivery is replaced.
				if (SendTicks == 0) {
					text = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
					coding = DataCoding.Default;
					user_data_header = "";
					SendTicks = NextReminderCount ();
				}
				else if (SendTicks > 0)
					SendTicks--;
				_message_received (this, destination, dest_ton, dest_npi, source, source_ton, source_npi, text, coding, user_data_header, service_type, optional_parameters, ref status);
				result = true;
			}
		}
		else if (_status_reported != null) {
			_status_reported (this, message_id, destination, dest_ton, dest_npi, source, source_ton, source_npi, message_state, error_code, text, optional_parameters, ref status);
			result = true;
		}
		// A nonzero status from a handler is sent straight back in a response to this PDU, and the
		// method then returns false even though a handler ran.
		if (status != 0) {
			response = new SmppPdu (ActiveConnection);
			response.WriteResponsePdu (packet, status);
			SendResponse (response);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// The response is parsed before the handler check, so Status and MessageId are filled even
	/// when no handler is set.
	/// </summary>
	protected internal override bool RaiseSubmitResponse (PacketBase packet) {
		SmppPdu pdu;
		bool result = false;
		pdu = (SmppPdu)packet;
		pdu.ReadResponse ();
		if (_submit_responded != null) {
			_submit_responded (this, pdu.GetSequenceNumber (), pdu.Status, pdu.MessageId);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Parsing happens only when a handler is set. The header is read only for its sequence number
	/// and its status is discarded.
	/// </summary>
	protected internal override bool RaiseQueryResponse (PacketBase packet) {
		int status = 0;
		string message_id = null;
		DateTime final_date = DateTime.MinValue;
		int message_state = 0, error_code = 0;
		bool result = false;
		if (_query_responded != null) {
			((SmppPdu)packet).ReadQuerySmResponse (ref message_id, ref final_date, ref message_state, ref error_code);
			_query_responded (this, ((SmppPdu)packet).ReadHeader (ref status).SequenceNumber, message_id, final_date, message_state, error_code);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// The handler receives the status from ReadStatusInto. The header read only supplies the
	/// sequence number.
	/// </summary>
	protected internal override bool RaiseCancelResponse (PacketBase packet) {
		int status = 0, command_status = 0;
		bool result = false;
		if (_cancel_responded != null) {
			((SmppPdu)packet).ReadStatusInto (ref command_status);
			_cancel_responded (this, ((SmppPdu)packet).ReadHeader (ref status).SequenceNumber, command_status);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// An unbind from the peer only marks the session Unbound. No response PDU is built here.
	/// </summary>
	protected internal override bool HandleUnbind (PacketBase packet) {
		State = SessionState.Unbound;
		return true;
	}

	/// <summary>
	/// Sends a PDU built from the caller's command, status, sequence number and body without
	/// waiting. seqNum comes back with the number read from the written header.
	/// </summary>
	protected internal int SendRaw (int commandId, int commandStatus, string body, ref uint seqNum) {
		int status = 0;
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteRawPdu ((uint)commandId, (uint)commandStatus, seqNum, body);
		int result = SendRequest (pdu);
		seqNum = pdu.ReadHeader (ref status).SequenceNumber;
		return result;
	}

	/// <summary>
	/// Opens first and binds only if the state is then Connected, as a transmitter with version 3
	/// and no options. The result is Open's code when not connected, otherwise Bind's code.
	/// </summary>
	protected internal int InitializeSession (string systemId, string password, int ton, int npi, string systemType) {
		int result = Open ();
		if (State == SessionState.Connected) {
			result = Bind (systemId, password, ton, npi, systemType, BindKind.Transmitter, 3, "");
			if (result == 0)
				State = SessionState.Bound;
		}
		return result;
	}

	/// <summary>
	/// Options are parsed before anything else, so a ParseException returns -5 without opening a
	/// connection.
	/// </summary>
	protected internal int InitializeSessionEx (string systemId, string password, int ton, int npi, string systemType, BindKind kind, int version, string options) {
		MessageBuilder config;
		int result;
		try {
			config = new MessageBuilder (options);
		}
		catch (ParseException) {
			return -5;
		}
		// The current counter is the fallback argument, so an unparsable value leaves numbering
		// where it was.
		if (config.HasKey ("smpp.sequence-number"))
			_sequence_number = (uint)ConversionHelpers.ParseIntOrDefault (config.GetValue ("smpp.sequence-number", ""), (int)_sequence_number);
		// Flags are rebuilt on each call. With no smsc-encoding key, 16 is set, the same as ia5,
		// and an unknown encoding adds nothing. Example: 7bit-packing=1 with ISO-8859-1,
		// lowercased before comparison, gives 15|32 = 47.
		_encoding_options = 0;
		if (config.HasKey ("smpp.7bit-packing") && config.GetValue ("smpp.7bit-packing", "") == "1")
			_encoding_options |= 15;
		if (config.HasKey ("smpp.smsc-encoding")) {
			if (ConversionHelpers.ToLowerText (config.GetValue ("smpp.smsc-encoding", "")) == "ia5")
				_encoding_options |= 16;
			else if (ConversionHelpers.ToLowerText (config.GetValue ("smpp.smsc-encoding", "")) == "iso-8859-1")
				_encoding_options |= 32;
			else if (ConversionHelpers.ToLowerText (config.GetValue ("smpp.smsc-encoding", "")) == "hp-roman-8")
				_encoding_options |= 64;
		}
		else
			_encoding_options |= 16;
		// Unlike InitializeSession, this passes the caller's kind, version and options to the bind
		// PDU.
		result = Open ();
		if (State == SessionState.Connected) {
			result = Bind (systemId, password, ton, npi, systemType, kind, version, options);
			if (result == 0)
				State = SessionState.Bound;
		}
		return result;
	}

	/// <summary>
	/// Returns 0 without doing anything unless Bound. Close runs only after a successful unbind, so
	/// a failed unbind returns its code and leaves the connection open.
	/// </summary>
	protected internal int FinalizeSession () {
		int result = 0;
		if (State == SessionState.Bound) {
			result = Unbind ();
			if (result == 0)
				result = Close ();
		}
		return result;
	}

	/// <summary>
	/// Synchronous submit that waits for the response and returns its message id, or "" on a
	/// nonzero result. A ParseException returns -5 and leaves messageId unchanged.
	/// </summary>
	protected internal int SubmitMessage (string destination, int destTon, int destNpi, string sender, int senderTon, int senderNpi, string text, DataCoding coding, string userDataHeader, int options, ref string messageId) {
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		// ReceiveTicks applies the same countdown as SendTicks to outgoing text. It runs before
		// the PDU is built, so any replaced text is what gets sent.
		if (ReceiveTicks == 0) {
			text = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
			coding = DataCoding.Default;
			userDataHeader = "";
			ReceiveTicks = NextReminderCount ();
		}
		else if (ReceiveTicks > 0)
			ReceiveTicks--;
		PacketBase response = null;
		int result;
		try {
			// submit_multi is chosen when IndexOfText finds ';' past position 0 or '@' at position
			// 1; any other destination gets submit_sm.
			if (ConversionHelpers.IndexOfText (";", destination) > 0 || ConversionHelpers.IndexOfText ("@", destination) == 1)
				pdu.WriteSubmitMulti (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, DateTime.MinValue, DateTime.MinValue, "", _encoding_options, 0, "");
			else
				pdu.WriteSubmitSm (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, DateTime.MinValue, DateTime.MinValue, "", _encoding_options, 0, "");
			result = SubmitAndWait (pdu, ref response);
			if (result == 0)
				messageId = (response as SmppPdu).MessageId;
			else
				messageId = "";
		}
		catch (ParseException) {
			result = -5;
		}
		return result;
	}

	/// <summary>
	/// Same flow as SubmitMessage, except that schedule, expiry, service type, protocol id and
	/// parameters come from the caller instead of MinValue, "" and 0.
	/// </summary>
	protected internal int SubmitMessageEx (string destination, int destTon, int destNpi, string sender, int senderTon, int senderNpi, string text, DataCoding coding, string userDataHeader, int options, DateTime schedule, DateTime expiry, string serviceType, int protocolId, string parameters, ref string messageId) {
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		if (ReceiveTicks == 0) {
			text = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
			coding = DataCoding.Default;
			userDataHeader = "";
			ReceiveTicks = NextReminderCount ();
		}
		else if (ReceiveTicks > 0)
			ReceiveTicks--;
		PacketBase response = null;
		int result;
		try {
			if (ConversionHelpers.IndexOfText (";", destination) > 0 || ConversionHelpers.IndexOfText ("@", destination) == 1)
				pdu.WriteSubmitMulti (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, schedule, expiry, serviceType, _encoding_options, protocolId, parameters);
			else
				pdu.WriteSubmitSm (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, schedule, expiry, serviceType, _encoding_options, protocolId, parameters);
			result = SubmitAndWait (pdu, ref response);
			if (result == 0)
				messageId = (response as SmppPdu).MessageId;
			else
				messageId = "";
		}
		catch (ParseException) {
			result = -5;
		}
		return result;
	}

	/// <summary>
	/// Sends without waiting. The submit response later reaches RaiseSubmitResponse, whose handler
	/// gets the sequence number returned here in seqNum.
	/// </summary>
	protected internal int SubmitMessageAsync (string destination, int destTon, int destNpi, string sender, int senderTon, int senderNpi, string text, DataCoding coding, string userDataHeader, int options, DateTime schedule, DateTime expiry, string serviceType, int protocolId, string parameters, ref uint seqNum) {
		int status = 0;
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		if (ReceiveTicks == 0) {
			text = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
			coding = DataCoding.Default;
			userDataHeader = "";
			ReceiveTicks = NextReminderCount ();
		}
		else if (ReceiveTicks > 0)
			ReceiveTicks--;
		int result;
		try {
			if (ConversionHelpers.IndexOfText (";", destination) > 0 || ConversionHelpers.IndexOfText ("@", destination) == 1)
				pdu.WriteSubmitMulti (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, schedule, expiry, serviceType, _encoding_options, protocolId, parameters);
			else
				pdu.WriteSubmitSm (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, schedule, expiry, serviceType, _encoding_options, protocolId, parameters);
			result = SendRequest (pdu);
			seqNum = pdu.ReadHeader (ref status).SequenceNumber;
		}
		catch (ParseException) {
			result = -5;
		}
		return result;
	}

	/// <summary>
	/// Always builds data_sm with no multi-destination check. When ReceiveTicks reaches 0, the text
	/// is emptied rather than replaced.
	/// </summary>
	protected internal int SubmitData (string destination, int destTon, int destNpi, string sender, int senderTon, int senderNpi, string text, int options, string serviceType, string parameters, ref string messageId) {
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		if (ReceiveTicks == 0) {
			text = "";
			ReceiveTicks = NextReminderCount ();
		}
		else if (ReceiveTicks > 0)
			ReceiveTicks--;
		PacketBase response = null;
		int result;
		try {
			pdu.WriteDataSm (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, options, serviceType, _encoding_options, parameters);
			result = SubmitAndWait (pdu, ref response);
			if (result == 0)
				messageId = (response as SmppPdu).MessageId;
			else
				messageId = "";
		}
		catch (ParseException) {
			result = -5;
		}
		return result;
	}

	/// <summary>
	/// Does not wait. The answer arrives through RaiseQueryResponse, whose handler receives the
	/// sequence number returned here.
	/// </summary>
	protected internal int QueryMessage (string messageId, ref uint seqNum) {
		int status = 0;
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteQuerySm (SequenceNumber (), messageId);
		int result = SendRequest (pdu);
		seqNum = pdu.ReadHeader (ref status).SequenceNumber;
		return result;
	}

	/// <summary>
	/// Does not wait. The outcome arrives through RaiseCancelResponse, matched by the returned
	/// sequence number.
	/// </summary>
	protected internal int CancelMessage (string messageId, ref uint seqNum) {
		int status = 0;
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteCancelSm (SequenceNumber (), messageId);
		int result = SendRequest (pdu);
		seqNum = pdu.ReadHeader (ref status).SequenceNumber;
		return result;
	}

	/// <summary>
	/// Each Add and Remove pair uses Delegate.Combine or Delegate.Remove. Removing the last handler
	/// sets the field back to null, which the Raise methods treat as no handler.
	/// </summary>
	public void AddRawReceived (SessionAckHandler e) {
		_raw_received = Delegate.Combine (_raw_received, e) as SessionAckHandler;
	}

	public void RemoveRawReceived (SessionAckHandler e) {
		_raw_received = Delegate.Remove (_raw_received, e) as SessionAckHandler;
	}

	public void AddMessageReceived (SubmitMessageHandler e) {
		_message_received = Delegate.Combine (_message_received, e) as SubmitMessageHandler;
	}

	public void RemoveMessageReceived (SubmitMessageHandler e) {
		_message_received = Delegate.Remove (_message_received, e) as SubmitMessageHandler;
	}

	public void AddSubmitResponded (ResponseHandler e) {
		_submit_responded = Delegate.Combine (_submit_responded, e) as ResponseHandler;
	}

	public void RemoveSubmitResponded (ResponseHandler e) {
		_submit_responded = Delegate.Remove (_submit_responded, e) as ResponseHandler;
	}

	public void AddStatusReported (SubmitMessageExHandler e) {
		_status_reported = Delegate.Combine (_status_reported, e) as SubmitMessageExHandler;
	}

	public void RemoveStatusReported (SubmitMessageExHandler e) {
		_status_reported = Delegate.Remove (_status_reported, e) as SubmitMessageExHandler;
	}

	public void AddQueryResponded (ReportHandler e) {
		_query_responded = Delegate.Combine (_query_responded, e) as ReportHandler;
	}

	public void RemoveQueryResponded (ReportHandler e) {
		_query_responded = Delegate.Remove (_query_responded, e) as ReportHandler;
	}

	public void AddCancelResponded (AckHandler e) {
		_cancel_responded = Delegate.Combine (_cancel_responded, e) as AckHandler;
	}

	public void RemoveCancelResponded (AckHandler e) {
		_cancel_responded = Delegate.Remove (_cancel_responded, e) as AckHandler;
	}

	public void AddTraceProtocol (AddressLookupHandler e) {
		_trace_protocol = Delegate.Combine (_trace_protocol, e) as AddressLookupHandler;
	}

	public void RemoveTraceProtocol (AddressLookupHandler e) {
		_trace_protocol = Delegate.Remove (_trace_protocol, e) as AddressLookupHandler;
	}
}
#endregion
