/*
 * Runs an always-on channel whose date queue is a SynchronousFrameSender, built anew each time the
 * source is requested. Live frames feed that sender, and releasing resources disposes it, which
 * saves its intervals.
 */
using System;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

class UptimeArchive : ArchiveChannelBase
{
	SynchronousFrameSender _synchronousFrameSender = null;

	protected override double Capacity 
	{
		get { return 0; }
	}

	public UptimeArchive(
		Guid channelId, 
		ArchiveFramesWriter archiveFramesWriterStream)
		: base(channelId, archiveFramesWriterStream, ArchiveTypes.Uptime)
	{
	}

	public override void Synchronize()
	{
		// Данный синхронизатор всегда работает
		ChangeSynchronizableStateVideo(true);
	}

	public override void NotifyAboutRealtimeVideoFrame(RawFrameWrapper rawFrame)
	{
		// Throws if called before GetVideoSynchronizationSource or after ReleaseResources, since
		// the sender is null then.
		_synchronousFrameSender.NotifyAboutRealtimeVideoFrame(rawFrame);
	}

	protected override IDateQueue GetVideoSynchronizationSource()
	{
		_synchronousFrameSender = new SynchronousFrameSender(ChannelId);
		// Saved intervals are loaded before the sender is returned, so the first dequeue already
		// sees them.
		_synchronousFrameSender.LoadIntervals();
		return _synchronousFrameSender;
	}

	protected override void ReleaseResources()
	{
		using (_synchronousFrameSender)
		{
			_synchronousFrameSender = null;
		}
	}
}
