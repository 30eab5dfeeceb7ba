/*
 * Validates three archive dependencies once at construction and passes the same instances to every
 * ArchiveEventsReader it creates. Each call returns a new reader that the caller owns and
 * disposes; disposing one reader does not affect the others. GetCommonConfig does not use the
 * stored dependencies and returns the InfoChannel configuration as it currently stands.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;

public class ClientNetworkSystemFabric : IService, IClientNetworkSystemFabric
{
    private readonly IArchiveServerInfoSource archiveInfoService;
    private readonly FrameDecodingService frameDecodingService;
    private readonly ArchiveFramesReceiverFabric archiveFramesReceiverFabric;

    public ClientNetworkSystemFabric(IArchiveServerInfoSource archiveInfoService, FrameDecodingService frameDecodingService,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric)
    {
        if (archiveInfoService == null)
            throw new System.ArgumentNullException(nameof(archiveInfoService));
        if (frameDecodingService == null)
            throw new System.ArgumentNullException(nameof(frameDecodingService));
        if (archiveFramesReceiverFabric == null)
            throw new System.ArgumentNullException(nameof(archiveFramesReceiverFabric));

        this.archiveInfoService = archiveInfoService;
        this.frameDecodingService = frameDecodingService;
        this.archiveFramesReceiverFabric = archiveFramesReceiverFabric;
    }

    public IArchiveEventsReader CreateArchiveEventsReader()
    {
        return new ArchiveEventsReader(archiveInfoService, frameDecodingService, archiveFramesReceiverFabric);
    }

    public CommonConfig GetCommonConfig()
    {
        return InfoChannel.Config;
    }
}
