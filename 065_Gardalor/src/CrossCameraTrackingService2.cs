/*
 * Factory service for cross-camera tracking that holds the analysis, decoding and configuration
 * dependencies. It builds the search service, the analysis context and the trajectory builder from
 * them. Plans are read from the common configuration on each call rather than at construction.
 */
using System;
using Gardalor;
using Gardalor.Config;

public class CrossCameraTrackingService2 : IService, ICrossCameraTrackingFactory
{
	private readonly SystemFabricAnalyser _analyseSystemFabric;
	private readonly FrameDecodingService _frameDecodingService;
	private readonly IChannelsConfigReader _channelsConfigReader;
	private readonly ICommonConfigReader _commonConfigReader;
	private readonly IMultiServerConfigReader _multiServerConfigReader;

	public CrossCameraTrackingService2(SystemFabricAnalyser analyseSystemFabric,
		FrameDecodingService frameDecodingService,
		IChannelsConfigReader channelsConfigReader,
		ICommonConfigReader commonConfigReader,
		IMultiServerConfigReader multiServerConfigReader)
	{
		if (analyseSystemFabric == null)
		{
			throw new ArgumentNullException(nameof(analyseSystemFabric));
		}

		if (frameDecodingService == null)
		{
			throw new ArgumentNullException(nameof(frameDecodingService));
		}

		if (commonConfigReader == null)
		{
			throw new ArgumentNullException(nameof(commonConfigReader));
		}

		if (multiServerConfigReader == null)
		{
			throw new ArgumentNullException(nameof(multiServerConfigReader));
		}

		_analyseSystemFabric = analyseSystemFabric;
		_frameDecodingService = frameDecodingService;
		// The channel config reader is used only by CreateAnalysisContext.
		_channelsConfigReader = channelsConfigReader;
		_commonConfigReader = commonConfigReader;
		_multiServerConfigReader = multiServerConfigReader;
	}

	SearchServiceBase ICrossCameraTrackingFactory.CreateSearchService(AuthInfo authInfo)
	{
		// Each call creates a new search service bound to the caller's auth info.
		return new CrossCameraTrackingService(_commonConfigReader.GetCommonConfig().Plans, _analyseSystemFabric,
			_frameDecodingService, _multiServerConfigReader, authInfo);
	}

	AnalysisContext ICrossCameraTrackingFactory.CreateAnalysisContext()
	{
		return new IndexatorChannelResolver(_channelsConfigReader);
	}

	public PlanTrajectoryBase CreatePlansSettings()
	{
		// Smoothing is turned off for the trajectory built from the configured plans.
		return new TrajectoryBuilder(_commonConfigReader.GetCommonConfig().Plans)
		{
			SmoothingEnabled = false
		};
	}
}
