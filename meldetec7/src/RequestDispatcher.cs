/// <summary>
/// Accepts inbound connections on the session's listener in a background loop. Each accepted socket
/// gets the session's write timeout and a started RequestWorker, which is added to Workers. A
/// failed accept just retries.
/// </summary>
internal sealed class RequestDispatcher : ThreadWorker {
	SmppSession _session;
	
	public RequestDispatcher (SmppSession session) : base (true) {
		_session = session;
		Start ();
	}

	~RequestDispatcher () {
	}

	public override void Run () {
		base.Run();

		while ( true ) {
			
			if (IsStopped())
				break;

			if (IsStopped())
				continue;

			try {
				ClientSocket client = new ClientSocket();
				if (!_session.InboundListener.AcceptInto((SecureClientSocket)client))
					continue;
				client.WriteTimeout = _session.GetSocketTimeout();
				RequestWorker worker = new RequestWorker(_session, client);
				worker.Start();
				_session.Workers.Add (worker);
			}
			finally {
			}
		}
	}
}
