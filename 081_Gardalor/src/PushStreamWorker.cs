/*
 * Sends the main video and audio frames of one camera channel to a push server. Start attaches
 * both streams, connects as an agent and sends the session id. It then starts a background thread
 * that drains frame batches to the client. Stop closes the client, detaches the streams and aborts
 * that thread.
 */
using System;
using System.Threading;

using Gardalor.ClientServer.Push;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public class PushStreamWorker
{
    MultiplexedStreamSet _processor;
    Guid _sid;
    RealTimeCameraChannel _cnl;
    Thread _threadToSockWrite;
    PushClient _worker;
    string host;
    int port;

    public PushStreamWorker(string host, int port, Guid channelId, Guid sid)
    {
        this.host = host;
        this.port = port;
        _sid = sid;
        _worker = new PushClient();
        _cnl = GatewayResolverFactory.GetServerRealTimeCameraChannel(channelId);
        _processor = new MultiplexedStreamSet();
        // It is a background thread, so it does not keep the process alive. A Thread can be
        // started only once, so Start cannot be called again after Stop on the same instance.
        _threadToSockWrite = new Thread(QueueReadingCycle) { IsBackground = true };
    }

    public void Start()
    {
            _processor.AttachStream(_cnl, ChannelStreamTypes.MainStream);
            _processor.AttachStream(_cnl, ChannelStreamTypes.MainStreamAudio);
        _worker.SetServerParameters(host, port);
        _worker.SetChannelParameters(_cnl.ChannelId);
        _worker.Intitialize();
        _worker.ConnectToServer(ConnectionState.Agent);
        // The session id is sent before the writing thread starts, so it precedes every frame on
        // the connection.
        _worker.SendData(_sid);
        _threadToSockWrite.Start();
    }

    private void QueueReadingCycle()
    {
        try
        {
            while (true)
            {
                var frames = _processor.GetFramesQueueForReading();
                foreach (var frame in frames)
                {
                    _worker.SendData(frame.FrameWrapper);
                }
            }
        }
        catch (OutOfMemoryException)
        {
            throw; // обработается на верхнем уровне
        }
        catch (Exception e)
        {
            // Any other error is logged and ends the thread, so frame sending stops and this class
            // does not restart it.
            LoggerFactory.LogException(e, "Ошибка при передаче пуш трансляции в облако");
        }
    }

    public void Stop()
    {
        _worker.Stop();
        _processor.DetachStream(_cnl);
        _threadToSockWrite.Abort();
    }
}
