/// <summary>
/// Reads PDUs from one socket in a loop and hands each one to the session. A worker built with a
/// socket serves an accepted connection and removes itself from Workers when a read fails. One
/// built without a socket uses ActiveConnection. When its read fails, it stops keep-alive, wakes
/// both signals, expires pending requests, disconnects and raises the socket's last error.
/// </summary>
internal sealed class RequestWorker : ThreadWorker {
	internal SmppSession Session;
	internal ClientSocket Socket;
	internal bool IsPersistent;

	public RequestWorker(SmppSession session, ClientSocket socket = null) : base(true) {
		Session = session;
		if (socket == null) {
			Socket = Session.ActiveConnection;
			IsPersistent = false;
		}
		else {
			Socket = socket;
			IsPersistent = true;
		}
	}

	~RequestWorker () {
	}
	
	public override void Run () {
		base.Run ();
		while ( true ) {
			if (IsStopped())
				break;

			PacketBase pdu = Session.CreatePdu (Socket);
			if (pdu.Receive(Socket))
				Session.HandlePdu(pdu);
			else {
				if (!IsStopped()) {
					if (IsPersistent) {
						Socket = null;
						Stop();
						Session.Workers.Remove (this);
						Session.WorkerFinished (this);
					}
					else {
						if (Session.KeepAlive != null)
							Session.KeepAlive.Stop();
						Stop();
						Session.RequestSignal.Signal();
						Session.ResponseSignal.Signal();
						Session.PendingRequests.ExpireAll();
						Socket.Disconnect();
					}
				}

				if (!IsPersistent)
					Session.RaiseError (Socket.GetLastError());
			}
		}
	}
}
