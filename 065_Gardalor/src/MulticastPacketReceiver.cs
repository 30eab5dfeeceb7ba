/*
 * Adapts a MulticastConnection to the IFrameReceiver interface by buffering its frames. The
 * connection raises frame events on its own schedule. OnNewRawFrame wraps each non-null frame and
 * puts it in a DataQueue, and ReceiveFrame takes frames out for the caller's receive loop. TryOpen
 * and Close start and stop the same connection, which is subscribed once in the constructor.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using CommonTools.DataQueue;

//###########################################################################
public class MulticastPacketReceiver : IFrameReceiver
{
    private readonly SubStreamBase _connection;

    /// <summary>
    /// Buffer between the connection's event callback and ReceiveFrame, created with a size
    /// argument of 10.
    /// </summary>
    private readonly DataQueue<RawFrameWrapper> _queue = new DataQueue<RawFrameWrapper>(10, false, false);

    //###########################################################################
    /// <summary>
    /// Создает экземпляр класса <see cref="MulticastPacketReceiver"/>.
    /// </summary>
    public MulticastPacketReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        _connection = new MulticastConnection(conParams, subParams);
        _connection.SubscribeToFrames(OnNewRawFrame);
    }

    //###########################################################################
    public bool TryOpen()
    {
        // Any exception from Start is swallowed and reported only as false, so the caller sees a
        // failed open rather than an error.
        try
        {
            _connection.Start();
            return true;
        }
        catch
        {
            return false;
        }
    }

    //###########################################################################
    public void Close()
    {
        _connection.Stop();
    }

    //###########################################################################
    public string GetSourceAddress()
    {
        return _connection.ConParams.Address;
    }

    //###########################################################################
    public RawFrameWrapper ReceiveFrame()
    {
        // Passes 100 to Dequeue. A null result is treated by SwitchableSubStreamBase.ReceiveLoop
        // as no frame yet.
        return _queue.Dequeue(100);
    }

    //###########################################################################
    public bool IsConnected()
    {
        return _connection != null && _connection.IsRunning();
    }

    //###########################################################################
    public bool AcceptsFrames()
    {
        return true;
    }

    //###########################################################################
    private void OnNewRawFrame(object sender, NewRawFrameEventArgs e)
    {
        RawFrame frame = e.Frame;
        if (frame != null)
        {
            _queue.Enqueue(RawFrameWrapper.CreateFromRawFrame(frame));
        }
    }
}
