/*
 * Builds camera analysers for security channels. The constructor stores four injected services,
 * and each call to CreateCameraAnalyser looks up the real-time camera channel for the given
 * channel's Id and passes it to a new CameraAnalyser, along with the connection factory and both
 * event distributors.
 */
using Gardalor;
using Gardalor.Config;

public class CameraAnalyserFactory : IService, ICameraAnalyserFactory
{
	private readonly Gardalor.RealTimeFrameProviding.IRtChannelsProvider _rtChannelsProvider;
	private readonly IVideoAnalyticsServerEventsDistributor _videoAnalyticsServerEventsDistributor;
	private readonly ICoreEventsDistributor _coreEventsDistributor;
	private readonly IVideoAnalyticsServerConnectionFactory _videoAnalyticsServerConnectionFactory;
	public CameraAnalyserFactory
		(Gardalor.RealTimeFrameProviding.IRtChannelsProvider rtChannelsProvider,
		IVideoAnalyticsServerEventsDistributor videoAnalyticsServerEventsDistributor,
		ICoreEventsDistributor coreEventsDistributor,
		IVideoAnalyticsServerConnectionFactory videoAnalyticsServerConnectionFactory)
	{
		_rtChannelsProvider = rtChannelsProvider;
		_videoAnalyticsServerEventsDistributor = videoAnalyticsServerEventsDistributor;
		_coreEventsDistributor = coreEventsDistributor;
		_videoAnalyticsServerConnectionFactory = videoAnalyticsServerConnectionFactory;
	}

	/// <summary>
	/// Each call creates a new analyser, while all analysers share the same stored services. Only
	/// secChannel.Id is read, so secChannel must not be null.
	/// </summary>
	public CameraAnalyser2 CreateCameraAnalyser(SecChannel secChannel)
	{
		return new CameraAnalyser(_rtChannelsProvider.GetRealTimeCameraChannel(secChannel.Id), _videoAnalyticsServerConnectionFactory, _videoAnalyticsServerEventsDistributor, _coreEventsDistributor);
	}
}
