internal sealed class KeepAliveWorker : ThreadWorker {
	SmppSession _session;
	int _first_time;
	int _second_time;

	public KeepAliveWorker(SmppSession session) : base(true) {
		_session = session;
		Start();
	}

	public override void Run() {
		base.Run();

		while ( true ) {
			if (IsStopped())
				break;

			_session.RequestQueue.Reset();
			if (_session.RequestQueue.Wait(_session.PollIntervalSeconds * 1000) == OperationResult.Signaled)
				continue;

			int difference = _second_time - _first_time;
			if (!IsStopped()) {
				_first_time = ConversionHelpers.GetCurrentMillis();
				if ((difference < 0 || difference / 1000 >= _session.InactivityLimitSeconds) 
					|| (_session.SendEnquireLink() != 0)) 
				{
					SmppSession session = _session;
					_session.RaiseError(-1);

					if (session.Transmitter != null) {
						session.Transmitter.Stop();
						session.Transmitter.Join();
					}
					Stop();

					_session.ActiveConnection.Disconnect();
				}
			}
		}
	}

	public void MarkRequestSent () {
		_second_time = ConversionHelpers.GetCurrentMillis();
	}
}
