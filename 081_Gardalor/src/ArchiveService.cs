/*
 * Exposes archive reading as a service: each frames-receiver request is answered with a receiver
 * that reads from the single injected ArchiveReader over the main archive channel, and fragment
 * receivers are not supported.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;

internal class ArchiveService : IService, ArchiveScheduler
{
    private readonly ArchiveReader _archiveReader;

    public ArchiveService(ArchiveReader archiveReader)
    {
        _archiveReader = archiveReader;
    }

    public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams,
                                             Gardalor.Archiving.FrameCallback framesDistributor,
                                             int maxBufferedVideoFrames,
                                             User user = null,
                                             string forceServerUrl = null)
    {
        // The user and forceServerUrl arguments are ignored, and each call wraps the same reader
        // in a new ReaderSource.
        return new ArchiveReadFramesReceiver(receiverParams, framesDistributor, maxBufferedVideoFrames, new ReaderSource(_archiveReader), ArchiveChannelType.Main);
    }

    public IFragmentsProvider CreateFragmentsReceiver(AuthInfo authInfo)
    {
        throw new NotSupportedException();
    }
}
