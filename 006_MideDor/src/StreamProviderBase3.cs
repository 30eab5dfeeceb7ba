/*
 * Stores the connection settings and sub-stream parameters for a stream provider, along with its
 * event and port options, in read-only fields. All are set once by the constructor.
 */
using Gardalor.RealTimeFrameProviding;

public class StreamProviderBase3
{
    public readonly ConnectionParameters ConnectionParameters;
    public readonly SubStreamParameters[] SubStreamsParameters;
    public readonly string EventNotificationTimeout;
    public readonly bool ResetMotionStateOnTimeout;
    public readonly bool IsAlternativeStream;
    public readonly bool IsUsingOnlyExternalPort;

    /// <summary>
    /// By default the notification timeout is PT14S, an ISO 8601 duration of fourteen seconds.
    /// Motion state resets on timeout, and the alternative-stream and external-port-only flags are
    /// off.
    /// </summary>
    public StreamProviderBase3(ConnectionParameters conParams, SubStreamParameters[] subParams, string eventNotificationTimout = "PT14S", bool needResetMotionDetectionStateByTimeout = true, bool isAlternativeStream = false, bool isUsingOnlyExternalPort = false)
    {
        ConnectionParameters = conParams;
        SubStreamsParameters = subParams;
        EventNotificationTimeout = eventNotificationTimout;
        ResetMotionStateOnTimeout = needResetMotionDetectionStateByTimeout;
        IsAlternativeStream = isAlternativeStream;
        IsUsingOnlyExternalPort = isUsingOnlyExternalPort;
    }
}
