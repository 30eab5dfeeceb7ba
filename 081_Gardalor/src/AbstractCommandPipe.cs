/*
 * Streams the frames of one camera channel to a remote video analytics server over a WebSocket and
 * passes the server's plugin events on to an event sink. StartAsync attaches a bounded frame queue
 * to the channel, creates and wires the connection, then connects. Each Connected event starts a
 * session that subscribes to server events, announces the connection and sends frames until its
 * token is cancelled. StopAsync detaches the queue and disconnects. A connection loss or reconnect
 * cancels the session or reports the loss. The cancellation source is shared between the
 * connection handlers and the session task.
 */
using System;
using System.IO;
using System.Threading;

using Newtonsoft.Json;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.ClientServer.WebSockets;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.Util;
using Gardalor.VideoAnalyticsServer;
using System.Text;
using System.Threading.Tasks;
using CommandType = Gardalor.ClientServer.WebSockets.CommandType;
using Gardalor.ClientServer;
using CommonTools.DataQueue;
using Gardalor.Analysis;

internal class AbstractCommandPipe : ICameraAnalyser
{
    private readonly IVideoAnalyticsEventSink _videoAnalyticsServerEventsDistributor;
    private readonly CoreEventsDistributor _coreEventsDistributor;
    private readonly RealTimeCameraChannel _realTimeCameraChannel;
    private readonly IVideoAnalyticsConnector _videoAnalyticsServerConnectionFactory;
    private WebSocketConnection _serverConnection;
    /// <summary>
    /// Set at start, before any connection exists, so StopRemoteAnalytics detaches the queue even
    /// if connecting threw partway.
    /// </summary>
    private bool _connected;
    private ChannelStreamTypes _streamType;
    private CancellationTokenSource _cancellationTokenSource;
    private readonly Guid _subscriberId = Guid.NewGuid();
    /// <summary>
    /// Holds at most 50 frames; the channel fills it once TryStartPerform attaches it, and
    /// TryGetDataToSend drains it.
    /// </summary>
    private readonly AsyncDataQueue<FrameRef> _framesQueue = new(50, false, false);
    /// <summary>
    /// One slot, so a stop waits for a start in progress to finish instead of interleaving with it.
    /// </summary>
    private readonly SemaphoreSlim _startPerformSemaphore = new(1, 1);


    public AbstractCommandPipe(RealTimeCameraChannel realTimeCameraChannel, IVideoAnalyticsConnector videoAnalyticsServerConnectionFactory, IVideoAnalyticsEventSink videoAnalyticsServerEventsDistributor, CoreEventsDistributor coreEventsDistributor)
    {
        _realTimeCameraChannel = realTimeCameraChannel;
        _videoAnalyticsServerConnectionFactory = videoAnalyticsServerConnectionFactory;
        _videoAnalyticsServerEventsDistributor = videoAnalyticsServerEventsDistributor;
        _coreEventsDistributor = coreEventsDistributor;
    }


    public async Task StartAsync()
    {
        try
        {
            await _startPerformSemaphore.WaitAsync();
            try
            {
                await TryStartPerform();
            }
            finally
            {
                _startPerformSemaphore.Release();
            }
        }
        catch (Exception ex)
        {
            // Start failures are logged and swallowed, so the returned task completes normally
            // even when connecting failed.
            AnalyticsLoggers.ArchiveServerLogger.LogException(ex, $"Ошибка при запуска аналитики на сервере аналитики. (8A0EDF45-1724-4994-94B5-D7D0B12B46BF)");
        }            
    }


    public async Task StopAsync()
    {
        await _startPerformSemaphore.WaitAsync();

        try
        {
            await StopRemoteAnalytics();
        }
        finally
        {
            // Release and the disconnected event run even if StopRemoteAnalytics threw, and also
            // when nothing had been started.
            _startPerformSemaphore.Release();

            var distChannelDisconnectedEvent = new VideoAnalyticsServerDisconnectedEvent();
            DistributeRawEvent(distChannelDisconnectedEvent);
        }
    }

