using System;
using System.Net;
using System.ComponentModel;

#region Overrides

internal sealed class SmppClient : SmppSession {
	int _flags;
	SessionAckHandler _data_received;
	SubmitMessageHandler _submit_responded;
	ResponseHandler _delivery_reported;
	SubmitMessageExHandler _message_received;
	ReportHandler _query_responded;
	AckHandler _status_reported;
	AddressLookupHandler _message_filter;
	uint _sequence_number;

	protected internal SmppClient (Component component): base (component) {
		_sequence_number = 1;
		_flags = 0;
	}

	private uint SequenceNumber () {
		uint result;
		lock (this)
		{
			result = _sequence_number;
			if (_sequence_number == Int32.MaxValue)
				 _sequence_number = 1;
			else
				 _sequence_number++;
		}
		return result;
	}

	protected internal override PacketBase CreatePdu (ClientSocket socket) {
		return new SmppPdu (socket);
	}

	protected override int GetSupportedFlags() {
		return 8;
	}

	protected internal override bool ApplyFilter (FilterAction action, PacketBase packet) {
		string local, remote, body;
		uint cmd_id, cmd_status, seq_num;
		bool result = false;
		if (_message_filter != null) {
			cmd_id = (uint)(packet as SmppPdu).GetCommandId();
			cmd_status = (uint)(packet as SmppPdu).GetCommandStatus();
			seq_num = (packet as SmppPdu).GetSequenceNumber();
			body = BinaryTextConverter.BytesToBinary((packet as SmppPdu).Buffer);
			try {
				local = (ActiveConnection.NetSocket.LocalEndPoint as IPEndPoint).Address.ToString() + ":" + (ActiveConnection.NetSocket.LocalEndPoint as IPEndPoint).Port.ToString();
				remote = (ActiveConnection.NetSocket.RemoteEndPoint as IPEndPoint).Address.ToString() + ":" + (ActiveConnection.NetSocket.RemoteEndPoint as IPEndPoint).Port.ToString();
				switch (action) {
				  case FilterAction.Incoming:
					_message_filter(this, remote, local, ref cmd_id, ref seq_num, ref body);
					break;
				  case FilterAction.Outgoing:
					_message_filter(this, local, remote, ref cmd_id, ref seq_num, ref body);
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

	protected internal override bool RaiseMessageReceived (PacketBase packet) {
		string hexpdu;
		SmppPdu pdu = (SmppPdu)packet;
		byte[] flatpdu = pdu.Buffer;
		int offset = pdu.GetHeaderLength();
		byte[] data = pdu.Buffer;
		int length = (data != null) ? data.Length : 0;
		hexpdu = BinaryTextConverter.BytesToBinary(ConversionHelpers.SliceBytes(flatpdu, offset, length));
		if (_data_received != null)
			_data_received(this, pdu.GetSequenceNumber(), pdu.GetCommandId(), pdu.GetCommandStatus(), hexpdu);
		return true;
	}

	protected internal override int SendEnquireLink() {
		SmppPdu pdu = new SmppPdu(ActiveConnection);
		pdu.WriteEnquireLink(SequenceNumber());
		return SendRequest(pdu);
	}

	protected internal int Bind (string systemId, string password, int ton, int npi, string addressRange, BindKind kind, int version, string options) {
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.ReadBindPdu (SequenceNumber (), systemId, password, ton, npi, addressRange, kind, version, options);
		PacketBase response = null;
		return BindAndWait (pdu, ref response);
	}

	protected internal int Unbind () {
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteUnbind (SequenceNumber ());
		PacketBase response = null;
		return UnbindAndWait (pdu, ref response);
	}

	protected internal override bool RaiseSubmitResponse (PacketBase packet) {
		MessageType type = default (MessageType);
		string service_type = null, source = null;
		int source_ton = 0, source_npi = 0;
		string destination = null;
		int dest_ton = 0, dest_npi = 0;
		string text = null;
		DataCoding coding = default (DataCoding);
		string user_data_header = null, optional_parameters = null, message_id = null;
		int status = 0, esm_class = 0, protocol_id = 0;
		DateTime timestamp = DateTime.MinValue;
		SmppPdu response;
		bool result = false;
		((SmppPdu)packet).ReadMessageFields (ref type, ref service_type, ref source, ref source_ton, ref source_npi, ref destination, ref dest_ton, ref dest_npi,
		                                     ref text, ref coding, ref user_data_header, ref optional_parameters, ref message_id, ref esm_class, ref protocol_id, ref timestamp, _flags);
		if (type == MessageType.Deliver) {
			if (_submit_responded != null) {
				if (SendTicks == 0) {
					text = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
					coding = DataCoding.Default;
					user_data_header = "";
					SendTicks = NextReminderCount ();
				}
				else if (SendTicks > 0)
					SendTicks--;
				_submit_responded (this, source, source_ton, source_npi, destination, dest_ton, dest_npi, text, coding, user_data_header, optional_parameters, message_id, ref status);
				result = true;
			}
		}
		else if (_message_received != null) {
			_message_received (this, service_type, source, source_ton, source_npi, destination, dest_ton, dest_npi, esm_class, protocol_id, text, message_id, ref status);
			result = true;
		}
		if (status != 0) {
			response = new SmppPdu (ActiveConnection);
			response.WriteResponsePdu (packet, status);
			SendResponse (response);
			result = false;
		}
		return result;
	}

	protected internal override bool RaiseDeliveryReport (PacketBase packet) {
		SmppPdu pdu;
		bool result = false;
		pdu = (SmppPdu)packet;
		pdu.ReadResponse ();
		if (_delivery_reported != null) {
			_delivery_reported (this, pdu.GetSequenceNumber (), pdu.Status, pdu.MessageId);
			result = true;
		}
		return result;
	}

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

	protected internal override bool RaiseStatusReport (PacketBase packet) {
		int status = 0, command_status = 0;
		bool result = false;
		if (_status_reported != null) {
			((SmppPdu)packet).ReadStatusInto (ref command_status);
			_status_reported (this, ((SmppPdu)packet).ReadHeader (ref status).SequenceNumber, command_status);
			result = true;
		}
		return result;
	}

	protected internal override bool HandleUnbind (PacketBase packet) {
		State = SessionState.Unbound;
		return true;
	}

	protected internal int SendRaw (int commandId, int commandStatus, string body, ref uint seqNum) {
		int status = 0;
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteRawPdu ((uint)commandId, (uint)commandStatus, seqNum, body);
		int result = SendAndWait (pdu);
		seqNum = pdu.ReadHeader (ref status).SequenceNumber;
		return result;
	}

	protected internal int SubmitShortMessage (string systemId, string password, int ton, int npi, string addressRange) {
		int result = Open ();
		if (State == SessionState.Connected) {
			result = Bind (systemId, password, ton, npi, addressRange, BindKind.Reader, 3, "");
			if (result == 0)
				State = SessionState.Bound;
		}
		return result;
	}

	protected internal int SubmitWithConfig (string systemId, string password, int ton, int npi, string addressRange, BindKind kind, int version, string options) {
		MessageBuilder config;
		int result;
		try {
			config = new MessageBuilder (options);
		}
		catch (ParseException) {
			return -5;
		}
		if (config.HasKey ("smpp.sequence-number"))
			_sequence_number = (uint)ConversionHelpers.ParseIntOrDefault (config.GetValue ("smpp.sequence-number", ""), (int)_sequence_number);
		_flags = 0;
		if (config.HasKey ("smpp.7bit-packing") && config.GetValue ("smpp.7bit-packing", "") == "1")
			_flags |= 15;
		if (config.HasKey ("smpp.smsc-encoding")) {
			if (ConversionHelpers.ToLowerText (config.GetValue ("smpp.smsc-encoding", "")) == "ia5")
				_flags |= 16;
			else if (ConversionHelpers.ToLowerText (config.GetValue ("smpp.smsc-encoding", "")) == "iso-8859-1")
				_flags |= 32;
			else if (ConversionHelpers.ToLowerText (config.GetValue ("smpp.smsc-encoding", "")) == "hp-roman-8")
				_flags |= 64;
		}
		else
			_flags |= 16;
		result = Open ();
		if (State == SessionState.Connected) {
			result = Bind (systemId, password, ton, npi, addressRange, kind, version, options);
			if (result == 0)
				State = SessionState.Bound;
		}
		return result;
	}

	protected internal int EnsureBound () {
		int result = 0;
		if (State == SessionState.Bound) {
			result = Unbind ();
			if (result == 0)
				result = Close ();
		}
		return result;
	}

	protected internal int SubmitAndGetId (string destination, int destTon, int destNpi, string sender, int senderTon, int senderNpi, string text, DataCoding coding, string userDataHeader, int options, ref string messageId) {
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
				pdu.WriteSubmitMulti (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, DateTime.MinValue, DateTime.MinValue, "", _flags, 0, "");
			else
				pdu.WriteSubmitSm (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, DateTime.MinValue, DateTime.MinValue, "", _flags, 0, "");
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

	protected internal int SubmitWithValidity (string destination, int destTon, int destNpi, string sender, int senderTon, int senderNpi, string text, DataCoding coding, string userDataHeader, int options, DateTime schedule, DateTime expiry, string serviceType, int priority, string parameters, ref string messageId) {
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
				pdu.WriteSubmitMulti (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, schedule, expiry, serviceType, _flags, priority, parameters);
			else
				pdu.WriteSubmitSm (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, schedule, expiry, serviceType, _flags, priority, parameters);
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

	protected internal int SubmitWithValidityCode (string destination, int destTon, int destNpi, string sender, int senderTon, int senderNpi, string text, DataCoding coding, string userDataHeader, int options, DateTime schedule, DateTime expiry, string serviceType, int priority, string parameters, ref uint seqNum) {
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
				pdu.WriteSubmitMulti (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, schedule, expiry, serviceType, _flags, priority, parameters);
			else
				pdu.WriteSubmitSm (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, options, schedule, expiry, serviceType, _flags, priority, parameters);
			result = SendAndWait (pdu);
			seqNum = pdu.ReadHeader (ref status).SequenceNumber;
		}
		catch (ParseException) {
			result = -5;
		}
		return result;
	}

	protected internal int SubmitPlain (string destination, int destTon, int destNpi, string sender, int senderTon, int senderNpi, string text, int coding, string userDataHeader, string parameters, ref string messageId) {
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
			pdu.WriteDataSm (SequenceNumber (), destination, destTon, destNpi, sender, senderTon, senderNpi, text, coding, userDataHeader, _flags, parameters);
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

	protected internal int QueryStatus (string messageId, ref uint seqNum) {
		int status = 0;
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteQuerySm (SequenceNumber (), messageId);
		int result = SendAndWait (pdu);
		seqNum = pdu.ReadHeader (ref status).SequenceNumber;
		return result;
	}

	protected internal int CancelMessage (string messageId, ref uint seqNum) {
		int status = 0;
		SmppPdu pdu = new SmppPdu (ActiveConnection);
		pdu.WriteCancelSm (SequenceNumber (), messageId);
		int result = SendAndWait (pdu);
		seqNum = pdu.ReadHeader (ref status).SequenceNumber;
		return result;
	}

	public void AddDataReceived (SessionAckHandler e) {
		_data_received = Delegate.Combine (_data_received, e) as SessionAckHandler;
	}

	public void RemoveDataReceived (SessionAckHandler e) {
		_data_received = Delegate.Remove (_data_received, e) as SessionAckHandler;
	}

	public void AddSubmitResponded (SubmitMessageHandler e) {
		_submit_responded = Delegate.Combine (_submit_responded, e) as SubmitMessageHandler;
	}

	public void RemoveSubmitResponded (SubmitMessageHandler e) {
		_submit_responded = Delegate.Remove (_submit_responded, e) as SubmitMessageHandler;
	}

	public void AddDeliveryReported (ResponseHandler e) {
		_delivery_reported = Delegate.Combine (_delivery_reported, e) as ResponseHandler;
	}

	public void RemoveDeliveryReported (ResponseHandler e) {
		_delivery_reported = Delegate.Remove (_delivery_reported, e) as ResponseHandler;
	}

	public void AddMessageReceived (SubmitMessageExHandler e) {
		_message_received = Delegate.Combine (_message_received, e) as SubmitMessageExHandler;
	}

	public void RemoveMessageReceived (SubmitMessageExHandler e) {
		_message_received = Delegate.Remove (_message_received, e) as SubmitMessageExHandler;
	}

	public void AddQueryResponded (ReportHandler e) {
		_query_responded = Delegate.Combine (_query_responded, e) as ReportHandler;
	}

	public void RemoveQueryResponded (ReportHandler e) {
		_query_responded = Delegate.Remove (_query_responded, e) as ReportHandler;
	}

	public void AddStatusReported (AckHandler e) {
		_status_reported = Delegate.Combine (_status_reported, e) as AckHandler;
	}

	public void RemoveStatusReported (AckHandler e) {
		_status_reported = Delegate.Remove (_status_reported, e) as AckHandler;
	}

	public void AddMessageFilter (AddressLookupHandler e) {
		_message_filter = Delegate.Combine (_message_filter, e) as AddressLookupHandler;
	}

	public void RemoveMessageFilter (AddressLookupHandler e) {
		_message_filter = Delegate.Remove (_message_filter, e) as AddressLookupHandler;
	}
}
#endregion
