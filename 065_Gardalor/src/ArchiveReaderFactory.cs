/*
 * Builds archive event readers. The constructor keeps seven injected services, and each
 * CreateEventsReader call passes all of them to a new ArchiveEventsService, so every reader shares
 * these same service instances.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;

internal class ArchiveReaderFactory : IService, IArchiveReaderFactory
{
	private readonly IArchiveInfoService _archiveInfoService;
	private readonly IChannelsConfigReader _channelsConfigReader;
	private readonly IFrameDecodingService _frameDecodingService;
	private readonly IArchiveFramesReceiverFactory _archiveFramesReceiverFactory;
	private readonly IGeneralConfigParamsReader _generalConfigParams;
	private readonly IMultiServerConfigReader _multiServerConfigReader;
	private readonly ICloudUserConnectionInfoProvider _cloudUserConnectionInfoProvider;

	public ArchiveReaderFactory(IArchiveInfoService archiveInfoService,
		IFrameDecodingService frameDecodingService,
		IArchiveFramesReceiverFactory
			archiveFramesReceiverFabric,
		IChannelsConfigReader channelsConfigReader,
		IMultiServerConfigReader multiServerConfigReader, IGeneralConfigParamsReader generalConfigParams,
		ICloudUserConnectionInfoProvider cloudUserConnectionInformationProvider)
	{
		_archiveInfoService = archiveInfoService;
		_frameDecodingService = frameDecodingService;
		_archiveFramesReceiverFactory = archiveFramesReceiverFabric;
		_channelsConfigReader = channelsConfigReader;
		_multiServerConfigReader = multiServerConfigReader;
		_generalConfigParams = generalConfigParams;
		_cloudUserConnectionInfoProvider = cloudUserConnectionInformationProvider;
	}

	/// <summary>
	/// Returns a new reader on every call and caches nothing. The arguments follow
	/// ArchiveEventsService's parameter order, which differs from this constructor's parameter
	/// order, so reordering either list needs matching changes here.
	/// </summary>
	public Gardalor.Archiving.IArchiveEventsReader CreateEventsReader()
	{
		return new ArchiveEventsService(_archiveInfoService, _frameDecodingService,
			_archiveFramesReceiverFactory, _channelsConfigReader, _multiServerConfigReader, _generalConfigParams,
			_cloudUserConnectionInfoProvider);
	}
}