    public async Task<object> ProcessAnalystCommandAsync(PluginCommand pluginCommand)
    {
        var command = ClientCommandFactory.ConstructExecutePluginCommand(pluginCommand);
        // Needs _serverConnection, which only TryStartPerform assigns; the reply payload is
        // deserialized as an untyped object.
        var result = await _serverConnection.SendCommandAsync(command);
        using var ms = new MemoryStream(result.Payload());

        return ObjectSerializer.Deserialize<object>(ms);
    }

    /// <summary>
    /// Пытаемся запустить аналитику.
    /// </summary>
    private async Task TryStartPerform()
    {
        var chDef = _realTimeCameraChannel.ChDef;
        AnalyticsLoggers.ArchiveServerLogger.LogInfo($"Пытаемся запустить удаленную аналитику по камере ID = {chDef.Id}");

        _connected = true;
        _streamType = chDef.AnalyseStreamType.ToVideoChannelStreamType();
        // Frames start queuing before the connection exists; the queue's bound of 50 caps what
        // piles up meanwhile.
        _realTimeCameraChannel.AttachFrameQueue(_streamType, _subscriberId, _framesQueue);

        _serverConnection = await _videoAnalyticsServerConnectionFactory.CreateConnectionAsync(chDef);

        // Handlers are attached before ConnectAsync so the first Connected event reaches
        // HandleConnected.
        _serverConnection.Connected += HandleConnected;
        _serverConnection.Disconnected += HandleConnectionLost;
        _serverConnection.MessageReceived += ProcessServerCommand;
        _serverConnection.Reconnecting += HandleReconnecting;

        await _serverConnection.ConnectAsync();
    }

    private void HandleConnected()
    {
        // Connected fires again after a reconnect; cancelling the old source first ends the
        // previous session's send loop before a new session starts.
        DisposeCancellationToken();
        _cancellationTokenSource = new CancellationTokenSource();
        // RunSession reads _cancellationTokenSource when it runs, so a disconnect that nulls or
        // disposes it in between makes the new session exit at once.
        Gardalor.Util.TaskUtility.TaskLauncher.LaunchTask(RunSession, "Exception during task execution");
    }

    private void HandleConnectionLost()
    {
        // Only cancels the session and logs; the connection-lost event is distributed by
        // HandleReconnecting instead.
        DisposeCancellationToken();

        var serverUrls = _serverConnection?.Urls;
        var channelId = _realTimeCameraChannel.ChDef.Id;

        AnalyticsLoggers.ArchiveServerLogger.LogError($"Потеряно соединение с Сервером видеоаналитики " +
                                $"(Urls={serverUrls}) для камеры {channelId}");
    }

