internal sealed class RequestWorker : ThreadWorker {
	internal SmppSession Session;
	internal ClientSocket Request;
	internal bool IsPersistent;

	public RequestWorker(SmppSession session, ClientSocket request = null) : base(true) {
		Session = session;
		if (request == null) {
			Request = Session.ActiveConnection;
			IsPersistent = false;
		}
		else {
			Request = request;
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

			PacketBase pdu = Session.CreatePdu (Request);
			if (pdu.Receive(Request))
				Session.HandlePdu(pdu);
			else {
				if (!IsStopped()) {
					if (IsPersistent) {
						Request = null;
						Stop();
						Session.Workers.Remove (this);
						Session.WorkerFinished (this);
					}
					else {
						if (Session.KeepAlive != null)
							Session.KeepAlive.Stop();
						Stop();
						Session.RequestQueue.Signal();
						Session.ResponseQueue.Signal();
						Session.PendingRequests.ExpireAll();
						Request.Disconnect();
					}
				}

				if (!IsPersistent)
					Session.RaiseError (Request.GetLastError());
			}
		}
	}
}
