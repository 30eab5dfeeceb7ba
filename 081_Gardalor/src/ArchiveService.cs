using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;

/// <summary>
/// Gives archive frame receivers over the local archive reader; fragments are not supported.
/// </summary>
internal class ArchiveService : IService, IArchiveHttpApiService
{
    private readonly ArchiveReader _archiveReader;

    public ArchiveService(ArchiveReader archiveReader)
    {
        _archiveReader = archiveReader;
    }

    public IFramesReceiver GetFramesReceiver(ArchiveFramesReceiverParams receiverParams,
                                             IFramesDistributor framesDistributor,
                                             int maxBufferedVideoFrames,
                                             User user = null,
                                             ServerUrls forceServerUrls = null)
    {
        // The user and forced server urls are ignored; it always reads the main channel of the
        // local archive.
        return new ArchiveFramesReceiver(receiverParams, framesDistributor, maxBufferedVideoFrames, new ArchiveChannelSource(_archiveReader), ArchiveChannelType.Main);
    }

    public IFragmentsReceiver CreateFragmentsReceiver(AuthInfo authInfo)
    {
        throw new NotSupportedException();
    }
}
