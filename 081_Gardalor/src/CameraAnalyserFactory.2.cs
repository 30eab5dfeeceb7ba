/*
 * Builds a RemoteCameraAnalyser for a given channel by pairing that channel's real-time camera
 * stream with the connection factory and event sinks received through the constructor.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public class CameraAnalyserFactory : IService, ICameraAnalyserFactory
{
    private readonly IRtChannelsProvider _rtChannelsProvider;
    private readonly IVideoAnalyticsEventSink _videoAnalyticsServerEventsDistributor;
    private readonly CoreEventsDistributor _coreEventsDistributor;
    private readonly IVideoAnalyticsServerConnectionFactory _videoAnalyticsServerConnectionFactory;

    public CameraAnalyserFactory(
        IRtChannelsProvider rtChannelsProvider,
        IVideoAnalyticsEventSink videoAnalyticsServerEventsDistributor,
        CoreEventsDistributor coreEventsDistributor,
        IVideoAnalyticsServerConnectionFactory videoAnalyticsServerConnectionFactory)
    {
        _rtChannelsProvider = rtChannelsProvider;
        _videoAnalyticsServerEventsDistributor = videoAnalyticsServerEventsDistributor;
        _coreEventsDistributor = coreEventsDistributor;
        _videoAnalyticsServerConnectionFactory = videoAnalyticsServerConnectionFactory;
    }

    /// <summary>
    /// Looks up the real-time channel by secChannel.Id on every call, while the connection factory
    /// and both event distributors are the same instances passed to each analyser this factory
    /// creates.
    /// </summary>
    public ICameraAnalyser CreateCameraAnalyser(SecChannel secChannel)
    {
        return new RemoteCameraAnalyser(
            _rtChannelsProvider.GetRealTimeCameraChannel(secChannel.Id),
            _videoAnalyticsServerConnectionFactory,
            _videoAnalyticsServerEventsDistributor,
            _coreEventsDistributor);
    }
}
