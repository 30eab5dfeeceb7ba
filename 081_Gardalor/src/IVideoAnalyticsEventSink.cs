using Gardalor;
using Gardalor.VideoAnalyticsServer;

/// <summary>
/// Receives events raised by the video analytics server.
/// </summary>
public interface IVideoAnalyticsEventSink : IService
{
    void OnVideoAnalyticsEvent(VideoAnalyticsServerEvent serverEvent);
}
