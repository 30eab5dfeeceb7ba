/*
 * Turns replication into an archive channel. Construction fails unless the host reports itself as
 * a replication server, and a ReplicationSynchronizer then supplies a UTC time window that moves
 * with the clock, plus a due flag. GetVideoSynchronizationSource must run before Synchronize,
 * because Synchronize pushes fresh bounds into the SyncWindow that method created and then
 * switches synchronization on or off.
 */
using System;
using Gardalor.Archiving.ExternalSync;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

class ReplicationArchive : ArchiveChannelBase
{
	
	private SyncWindow _replicationIntervalSource = null;
	private readonly ReplicationSynchronizer _synchronizationParamProvider;
	private readonly IReplicationServerInfo _replicationServerInfo;

	protected override double Capacity
	{
		get { return 60000; }
	}

	public ReplicationArchive(
		Guid channelId,
		ArchiveFramesWriter archiveFramesWriterStream,
		ArchiveTypes archiveType,
		ReplicationSheduler replicationSheduler)
		:
		base(channelId, archiveFramesWriterStream, archiveType)
	{
		_replicationServerInfo = new ReplicationServerInfo();
		try
		{
			// Any exception in this block, including this one, is caught below and rethrown
			// wrapped, so the server-check message ends up as the inner exception.
			if (_replicationServerInfo.IsReplicationServer == false)
				throw new ArchiveExternalSyncException("Обнаружен запуск репликации не на репликационном сервер.");

			_synchronizationParamProvider =
				new ReplicationSynchronizer(replicationSheduler, _replicationServerInfo);
		}
		catch (Exception e)
		{
			throw new ArchiveExternalSyncException("Ошибка при конструировании Репликационного синхронизатора.", e);
		}
	}

	public override void Synchronize()
	{
		// Bounds are re-read on every call because the synchronizer computes them from the current
		// clock.
		_replicationIntervalSource.MinStartTime = _synchronizationParamProvider.MinStartTime;
		_replicationIntervalSource.MaxEndTime = _synchronizationParamProvider.MaxEndTime;

		ChangeSynchronizableStateVideo(_synchronizationParamProvider.IsSyncDue);
	}

	public override void NotifyAboutRealtimeVideoFrame(RawFrameWrapper rawFrame)
	{
	}

	protected override IDateQueue GetVideoSynchronizationSource()
	{
		_replicationIntervalSource = new SyncWindow(_synchronizationParamProvider.MinStartTime, _synchronizationParamProvider.MaxEndTime);
		return _replicationIntervalSource;
	}

	protected override void ReleaseResources()
	{
		// The using block disposes the window captured on entry even though the field is cleared
		// inside it; a null field disposes nothing.
		using (_replicationIntervalSource)
		{
			_replicationIntervalSource = null;
		}
	}
}
