using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A camera sub-stream that runs on a thread of its own: it opens the connection (OpenConnection), reads
/// frames until the stream breaks (ReadFrames, which hands each frame to DeliverFrame), closes the
/// connection (CloseConnection) and opens it again after a pause, until Stop is called.
/// </summary>
public abstract class FrameProviderBase2
{
    /// <summary>Pause before a broken stream is opened again.</summary>
    public static int ReconnectDelay = 1000;

    protected ConnectionParameters conParams;
    protected SubStreamParameters subParams;
    protected IBytesMemoryManager memoryPool;

    protected Guid StreamId;
    protected int FrameIndex;
    protected Guid ChannelId;
    protected int ChannelSequence;

    private Thread workerThread;
    private volatile bool running;
    private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

    protected FrameProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        this.conParams = conParams;
        this.subParams = subParams;
        // 16 MiB in use at once, as the other camera streams take it.
        memoryPool = new BytesMemoryManager(0x1000000L, 0x80000);
        CameraCredentials = new NetworkCredential(conParams.Login, conParams.Password);
    }

    protected string Host { get; set; }

    protected int Port { get; set; }

    protected NetworkCredential CameraCredentials { get; set; }

    /// <summary>Raised on the stream's thread for each frame read.</summary>
    public event Action<RawFrame> FrameReceived;

    protected abstract bool OpenConnection();

    protected abstract void CloseConnection();

    /// <summary>Reads and delivers frames; returns or throws when the stream ends.</summary>
    protected abstract void ReadFrames();

    protected abstract string GetAccessCode();

    protected abstract string GetStreamPath();

    /// <summary>Stamps a frame with the time it was received.</summary>
    public static void InitFrame(RawFrame frame)
    {
        frame.TimeStamp = DateTime.UtcNow;
    }

    protected void DeliverFrame(RawFrame frame)
    {
        FrameIndex++;
        Action<RawFrame> handler = FrameReceived;
        if (handler != null)
        {
            handler(frame);
        }
    }

    public void Start()
    {
        running = true;
        stopEvent.Reset();
        workerThread = new Thread(Work);
        workerThread.IsBackground = true;
        workerThread.Name = GetType().Name + " " + conParams.Address;
        workerThread.Start();
    }

    public void Stop()
    {
        running = false;
        stopEvent.Set();
        Thread thread = workerThread;
        if (thread == null)
        {
            return;
        }
        // Closing the connection ends a read that waits on the network.
        try
        {
            CloseConnection();
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Closing the stream " + thread.Name);
        }
        thread.Join(5000);
        workerThread = null;
    }

    private void Work()
    {
        while (running)
        {
            try
            {
                if (OpenConnection())
                {
                    ReadFrames();
                }
            }
            catch (Exception ex)
            {
                if (running)
                {
                    LogFacade.LogExceptionMessage(ex, "Stream " + Thread.CurrentThread.Name + " broke");
                }
            }
            finally
            {
                try
                {
                    CloseConnection();
                }
                catch (Exception ex)
                {
                    LogFacade.LogExceptionMessage(ex, "Closing the stream " + Thread.CurrentThread.Name);
                }
            }
            stopEvent.WaitOne(ReconnectDelay);
        }
    }
}
