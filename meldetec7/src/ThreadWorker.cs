/*
 * Wraps a background thread that runs the overridable Run. Stop only sets a volatile flag that Run
 * loops poll, and Join returns once that flag is set, not when the thread ends.
 */
using System.Threading;

internal class ThreadWorker {
	private Thread _thread;
	private volatile bool _stop;

	/// <summary>
	/// When createSuspended is true, the thread does not start until Start is called. Every worker
	/// here passes true.
	/// </summary>
	public ThreadWorker (bool createSuspended) {
		_thread = new Thread (new ThreadStart (Execute));
		_thread.IsBackground = true;
		_stop = false;
		if (!createSuspended)
			_thread.Start();
	}

	private void Execute () {
		Run();
	}

	public virtual void Release() {
	}
	
	public virtual void Run () {
	}

	public void Start () {
		_thread.Start ();
	}
	
	public void Stop () {
		_stop = true;
	}
	
	public uint Join () {
		uint res = 0;
		while (!IsStopped())
			;
		return res;
	}
	
	public bool IsStopped () {
		return _stop;
	}
}
