using System;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;

/// <summary>
/// The server's side of a channel's analyser (the decoding side is 097's part): its switch, its
/// run/stop cycle as ChannelAnalyserRegistry and the server drive it, and the channel and saved
/// state it was made for (ChannelAnalyser.Create.cs makes it).
/// </summary>
internal partial class ChannelAnalyser : IDisposable
{
	/// <summary>
	/// The switch the registry sets on every analyser (SetAnalysersEnabled): while off, the
	/// analyser runs but analyses nothing.
	/// </summary>
	internal sealed class AnalysisSwitch
	{
		public volatile bool _analysisEnabled = true;
	}

	internal readonly AnalysisSwitch _analysisSwitch = new AnalysisSwitch();

	/// <summary>
	/// Set when an analyser could not write to the events database; the server's load check reads and
	/// clears it.
	/// </summary>
	internal static volatile bool HasDbWriteProblem;

	private readonly object _runSyncRoot = new object();
	private readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);
	private Thread _worker;
	private volatile bool _isHalted;
	private bool _isDisposed;
	private SecChannel _channelDef;

	private Guid ChannelId
	{
		get { return _channelDef != null ? _channelDef.Id : Guid.Empty; }
	}

	private bool IsRunning
	{
		get
		{
			var worker = _worker;
			return worker != null && worker.IsAlive;
		}
	}

	/// <summary>
	/// Start: runs the analyser's thread; a running analyser is left as it is, a halted one goes
	/// on.
	/// </summary>
	internal void Start()
	{
		lock (_runSyncRoot)
		{
			if (_isDisposed)
				throw new ObjectDisposedException(GetType().Name);

			_isHalted = false;
			if (IsRunning)
				return;

			_stopRequested.Reset();
			_worker = new Thread(Run)
			{
				IsBackground = true,
				Name = "ChannelAnalyser " + ChannelId
			};
			_worker.Start();
		}
	}

	/// <summary>
	/// Halt: the thread stays, analysis stops until the next start.
	/// </summary>
	internal void Halt()
	{
		_isHalted = true;
	}

	/// <summary>
	/// Asks the thread to stop, without waiting.
	/// </summary>
	public void Release()
	{
		_stopRequested.Set();
	}

	/// <summary>
	/// Asks the thread to stop and waits for it up to timeoutMs; true once it has stopped.
	/// </summary>
	internal bool StopAndWait(int timeoutMs)
	{
		Release();
		var worker = _worker;
		return worker == null || worker.Join(timeoutMs);
	}

	public bool IsSlotAvailable(int timeoutMs)
	{
		return StopAndWait(timeoutMs);
	}

	/// <summary>
	/// Forces down a thread that did not stop in time; true when no thread is left running.
	/// </summary>
	internal void ForceStop()
	{
		Release();
		var worker = _worker;
		if (worker == null || !worker.IsAlive)
			return;

		ErrorLogger.LogError(string.Format("Analyser of channel {0} did not stop in time and is aborted", ChannelId));
		worker.Abort();
	}

	public bool IsDeviceAvailable()
	{
		ForceStop();
		return !IsRunning;
	}

	public void Dispose()
	{
		lock (_runSyncRoot)
		{
			if (_isDisposed)
				return;
			_isDisposed = true;
		}

		if (!StopAndWait(5000))
			ForceStop();
		ReleaseInputs();
	}

	private void Run()
	{
		try
		{
			var inputs = GetInputWaitHandles();
			while (WaitHandle.WaitAny(inputs, InputWaitMs) != 0)
				ProcessInputs();
		}
		catch (ThreadAbortException)
		{
			Thread.ResetAbort();
		}
	}
}
