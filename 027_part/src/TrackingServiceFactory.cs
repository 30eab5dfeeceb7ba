/*
 * Creates the cross-camera tracking pieces from shared services: a tracking client for each auth
 * and tool set, a search settings provider, and a plan timeline layout used as the session config
 * with smoothing off. Plans are read from the common config at each creation call, so every new
 * object sees the plan list current at that moment.
 */
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using System;

internal class TrackingServiceFactory : IPluginFactory, IService
{
	private readonly AnalysisFabric _analyseSystemFabric;

	private readonly FrameDecoder _frameDecodingService;

	private readonly IChannelsConfigReader _channelsConfigReader;

	private readonly ICommonConfigReader _commonConfigReader;

	private readonly IMultiServerConfigReader _multiServerConfigReader;

	public TrackingServiceFactory(AnalysisFabric analyseSystemFabric, FrameDecoder frameDecodingService, IChannelsConfigReader channelsConfigReader, ICommonConfigReader commonConfigReader, IMultiServerConfigReader multiServerConfigReader)
	{
		if (analyseSystemFabric == null)
		{
			throw new ArgumentNullException("analyseSystemFabric");
		}
		if (frameDecodingService == null)
		{
			throw new ArgumentNullException("frameDecodingService");
		}
		if (commonConfigReader == null)
		{
			throw new ArgumentNullException("commonConfigReader");
		}
		if (multiServerConfigReader == null)
		{
			throw new ArgumentNullException("multiServerConfigReader");
		}
		_analyseSystemFabric = analyseSystemFabric;
		_frameDecodingService = frameDecodingService;
		_channelsConfigReader = channelsConfigReader;
		_commonConfigReader = commonConfigReader;
		_multiServerConfigReader = multiServerConfigReader;
	}

	TrackingClientBase IPluginFactory.CreateTrackingClient(AuthInfo auth, IPluginClientToolSet pluginClientToolSet)
	{
		// Each call builds a separate client with its own tracking state, so clients do not share
		// runs or results.
		return new CrossCameraTrackingClient(_commonConfigReader.GetCommonConfig().Plans, _analyseSystemFabric, _frameDecodingService, _multiServerConfigReader, auth, pluginClientToolSet);
	}

	ISearchSettings IPluginFactory.CreateSettingsProvider()
	{
		return new SearchSettingsProvider(_channelsConfigReader);
	}

	public IClientSessionConfig CreateSessionConfig()
	{
		return new PlanTimelineLayout(_commonConfigReader.GetCommonConfig().Plans)
		{
			SmoothingEnabled = false
		};
	}
}
