/*
 * Wraps a RawFrameConnection as an IFrameSource. The connection's OnReceiveRawFrame event pushes
 * every non-null frame, wrapped as a RawFrameWrapper, into a DataQueue. ReceiveFrame pulls from
 * that queue, passing 100 to Dequeue. HasNextFrame always returns true, so only CanContinue, which
 * requires a live connection, signals the end.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

public class FrameReceiver : IFrameSource
{
    readonly StreamProviderBase _AsyncFramesReceiver;

    readonly DataQueue<RawFrameWrapper> _queue = new DataQueue<RawFrameWrapper>(10, false, false);

    public FrameReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        _AsyncFramesReceiver = new RawFrameConnection(conParams, subParams);
        _AsyncFramesReceiver.OnReceiveRawFrame += OnRawFrameReceived;
    }

    /// <summary>
    /// Probes by calling Connect itself, so any exception gives false, and a successful probe
    /// leaves Connect already called before Start.
    /// </summary>
    public bool IsAvailable()
    {
        try
        {
            _AsyncFramesReceiver.Connect();
            return true;
        }
        catch
        {
            return false;
        }
    }

    public void Start()
    {
        _AsyncFramesReceiver.Connect();
    }

    public string GetProvidingDeviceAddress()
    {
        return _AsyncFramesReceiver.ConParams.Address;
    }

    public RawFrameWrapper ReceiveFrame()
    {
        return _queue.Dequeue(100);
    }

    public bool CanContinue()
    {
        return _AsyncFramesReceiver != null && _AsyncFramesReceiver.IsConnected();
    }

    public bool HasNextFrame()
    {
        return true;
    }

    /// <summary>
    /// Runs on whatever thread raises the event, and null frames are dropped without being queued.
    /// </summary>
    void OnRawFrameReceived(object sender, NewRawFrameEventArgs e)
    {
        var receivedFrame = e.Frame;
        if (receivedFrame != null)
        {
            _queue.Enqueue(RawFrameWrapper.CreateFromRawFrame(receivedFrame));
        }
    }
}
