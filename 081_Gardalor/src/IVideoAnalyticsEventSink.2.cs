/*
 * Declares a callback that receives video analytics server events.
 */
using Gardalor;
using Gardalor.VideoAnalyticsServer;

public interface IVideoAnalyticsEventSink : IService
{
    void OnVideoAnalyticsEvent(VideoAnalyticsServerEvent videoAnalyticsEvent);
}
