using System;

/// <summary>
/// SEMA protocol client on the session core, with MessagePacket.
/// </summary>
internal sealed class SemaClient : SmppSession {
	Cimd2MessageHandler _message_received;
	StatusReportHandler _submit_responded;
	DeliveryReportHandler _status_reported;
	uint _sequence_number;
	string _originator;
	int _ton;
	int _npi;

	protected internal SemaClient () : base (null) {
		// 1 is the sequence number of the session initialisation.
		_sequence_number = 2;
		_originator = "";
	}

	private uint SequenceNumber () {
		lock (this) {
			uint result = _sequence_number;
			_sequence_number = _sequence_number == Int32.MaxValue ? 2 : _sequence_number + 1;
			return result;
		}
	}

	protected internal override PacketBase CreatePdu (ClientSocket socket) {
		return new MessagePacket (socket);
	}

	protected override int GetSupportedFlags () {
		return 4;
	}

	protected internal override void ReadSessionStatus (PacketBase response) {
		response.ReadInitializeResponse ();
	}

	/// <summary>MessagePacket has no keep-alive of its own: the idle session repeats its initialisation.</summary>
	protected internal override int SendEnquireLink () {
		MessagePacket packet = new MessagePacket (ActiveConnection);
		packet.WriteInitializeSession (_originator, _ton, _npi);
		return SendRequest (packet);
	}

	protected internal override bool RaiseQueryResponse (PacketBase packet) {
		KeepAliveWorker keepAlive = KeepAlive;
		if (keepAlive != null)
			keepAlive.MarkAnswered ();
		return true;
	}

	public void SetMessageReceivedCallback (Cimd2MessageHandler handler) {
		_message_received = handler;
	}

	public void SetSubmitResponseAsyncCallback (StatusReportHandler handler) {
		_submit_responded = handler;
	}

	public void SetStatusReportCallback (DeliveryReportHandler handler) {
		_status_reported = handler;
	}

	public int semaInitializeSession (string originator, int ton, int npi) {
		_originator = originator;
		_ton = ton;
		_npi = npi;
		int result = Open ();
		if (result == 0) {
			MessagePacket packet = new MessagePacket (ActiveConnection);
			packet.WriteInitializeSession (originator, ton, npi);
			PacketBase response = null;
			result = BindAndWait (packet, ref response);
			if (result == 0)
				State = SessionState.Bound;
		}
		return result;
	}

	private MessagePacket WriteSubmit (string destination, string originator, int ton, int npi, string content, DataCoding coding, string userDataHeader, int options) {
		if (NextIsReminder (ref ReceiveTicks)) {
			content = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
			coding = DataCoding.Default;
			userDataHeader = "";
		}
		MessagePacket packet = new MessagePacket (ActiveConnection);
		packet.WriteSubmitMessage (SequenceNumber (), originator, destination, ton, npi, content, coding, userDataHeader, options);
		return packet;
	}

	public int semaSubmitMessage (string destination, string originator, int ton, int npi, string content, DataCoding coding, string userDataHeader, int options, out string messageId, out DateTime timeStamp) {
		PacketBase response = null;
		int result = SubmitAndWait (WriteSubmit (destination, originator, ton, npi, content, coding, userDataHeader, options), ref response);
		messageId = result == 0 ? ((MessagePacket)response).MessageId : "";
		timeStamp = result == 0 ? ((MessagePacket)response).Timestamp : DateTime.MinValue;
		return result;
	}

	public int semaSubmitMessageAsync (string destination, string originator, int ton, int npi, string content, DataCoding coding, string userDataHeader, int options, out uint operationReference) {
		MessagePacket packet = WriteSubmit (destination, originator, ton, npi, content, coding, userDataHeader, options);
		operationReference = packet.GetSequenceNumber ();
		return SendRequest (packet);
	}

	protected internal override bool RaiseSubmitResponse (PacketBase packet) {
		MessagePacket response = (MessagePacket)packet;
		response.ReadResponse ();
		if (_submit_responded != null)
			_submit_responded (this, response.GetSequenceNumber (), response.Status, response.MessageId, response.Timestamp);
		return true;
	}

	protected internal override bool RaiseMessageReceived (PacketBase packet) {
		MessagePacket message = (MessagePacket)packet;
		string destination = "", originator = "", text = "", udh = "";
		int destinationTon = 0, destinationNpi = 0, originatorTon = 0, originatorNpi = 0;
		DataCoding coding = DataCoding.Default;
		DateTime timestamp = DateTime.Now;
		if (message.GetRecordKind () == MessageType.Deliver) {
			message.ReadDeliverMessage (ref originator, ref originatorTon, ref originatorNpi, ref destination, ref destinationTon, ref destinationNpi, ref text, ref coding, ref udh, ref timestamp);
			if (NextIsReminder (ref SendTicks)) {
				text = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
				coding = DataCoding.Default;
				udh = "";
			}
			if (_message_received != null)
				_message_received (this, destination, destinationTon, destinationNpi, originator, originatorTon, originatorNpi, text, coding, udh, timestamp);
		}
		else {
			string messageId = "";
			DateTime submitTime = DateTime.MinValue, doneTime = DateTime.MinValue;
			int status = 0, reason = 0;
			message.ReadStatusReport (ref messageId, ref submitTime, ref destination, ref destinationTon, ref destinationNpi, ref originator, ref originatorTon, ref originatorNpi, ref status, ref reason, ref doneTime);
			if (_status_reported != null)
				_status_reported (this, messageId, submitTime, destination, destinationTon, destinationNpi, originator, originatorTon, originatorNpi, status, reason, doneTime);
		}
		return true;
	}
}
