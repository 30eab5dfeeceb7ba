using System.Threading;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;
using Basic.Utils.Events;

/// <summary>
/// The event stream of the IDIS DC cameras (006 IdisCameraPlugin): the camera's motion and inputs from its ONVIF events
/// (the pull-point client the ONVIF streams share under the camera's address), with no media of its own.
/// </summary>
internal class EventStreamProvider : CameraStreamBase
{
    private readonly string _sharedEventsKey;

    private OnvifClient2 _eventsClient;

    public EventStreamProvider(ConnectionParameters conParams, SubStreamParameters[] subParams)
        : base(conParams, subParams)
    {
        _sharedEventsKey = conParams.Address;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        _eventsClient = SharedObject<OnvifClient2>.Get(_sharedEventsKey, CreateEventsClient);
        _eventsClient.MotionDetected += HandleMotionDetected;
        _eventsClient.DetectionRaised += HandleMotionStopped;
        _eventsClient.AlarmInputChanged += HandleSensorEvent;
        return true;
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        token.WaitHandle.WaitOne();
    }

    protected override void ClearSources()
    {
        if (_eventsClient == null)
            return;
        _eventsClient.MotionDetected -= HandleMotionDetected;
        _eventsClient.DetectionRaised -= HandleMotionStopped;
        _eventsClient.AlarmInputChanged -= HandleSensorEvent;
        SharedObject<OnvifClient2>.Return(_sharedEventsKey);
        _eventsClient = null;
    }

    private void HandleSensorEvent(object sender, PairEventArgs e)
    {
        OnInputSignalLevelChanged(e.First, e.Second);
    }

    private void HandleMotionStopped(object sender, System.EventArgs e)
    {
        OnNoMotionDetected();
    }

    private void HandleMotionDetected(object sender, EventArg<Rect[]> e)
    {
        OnMotionDetected(e.Value);
    }

    private OnvifClient2 CreateEventsClient()
    {
        var client = new OnvifClient2(new StreamProviderBase3(conParams, AllSubParams, "PT14S", true, false, false));
        client.RunListenOnvifFacts();
        return client;
    }
}
