using System;

/// <summary>
/// The analyser's processing as the real-time channel manager starts and stops it with its channel: started, its
/// thread runs; stopped, the thread is asked to stop and waited for (forced down after a minute, as the registry
/// does); a reserved channel's analyser is only halted, its thread kept for the next start. Id is the analyser's own
/// id, under which it subscribes to the channel's streams and events.
/// </summary>
internal partial class ChannelAnalyser
{
	private readonly Guid _id = Guid.NewGuid();

	public Guid Id
	{
		get { return _id; }
	}

	public void StartAllProcessing()
	{
		Start();
	}

	public void StopAllProcessing()
	{
		if (!StopAndWait(60000))
			ForceStop();
	}

	public void StopReservedProcessing()
	{
		Halt();
	}
}
