/*
 * Turns device IO events into this provider's IO notifications. First it checks, over a TCP media
 * channel, that the device offers events at all. Then it takes a monitor shared per device address
 * and hooks a handler that forwards each key/value pair to OnIOEvent. Stopping tears down the
 * subscription, unhooks the handler and returns the shared monitor.
 */
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Utils = Basic.Utils;

public class IoEventStreamProvider : FrameProviderBase
{
    private readonly OnvifStreamConfigurator multiSubStreams;

    private IoEventMonitor eventsConnection;

    public IoEventStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        multiSubStreams = new OnvifStreamConfigurator(conParams, new []{subParams}, false, false);
    }

    protected override bool StartIoSubscription()
    {
        multiSubStreams.RequestSupportsForMediaChannel(ConnectionType.Tcp);
        if (!multiSubStreams.HasEvents)
        {
            ErrorLogger.ErrorFormat("Подписка на события IO не поддерживается");
            return false;
        }

        // Get is keyed by the device address, and the factory subscribes the new monitor to IO
        // events. Each Get here is balanced by the Return in StopIoSubscription.
        eventsConnection = Utils.SharedObject<IoEventMonitor>.Get(conParams.Address, CreateIOEventsConnection);
        eventsConnection.Event += EventsConnectionOnEvent;

        return true;
    }

    protected override void StopIoSubscription()
    {
        multiSubStreams.TeardownIOEventSubscription();
        // This provider's handler is unhooked and its shared reference to the monitor returned here.
        if (eventsConnection != null)
        {
            eventsConnection.Event -= EventsConnectionOnEvent;
            Utils.SharedObject<IoEventMonitor>.Return(conParams.Address);
            // Clearing the field means a second stop call skips the block, so the shared monitor
            // is not returned twice.
            eventsConnection = null;
        }
    }

    protected override void WaitUntilFinished()
    {
        // Polls every 500 ms until the connection is marked stopped.
        while (!isConnectionStopped)
            Thread.Sleep(500);
    }

    private IoEventMonitor CreateIOEventsConnection()
    {
        var eventsConnection = new IoEventMonitor(conParams, AllSubParams);
        eventsConnection.SubscribeToIOEvents();
        return eventsConnection;
    }

    private void EventsConnectionOnEvent(object sender, Utils.Events.EventArg<System.Collections.Generic.KeyValuePair<int, int>> e)
    {
        OnIOEvent(e.Value.Key, e.Value.Value);
    }
}