    private void DisposeCancellationToken()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
    }

    private async Task StopRemoteAnalytics()
    {
        // Makes repeated stops, and a stop without a start, a no-op apart from the event StopAsync
        // distributes.
        if (!_connected)
        {
            return;
        }

        _connected = false;
        _realTimeCameraChannel.DetachFrameQueue(_streamType, _subscriberId);

        if (_serverConnection != null)
        {
            await _serverConnection.DisconnectAsync();
            _serverConnection.Dispose();
        }
    }

    /// <summary>
    /// Отправляет кадры с видеопотока на сервер видеоаналитики
    /// </summary>
    private async Task TrySendFramesData(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    byte[] data;
                    // Each dequeue waits at most 15000 ms and ignores the session token; on
                    // timeout TryGetDataToSend returns null. The loop therefore rechecks
                    // cancellation at least about every 15 s.
                    using (var dequeueTokenSource = new CancellationTokenSource(15000))
                    {
                        data = await TryGetDataToSend(dequeueTokenSource.Token);
                    }

                    if (data == null)
                    {
                        await Task.Delay(10);
                        continue;
                    }

                    await _serverConnection.SendBytesAsync(data);
                }
                catch (Exception)
                {
                    // A failed send, for example during a reconnect, drops that frame and retries
                    // after 10 ms instead of ending the loop.
                    await Task.Delay(10);
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogErrorWithMessage(ex, "Ошибка при отправе данных по веб-сокету");
        }
    }

    /// <summary>
    /// Возвращает сериализованный кадр при наличии.
    /// </summary>
    private async Task<byte[]> TryGetDataToSend(CancellationToken cancellationToken)
    {
        try
        {
            var channelId = _realTimeCameraChannel.ChannelId;
            // The frame reference is disposed when the method exits, after its frame has been
            // serialized together with the channel id.
            using var frameRef = await _framesQueue.DequeueAsync(cancellationToken);

            if (frameRef == null)
            {
                return null;
            }

            var data = WebSocketRawFrameSerializer.Serialize(frameRef.FrameWrapper, channelId);

            return data;
        }
        catch (Exception ex)
        {
            // Also catches the cancellation from the 15 s dequeue timeout, which is why a timeout
            // yields null rather than an exception.
            Console.WriteLine(ex);
        }

        return null;
    }

    private void DistributeRawEvent(RawEvent rawEvent)
    {
        var initiator = InitiatorProvider.GetInitiator(SystemInitiatorTypes.VideoAnalyticsServer);
        // Every event from this class is tied to this channel and marked with the video analytics
        // server as its system initiator.
        var coreEvent = CoreEvent.CreateChannelEvent(_realTimeCameraChannel.ChannelId, rawEvent, initiator, EventCategories.None);

        _coreEventsDistributor.DistributeCoreEvent(coreEvent);
    }

    private void ProcessServerCommand(CommandResponse serverCommand)
    {
        // Only ExecutePluginCommand messages carry analytics events; any other message type is
        // ignored.
        if (serverCommand.GetCommandType() != CommandType.ExecutePluginCommand)
        {
            return;
        }

        try
        {
            var json = Encoding.UTF8.GetString(serverCommand.Payload());             
            // TypeNameHandling.Objects lets type names in the JSON pick the concrete classes of
            // SuccessParams and Event, resolved through the given binder.
            var settings = new JsonSerializerSettings
            {
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                TypeNameHandling = TypeNameHandling.Objects,
                Binder = new TypeNameAssemblyExcludingSerializationBinder(),
            };

            var response = JsonConvert.DeserializeObject<SuccessResponse>(json, settings);
            // If the params are not EventResponseParams or the event is not a
            // VideoAnalyticsServerEvent, pluginEvent is null and is still passed to the sink.
            var pluginEvent = (response.SuccessParams as EventResponseParams)?.Event as VideoAnalyticsServerEvent;

            _videoAnalyticsServerEventsDistributor.OnVideoAnalyticsEvent(pluginEvent);
        }
        catch (Exception ex )
        {
            AnalyticsLoggers.ArchiveServerLogger.LogException(ex, "Ошибка при получении события от сервера видеоаналитики");
        }
    }

    private void HandleReconnecting()
    {
        // A reconnect attempt is what reports the lost connection to the core;
        // HandleConnectionLost only logs it.
        var connectionLostEvent = new VideoAnalyticsServerConnectionLostEvent(_realTimeCameraChannel.ChannelId);
        DistributeRawEvent(connectionLostEvent);
    }

    private async Task RunSession()
    {
        CancellationToken cancellationToken;
        try
        {
            // Reading Token from a disposed source throws ObjectDisposedException, so both a null
            // source and a disposed one yield an already-cancelled token.
            cancellationToken = _cancellationTokenSource?.Token ?? new CancellationToken(true);
        }
        catch (ObjectDisposedException)
        {
            cancellationToken = new CancellationToken(true);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Event subscription completes before the connected event is distributed and before any
        // frame is sent on this connection.
        await _videoAnalyticsServerConnectionFactory.SubscribeOnVideoAnalyticsServerEventsAsync(_serverConnection, _realTimeCameraChannel.ChDef, cancellationToken);

        var distConnectedEvent = new VideoAnalyticsServerConnectedEvent(_realTimeCameraChannel.ChannelId);
        DistributeRawEvent(distConnectedEvent);

        await TrySendFramesData(cancellationToken);
    }
}
