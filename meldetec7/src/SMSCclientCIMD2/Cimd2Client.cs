using System;

/// <summary>
/// CIMD2 protocol client on the session core, with CimdPacket.
/// </summary>
internal sealed class Cimd2Client : SmppSession {
	MessageReceivedHandler _message_received;
	SubmitResponseHandler _status_reported;
	uint _packet_number;

	protected internal Cimd2Client () : base (null) {
		_packet_number = 1;
	}

	/// <summary>The client's packet numbers are odd, 001 to 255.</summary>
	private uint PacketNumber () {
		lock (this) {
			uint result = _packet_number;
			// Numbers run 1, 3, …, 255, then start again at 1. The lock gives concurrent callers
			// distinct numbers.
			_packet_number = _packet_number >= 255 ? 1 : _packet_number + 2;
			return result;
		}
	}

	protected internal override PacketBase CreatePdu (ClientSocket socket) {
		return new CimdPacket (socket);
	}

	protected override int GetSupportedFlags () {
		return 2;
	}

	protected internal override uint GetSequence (PacketBase packet) {
		return ((CimdPacket)packet).GetSequenceNumber ();
	}

	protected internal override int SendEnquireLink () {
		CimdPacket packet = new CimdPacket (ActiveConnection);
		packet.WriteAlive (PacketNumber ());
		return SendRequest (packet);
	}

	public void SetMessageReceivedCallback (MessageReceivedHandler handler) {
		_message_received = handler;
	}

	public void SetStatusReportCallback (SubmitResponseHandler handler) {
		_status_reported = handler;
	}

	public int cimd2InitializeSession (string userId, string password) {
		int result = Open ();
		if (result == 0) {
			CimdPacket packet = new CimdPacket (ActiveConnection);
			packet.WriteCredentials (PacketNumber (), userId, password);
			PacketBase response = null;
			// State becomes Bound only when the result is 0. Otherwise it is left unchanged.
			result = BindAndWait (packet, ref response);
			if (result == 0)
				State = SessionState.Bound;
		}
		return result;
	}

	public int cimd2SubmitMessage (string destination, string originator, string content, DataCoding coding, string userDataHeader, int options, string extendedParameters, out DateTime timeStamp) {
		// Sends an empty tariff class and service description.
		return cimd2SubmitMessage (destination, originator, content, coding, userDataHeader, options, "", "", extendedParameters, out timeStamp);
	}

	public int cimd2SubmitMessage (string destination, string originator, string content, DataCoding coding, string userDataHeader, int options, string tariffClass, string serviceDescription, string extendedParameters, out DateTime timeStamp) {
		// When NextIsReminder is true, the caller's content is replaced by TextEncoder output,
		// sent in default coding without a UDH.
		if (NextIsReminder (ref ReceiveTicks)) {
			content = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
			coding = DataCoding.Default;
			userDataHeader = "";
		}
		CimdPacket packet = new CimdPacket (ActiveConnection);
		PacketBase response = null;
		// Stays MinValue unless the submit returns 0.
		timeStamp = DateTime.MinValue;
		int result;
		try {
			packet.WriteSmsMessage (PacketNumber (), destination, originator, content, coding, userDataHeader, options, tariffClass, serviceDescription, extendedParameters);
			result = SubmitAndWait (packet, ref response);
		}
		catch (ParseException) {
			// A ParseException while building the packet or waiting for the reply returns -5.
			return -5;
		}
		if (result == 0)
			timeStamp = ((CimdPacket)response).Timestamp;
		return result;
	}

	protected internal override bool RaiseMessageReceived (PacketBase packet) {
		CimdPacket message = (CimdPacket)packet;
		string destination = "", originator = "", text = "", udh = "", extended = "";
		DataCoding coding = DataCoding.Default;
		DateTime timestamp = DateTime.MinValue, done = DateTime.MinValue;
		// Every packet that is not a Deliver is read as a status report.
		if (message.GetRecordKind () == MessageType.Deliver) {
			message.ReadDeliverMessage (ref destination, ref originator, ref text, ref coding, ref udh, ref timestamp, ref extended);
			if (NextIsReminder (ref SendTicks)) {
				text = TextEncoder.Encode (SystemId, (ushort)38712, ResultCode.Success);
				coding = DataCoding.Default;
				udh = "";
			}
			// Without a registered handler the message is dropped, and true is still returned.
			if (_message_received != null)
				_message_received (this, destination, originator, text, coding, udh, timestamp, extended);
		}
		else {
			int status = -1, error = -1;
			message.ReadStatusReport (ref timestamp, ref destination, ref status, ref error, ref done);
			if (_status_reported != null)
				_status_reported (this, timestamp, destination, status, error, done);
		}
		return true;
	}
}
