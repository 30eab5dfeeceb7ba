/*
 * Bundle of connection parameters, sub-stream parameters and event options, built by
 * OnvifFrameProvider.CreateStreamSettings and passed to the OnvifEventListener constructor. Every
 * field is readonly and set only in the constructor, whose defaults equal the values
 * CreateStreamSettings passes. EventNotificationTimeout is an ISO 8601 duration; "PT14S" means 14
 * seconds.
 */
using Gardalor.RealTimeFrameProviding;



public class StreamProviderSettings
{
    public readonly ConnectionParameters ConnectionParameters;
    public readonly SubStreamParameters[] SubStreamsParameters;
    public readonly string EventNotificationTimeout;
    public readonly bool NeedResetMotionDetectionStateByTimeout;
    public readonly bool IsAlternativeStream;
    public readonly bool IsUsingOnlyExternalPort;


    public StreamProviderSettings(
        ConnectionParameters conParams, SubStreamParameters[] subParams,
        string eventNotificationTimout = "PT14S", bool needResetMotionDetectionStateByTimeout = true,
        bool isAlternativeStream = false, bool isUsingOnlyExternalPort = false)
    {
        ConnectionParameters = conParams;
        SubStreamsParameters = subParams;
        EventNotificationTimeout = eventNotificationTimout;
        NeedResetMotionDetectionStateByTimeout = needResetMotionDetectionStateByTimeout;
        IsAlternativeStream = isAlternativeStream;
        IsUsingOnlyExternalPort = isUsingOnlyExternalPort;
    }
}
