/*
 * Holds the six archive-related dependencies and builds a new ArchiveEventsReader from them each
 * time CreateArchiveEventsReader is called. No reader is cached. Each reader gets its own disposal
 * flag and result merger, so disposing one stops only that reader's searches.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.Old;
using Gardalor.Config;

class ArchiveEventsService
    : IArchiveEventsProvider, IService
{
    private readonly ArchiveInfoProvider _archiveInfoService;
    private readonly FrameDecodingService _frameDecodingService;
    private readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
    private readonly IChannelsConfigReader _channelsConfigReader;
    private readonly IMultiServerConfigReader _multiServerConfigReader;
    private readonly IGeneralConfigParamsReader _generalConfigParams;

    /// <summary>
    /// No argument is checked here; the five null checks happen only when a reader is built, so a
    /// missing dependency surfaces on the first CreateArchiveEventsReader call.
    /// </summary>
    public ArchiveEventsService(
        ArchiveInfoProvider archiveInfoService,
        FrameDecodingService frameDecodingService,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        IChannelsConfigReader channelsConfigReader,
        IMultiServerConfigReader multiServerConfigReader,
        IGeneralConfigParamsReader generalConfigParams)
    {
        _archiveInfoService = archiveInfoService;
        _frameDecodingService = frameDecodingService;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _channelsConfigReader = channelsConfigReader;
        _multiServerConfigReader = multiServerConfigReader;
        _generalConfigParams = generalConfigParams;
    }

    public IArchiveEventsReader CreateArchiveEventsReader()
    {
        return new ArchiveEventsReader(
              _archiveInfoService,
              _frameDecodingService,
              _archiveFramesReceiverFabric,
              _channelsConfigReader,
              _multiServerConfigReader,
              _generalConfigParams);
    }
}
