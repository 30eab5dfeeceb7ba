using System;
using System.Threading;

/// <summary>
/// Ends a run: the first Terminate call sets the exit code and message and wakes whoever waits
/// for the end; later calls change nothing.
/// </summary>
public class ApplicationTerminator
{
	private readonly ManualResetEvent _terminated = new ManualResetEvent(false);
	private readonly object _syncRoot = new object();
	private bool _isTerminated;

	public int ExitCode { get; private set; }

	/// <summary>What runs, with the exit code, before the run's application is released (ServiceRun.Stop).</summary>
	public Action<int> BeforeRelease { get; private set; }

	public void Initialize(Action<int> beforeRelease)
	{
		BeforeRelease = beforeRelease;
	}

	public string Message { get; private set; }

	public void Terminate(int code, string message)
	{
		lock (_syncRoot)
		{
			if (_isTerminated)
				return;
			_isTerminated = true;
			ExitCode = code;
			Message = message;
		}
		_terminated.Set();
	}

	public WaitHandle Handle
	{
		get { return _terminated; }
	}

	public bool WaitForTermination(int millisecondsTimeout)
	{
		return _terminated.WaitOne(millisecondsTimeout);
	}
}
