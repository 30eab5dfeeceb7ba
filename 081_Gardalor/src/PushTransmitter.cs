/*
 * Forwards frames of one camera channel to the cloud for one client over its own push connection.
 * Start attaches the channel's Primary and PrimarySecondary streams to a multiplexer, connects,
 * sends the channel id, reads a response, switches the frame format to Connecting and sends the
 * client id. It then runs Transmit on a worker thread that sends each received frame's
 * FrameWrapper. Stop closes the connection, detaches the channel and stops the worker.
 */
using System;
using Gardalor.Util;
using Gardalor.IpDevices;
using Gardalor.ClientServer.Push;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Логика передачи видео с подпотока
/// </summary>
public class PushTransmitter
{
    private readonly string address;
    private readonly int port;
    private readonly Guid _clientId;
    private readonly RealTimeCameraChannel VideoChannel;
    private ThreadWrapper transmitThread;
    readonly RemotePushConnectionLogic remoteConnectionLogic;
    readonly ChannelStreamMultiplexer streamMultiplexer;
    public PushTransmitter(string cloudAddress, int cloudPort, Guid secChannelId, Guid clientId)
    {
        this.address = cloudAddress;
        this.port = cloudPort;
        this._clientId = clientId;
        //получим видеоканал
        remoteConnectionLogic = new RemotePushConnectionLogic();
        VideoChannel = ServerContext.GetServerRealTimeCameraChannel(secChannelId);
        //мультиплексор потоков канала
        streamMultiplexer = new ChannelStreamMultiplexer();
    }
    
    public void Start()
    {
        //аттачим потоки к нашему каналу - для получения данных 
        streamMultiplexer.AttachStream(VideoChannel, ChannelStreamTypes.Primary);
        streamMultiplexer.AttachStream(VideoChannel, ChannelStreamTypes.PrimarySecondary);
        //подключаемся к cloudу
        remoteConnectionLogic.Connect(address, port);
        remoteConnectionLogic.SendChannelId(VideoChannel.ChannelId);
        remoteConnectionLogic.GetResponse();
        remoteConnectionLogic.SetFrameFormat(ConnectionState.Connecting);
        remoteConnectionLogic.SendObject(_clientId);
        //запускаемя трансляцию
        transmitThread = ThreadWrapper.Run(Transmit);            
    }
  
    
    void Transmit(ThreadArgs threadArgs)
    {
        try
        {
            var ct = threadArgs.CancellationToken;
            while (!ct.IsCancellationRequested)
            {                    
                //ждем появления кадра                    
                var frames = streamMultiplexer.Receive();
                // Receive may return after Stop was requested; checking here keeps those frames
                // from being sent.
                if (ct.IsCancellationRequested)
                    break;
                foreach (var f in frames)
                       remoteConnectionLogic.SendObject(f.FrameWrapper);
            }            
        }
        catch(OutOfMemoryException)
        {
            // Out-of-memory is rethrown; any other exception is logged and, because the handler is
            // outside the loop, ends transmission for good.
            throw;
        }
        catch (Exception ex)
        {
            LoggerFactory.LogErrorWithMessage(ex, "Ошибка при передаче пуш трансляции в облако");
        }
    }
    
    public void Stop()
    {
        remoteConnectionLogic.Stop();
        streamMultiplexer.DetachStream(VideoChannel);
        // Null when Start was never called or failed before starting the thread, so Stop still
        // works in that case.
        if (transmitThread != null)
            transmitThread.InterruptAndStop();
    }

}
