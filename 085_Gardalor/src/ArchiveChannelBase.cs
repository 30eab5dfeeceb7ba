/*
 * Base for an archive channel: it holds the frames writer, channel id and archive type, and leaves
 * the date queue, capacity and resource cleanup to a subclass. StartSynchronization builds the
 * sync worker on the coordinator shared per server. Dispose releases subclass resources first,
 * then the worker.
 */
using System;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

internal abstract class ArchiveChannelBase : IDisposable, IArchiveSynchronizer
{
    private ArchiveFramesWriter _framesWriter;
    private Guid _channelId;
    private ArchiveTypes _archiveType;
    private ExternalArchiveSyncWorker _videoSynchronizationTask;


    protected abstract double Capacity { get; }

    public abstract void Synchronize();

    public abstract void NotifyAboutRealtimeVideoFrame(RawFrameWrapper rawFrame);

    protected abstract IDateQueue GetVideoSynchronizationSource();

    protected abstract void ReleaseResources();

    public ArchiveFramesWriter FramesWriter => _framesWriter;

    public Guid ChannelId => _channelId;

    public ArchiveTypes ArchiveType => _archiveType;


    protected ArchiveChannelBase(Guid channelId, ArchiveFramesWriter archiveFramesWriterStream, ArchiveTypes archiveType)
    {
        // Rejecting a null writer here means FramesWriter is never null after construction.
        if (archiveFramesWriterStream == null)
            throw new ArgumentNullException(nameof(archiveFramesWriterStream));

        _framesWriter = archiveFramesWriterStream;

        _channelId = channelId;

        _archiveType = archiveType;
    }

    public void StartSynchronization(FrameReceiver frameReceiver, FrameSourceInfo sourceInfo, IChannelReplicator context, Guid serverId)
    {
        var syncSrc = GetVideoSynchronizationSource();

        // GetInstance keys only by serverId, so channels of one server share a coordinator;
        // Capacity is passed as the worker's last argument.
        _videoSynchronizationTask = new ExternalArchiveSyncWorker(ChannelId, syncSrc, frameReceiver, sourceInfo, context, SyncCoordinator.GetInstance(serverId, ChannelId), Capacity);
    }
    
    public void Dispose()
    {
        ReleaseResources();

        // A using on a null reference does nothing, so Dispose before StartSynchronization is
        // harmless. The using keeps the original reference, so nulling the field inside still
        // disposes the worker.
        using (_videoSynchronizationTask)
        {
            _videoSynchronizationTask = null;
        }
    }

    protected void ChangeSynchronizableStateVideo(bool isSynchronizable)
    {
        // Copying the field to a local means a Dispose that nulls the field after the check cannot
        // cause a null dereference here.
        var task = _videoSynchronizationTask;
        if (task != null)
            task.IsEnabled = isSynchronizable;
    }
}
