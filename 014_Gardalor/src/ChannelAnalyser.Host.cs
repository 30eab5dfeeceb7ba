/// <summary>
/// The analyser as ServerHost drives it (under its older name Analyser): start, ask to stop, wait
/// for the stop up to a timeout and force down one that did not stop, as ChannelAnalyserRegistry
/// does; and the settings the server sets on it.
/// </summary>
internal partial class ChannelAnalyser
{
	private readonly AnalyserSettings _settings = new AnalyserSettings();

	/// <summary>
	/// The settings the server sets on every analyser: whether it works on the channel's
	/// alternate stream.
	/// </summary>
	internal sealed class AnalyserSettings
	{
		public volatile bool UseAlternateStream;
	}

	internal AnalyserSettings Settings
	{
		get { return _settings; }
	}

	public void Initialize()
	{
		Start();
	}

	/// <summary>
	/// Asks the thread to stop, without waiting.
	/// </summary>
	public void Stop()
	{
		Release();
	}

	/// <summary>
	/// Waits up to timeoutMs for the thread to stop; true once it has stopped.
	/// </summary>
	public bool Has(int timeoutMs)
	{
		return StopAndWait(timeoutMs);
	}

	/// <summary>
	/// Forces down a thread that did not stop in time; true when no thread is left running.
	/// </summary>
	public bool IsEmpty()
	{
		ForceStop();
		return !IsRunning;
	}
}
