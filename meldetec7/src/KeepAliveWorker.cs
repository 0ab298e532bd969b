/// <summary>
/// Runs the keep-alive loop on its own thread. Each poll interval that passes without RequestSignal
/// being raised, it checks whether the previous enquire-link was answered in time and then sends
/// another. If the answer was missed or the send fails, it reports -1, stops the reader and
/// disconnects.
/// </summary>
internal sealed class KeepAliveWorker : ThreadWorker {
	SmppSession _session;
	int _sent_time;
	int _answered_time;

	public KeepAliveWorker(SmppSession session) : base(true) {
		_session = session;
		Start();
	}

	public override void Run() {
		base.Run();

		while ( true ) {
			if (IsStopped())
				break;

			_session.RequestSignal.Reset();
			if (_session.RequestSignal.Wait(_session.PollIntervalSeconds * 1000) == OperationResult.Signaled)
				continue;

			// MarkAnswered records the answer time, so this is negative when no answer has come
			// since the last send. Both times start at 0, so the first pass sees 0 and passes.
			int difference = _answered_time - _sent_time;
			if (!IsStopped()) {
				_sent_time = ConversionHelpers.GetCurrentMillis();
				if ((difference < 0 || difference / 1000 >= _session.ResponseTimeoutSeconds) 
					|| (_session.SendEnquireLink() != 0)) 
				{
					_session.RaiseError(-1);

					if (_session.Reader != null) {
						_session.Reader.Stop();
						_session.Reader.Join();
					}
					Stop();

					_session.ActiveConnection.Disconnect();
				}
			}
		}
	}

	public void MarkAnswered () {
		_answered_time = ConversionHelpers.GetCurrentMillis();
	}
}
