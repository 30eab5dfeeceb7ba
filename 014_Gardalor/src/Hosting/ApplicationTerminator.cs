using System;
using System.Threading;

/// <summary>
/// Ends a run: the first Terminate call sets the exit code and message and wakes whoever waits
/// for the end; later calls change nothing.
/// </summary>
public class ApplicationTerminator : IAppTerminator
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

	public void TerminateApplication(int code, string message)
	{
		Terminate(code, message);
	}

	public void TerminateGalsaVel(int code, string message)
	{
		Terminate(code, message);
	}

	/// <summary>The server saves its settings as they change, so the action runs at once.</summary>
	public void SaveSettingsBeforeQuit(System.Action action)
	{
		action();
	}

	/// <summary>Ends this run (code 12) and starts the program again.</summary>
	public void RestartApplication(RestartReason reason, string message)
	{
		Terminate(12, reason + ": " + message);
		ApplicationHost.StartNewProcessAndExecute(12);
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
