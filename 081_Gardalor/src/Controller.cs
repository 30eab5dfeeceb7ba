/*
 * Keeps one push agent per configured channel and relays that channel's live camera media to a
 * remote push server. PushChannelManager holds a Guid-to-PushAgent map under a single lock:
 * starting a channel adds and starts an agent, stopping removes it, and a crash event removes the
 * agent and starts a fresh one after five seconds. Each PushAgent steps a state machine over a
 * control connection, reading commands that authorize, send channel settings, redirect to another
 * server or request a media route. Each route request creates a PushStreamWorker, which pushes
 * multiplexed main and alternative frames from its own background thread. PushStreamSource and
 * PushSubStream form the receiving side, reading frames from a pooled socket and queueing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Push;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Localization;

public class PushChannelManager
{
    readonly string _ServerHost;
    readonly string _PushServerHost;
    readonly string _ChannelsFolder;
    readonly IMcLogger Logger;
    object _LockObj = new object();
    /// <summary>
    /// Channel id to its running agent; read or changed only under _LockObj, so the start, stop and
    /// event handlers cannot interleave.
    /// </summary>
    readonly Dictionary<Guid, PushAgent> _Channel2PAgent = new Dictionary<Guid, PushAgent>();
    /// <summary>
    /// Returns a copy of the keys taken under the lock, so callers can enumerate it while agents
    /// are added or removed.
    /// </summary>
    public List<Guid> Channels { get { lock (_LockObj) { return new List<Guid>(_Channel2PAgent.Keys); } } }

    public PushChannelManager(string f, string t, string x)
    {
        _PushServerHost = f;
        _ServerHost = t;
        _ChannelsFolder = x;
        Logger = AppLog.CreateLoggerBySectionName("PushAgentServer");
    }

    public void StartChannel(Guid f)
    {
        lock (_LockObj)
        {
            SecChannel t = ServerContext.Config.ChannelsConfig.GetChannel(f);

            // A second start of a running channel is only logged; the existing agent keeps
            // running.
            if (_Channel2PAgent.ContainsKey(f))
            {
                Logger.LogInfo(String.Format(
                    "Внимание! Канал {0} c Id {1} уже запущен. Повторный запуск отменен.", t.Name, t.Id));
                return;
            }
            // The second argument is the push-server string, which PushAgent splits on ':' into an
            // address and an integer port.
            PushAgent pushAgent = new PushAgent("PushAgent " + t.Name, _PushServerHost, 
                _ServerHost, _ChannelsFolder, f);
            _Channel2PAgent.Add(f, pushAgent);
            // Handlers are attached before Start, so a stop or crash raised while the agent starts
            // still reaches this manager.
            pushAgent.OnStopped += OnMonitorStop;
            pushAgent.OnCrashed += OnMonitorCrashed;
            pushAgent.Start();

            Logger.LogInfo(String.Format("Канал {0} c Id {1} запускается.", t.Name, t.Id));
        }
    }

    public void StopAndDestroyAgentInChannel(Guid f)
    {
        lock (_LockObj)
        {
            SecChannel t = ServerContext.Config.ChannelsConfig.GetChannel(f);

            if (!_Channel2PAgent.ContainsKey(f))
            {
                Logger.LogInfo(String.Format(
                    "Внимание! Канал {0} c Id {1} не запущен.", t.Name, t.Id));
                return;
            }
            // The agent is stopped before it leaves the map, so an OnMonitorStop raised during
            // Stop finds the entry still present and removes it itself.
            _Channel2PAgent[f].Stop();
            _Channel2PAgent.Remove(f);

             Logger.LogInfo(String.Format("Канал {0} c Id {1} останавлен.", t.Name, t.Id));
        } 
    }

    public void StopAll()
    {
        lock (_LockObj)
        {
            // The keys are copied with ToList because each call below removes its entry, and
            // changing a Dictionary while enumerating its live key collection throws. The nested
            // lock is the same monitor already held by this thread, so it is re-entered rather
            // than blocked.
            foreach (Guid chid in _Channel2PAgent.Keys.ToList())
            {
                StopAndDestroyAgentInChannel(chid);
            }
        }
    }

    /// <summary>
    /// Restarts a crashed agent: the entry is dropped first so StartChannel does not reject the id
    /// as already running.
    /// </summary>
    private void OnMonitorCrashed(object sender, EventArgs e)
    {
        lock (_LockObj)
        {
            PushAgent pa = sender as PushAgent;

            if (pa != null)
            {
                SecChannel sc =
                    ServerContext.Config.ChannelsConfig.GetChannel(pa.ChannelId);

                Logger.LogInfo(String.Format(
                    "Push канал {0} с Id {1} завершился с ошибкой. Попытка перезапустить канал.", 
                    sc.Name, sc.Id));

                if (_Channel2PAgent.ContainsKey(pa.ChannelId))
                {
                    _Channel2PAgent.Remove(pa.ChannelId);
                }
                // Waits five seconds before restarting, with the lock still held, so the other
                // manager methods wait as well.
                Thread.Sleep(5000);
                StartChannel(pa.ChannelId);
            }
        }
    }

    /// <summary>
    /// Forgets an agent that stopped itself; a sender that is not a PushAgent, or an id no longer
    /// in the map, is ignored.
    /// </summary>
    private void OnMonitorStop(object sender, EventArgs e)
    {
        lock (_LockObj)
        {
            PushAgent pa = sender as PushAgent;
            if (pa != null && _Channel2PAgent.ContainsKey(pa.ChannelId))
            {
                _Channel2PAgent.Remove(pa.ChannelId);
            }
        }
    }
}

/// <summary>
/// Pushes one channel's live frames to a server over a media connection for a single route request.
/// </summary>
public class PushStreamWorker
{
    readonly MultiplexedStreamSource _subStreamParams;
    readonly Guid _channelId;
    readonly RealTimeCameraChannel _channel;
    readonly Thread _DataRetranslationThread;
    readonly PushConnection _MediaClient;
    readonly string _serverHost;
    readonly int _serverPort;


    /// <summary>
    /// f selects the camera channel to read from. t is the route request id, which is sent to the
    /// server once the connection enters media state.
    /// </summary>
    public PushStreamWorker(string serverHost, int serverPort, Guid f, Guid t)
    {
        _serverHost = serverHost;
        _serverPort = serverPort;
        _channelId = t;
        _MediaClient = new PushConnection();
        _channel = GatewayLocatorFactory.GetServerRealTimeCameraChannel(f);
        _subStreamParams = new MultiplexedStreamSource();
        // As a background thread it does not keep the process alive once foreground threads end.
        _DataRetranslationThread = new Thread(DataRetranslationThreadFunc) { IsBackground = true };
        
    }              

    public void Start()
    {
        // Both the main and the alternative stream are attached, so the multiplexed source yields
        // frames from either.
        _subStreamParams.AttachStream(_channel, ChannelStreamTypes.Main);
        _subStreamParams.AttachStream(_channel, ChannelStreamTypes.Alternative);
        _MediaClient.AttachConnection(_serverHost, _serverPort);
        _MediaClient.InitChannel(_channel.ChannelId);
        // If the server rejects the channel init, the method returns without entering media state
        // or starting the thread, so no frames are sent.
        if (!_MediaClient.CheckLastResponseStatus())
        {
            return;
        }

        _MediaClient.SetConnectionState(ConnectionState.Media);
        // The route request id is the first object on the media connection, sent before any frame.
        _MediaClient.SendObject(_channelId);

        _DataRetranslationThread.Start();
    }

    // Метод - считываем данные кадра с сервера видеонаблюдения и творачиваем их в пуш-пакет
    // и перенапрявляем их на пуш-сервер
    private void DataRetranslationThreadFunc()
    {
        try
        {
            // Runs until an exception ends it. Each pass takes every frame the multiplexed source
            // currently yields and sends its FrameWrapper.
            while(true) 
            { 
                foreach (MultiplexedFrame frame in _subStreamParams.GetNextMultiplexedFrame())
                {
                    _MediaClient.SendObject(frame.FrameWrapper);
                }
            }
        }
        catch (OutOfMemoryException)
        {
            // Out-of-memory is rethrown. Any other exception is logged and ends the thread
            // quietly.
            throw;
        }
        catch (Exception e)
        {
            AppLog.ExceptionInFunction(e, "Ошибка при передаче пуш трансляции в облако");
        }            
    }

    /// <summary>
    /// Closes the connection first so a blocked send fails, then detaches the streams, then aborts
    /// the thread.
    /// </summary>
    public void Stop()
    {
        _MediaClient.Stop();
        _subStreamParams.DetachStream(_channel);
        _DataRetranslationThread.Abort();
    }
}



/// <summary>
/// Registers PushSubStream as the type for each of the four stream kinds: main, alternative, sound
/// record and sound replay.
/// </summary>
public class PushStreamSource : MultiStreamSourceBase
{   
    public PushStreamSource(ConnectionParameters conParams, SubStreamParameters[] subParams, AuthInfo authInfo) :
        base(conParams, subParams)
    {
        TypesOfCheck[ChannelStreamTypes.Main] = typeof(PushSubStream);
        TypesOfCheck[ChannelStreamTypes.Alternative] = typeof(PushSubStream);
        TypesOfCheck[ChannelStreamTypes.SoundRecord] = typeof(PushSubStream);
        TypesOfCheck[ChannelStreamTypes.SoundReplay] = typeof(PushSubStream);

        // Only this constructor passes authentication data to Init. The overload below sets the
        // same type map and skips Init.
        Init(authInfo);
    }


    public PushStreamSource(ConnectionParameters conParams, SubStreamParameters[] subParams) :
        base(conParams, subParams)
    {
        TypesOfCheck[ChannelStreamTypes.Main] = typeof(PushSubStream);
        TypesOfCheck[ChannelStreamTypes.Alternative] = typeof(PushSubStream);
        TypesOfCheck[ChannelStreamTypes.SoundRecord] = typeof(PushSubStream);
        TypesOfCheck[ChannelStreamTypes.SoundReplay] = typeof(PushSubStream);
    }
}

/// <summary>
/// Sub-stream with no connection: Connect always reports success, Disconnect does nothing, and the
/// loop only sleeps in 100 ms steps without queueing any frame.
/// </summary>
public class FakePushSubStream : SubStreamBase
{
    public FakePushSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        return true;
    }

    protected override void Disconnect()
    {
    }

    protected override void RunLoop()
    {
        while (true)
        {
            Thread.Sleep(100);
        }
    }

    protected override string GetDescription()
    {
        return "PushFakeSubStream has no real connection.";
    }
}

/// <summary>
/// Receives frames pushed over a socket taken from a shared provider and queues them as video or
/// sound.
/// </summary>
public class PushSubStream : SubStreamBase
{
    readonly PushSocketProvider SS;
    Socket socket;
    MediaServer MS;

    public PushSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        SS = PushSocketProviderFactory.GetSetSocket();
        
    }

    protected override bool Connect()
    {
        // The socket is requested by the connection id in text form; Connect then reports success
        // unconditionally.
        socket = SS.GetSocket(ConParams.Id.ToString(), 0);
        NetworkStream stream = new NetworkStream(socket);
        // MediaServer reads objects from the stream with FrameParser and writes with
        // FrameSerializer.
        MS = new MediaServer(stream, new FrameParser(), new FrameSerializer());
        return true;
    }

    protected override void Disconnect()
    {
        if (SS != null)
        {
            // The socket is handed back to the provider rather than closed here.
            SS.ReturnSocket(socket);
        }
    }

    protected override void RunLoop()
    {
        while (true)
        {
            // Every incoming object is cast to RawFrameWrapper, so an object of any other type
            // throws out of the loop.
            RawFrameWrapper Frame = (RawFrameWrapper)MS.GetNextObject();
            // Both timestamps are replaced with the local UTC receive time, so any time carried by
            // the sender is not kept.
            Frame.TimeStamp = DateTime.UtcNow;
            Frame.ReceivedTime = Frame.TimeStamp;
            
            
            // Two separate checks, so a wrapper reporting both kinds would be queued as video and
            // as sound.
            if (Frame.IsVideoFrame())
            {
                EnqueueVideoFrameAndDispose((RawVideoFrame)Frame.Frame);
            }
            if (Frame.IsSoundFrame())
            {
                EnqueueSoundFrameAndDispose((RawSoundFrame)Frame.Frame);
            }
            
        }
    }

    protected override string GetDescription()
    {
        return "push channel";
    }
}



/// <summary>
/// Agent that keeps a control connection to the push server and opens media routes when the server
/// asks for them.
/// </summary>
public class PushAgent : AgentBase
{
    const int SleepBeforeRetryConnectionMS = 500;

    readonly string _PushServerAddr;
    readonly int _PushServerPort;
    string _ServerAddr;
    int _ServerPort;
    readonly Guid _ChannelId;
    readonly string _AdminUser;
    readonly string _AdminHash;
    PushAgentState _stt = PushAgentState.Disconnected;
    readonly PushConnection _PushServerLink;
    readonly List<PushStreamWorker> _mediaSenders = new List<PushStreamWorker>();

    readonly PushChannelDefinition _channelDef;

    public Guid ChannelId { get { return _ChannelId; } }

    int _sleepBeforeRetryConnectionMS = SleepBeforeRetryConnectionMS;

    public PushAgent(string name, string pushServerAddrPort,
        string adminUser, string adminHash, Guid chid)
        : base(name, true)
    {
        // "host:port" is split on ':'; a string without a colon throws IndexOutOfRangeException,
        // and a non-numeric port throws FormatException.
        _PushServerAddr = pushServerAddrPort.Split(':')[0];
        _PushServerPort = Int32.Parse(pushServerAddrPort.Split(':')[1]);            
        _AdminUser = adminUser;
        _AdminHash = adminHash;            
        _ChannelId = chid;
        _stt = PushAgentState.Disconnected;
        _PushServerLink = new PushConnection();
        // The first connection goes to the push server itself; a redirect later replaces the
        // address.
        SetServerConnectionParams(_PushServerAddr, _PushServerPort);
        
        SecChannel sc = ServerContext.Config.ChannelsConfig.GetChannel(chid);
        // Built once from the channel config and sent to the server whenever it asks for settings.
        _channelDef = new PushChannelDefinition
                          {
                              ChannelId = sc.Id,
                              ChannelName = sc.Name,
                              UseAlternativeStream = sc.UseAlternativeStream,
                              Login = sc.Login,
                              Password = sc.Password,
                              DevTypeId = sc.DevTypeId,
                              PushDeviceChannel = true,
                              MainStreamFormat = sc.MainStreamSettings.StreamFormat,
                              AltStreamFormat = sc.AlternativeStreamSettings.StreamFormat
                          };
    }

    /// <summary>
    /// Disconnected tears down routes, waits 500 ms and moves to Connecting. Connecting returns to
    /// Disconnected on a rejected init, otherwise switches to control mode and moves to Monitoring.
    /// Monitoring handles one command per step until a redirect drops back to Disconnected.
    /// </summary>
    protected override void RunStateMachine()
    {
        switch (_stt)
        {
            case PushAgentState.Disconnected:
                DestroyRetransleteRoute();
                Thread.Sleep(_sleepBeforeRetryConnectionMS);
                _stt = PushAgentState.Connecting;
                break;

            case PushAgentState.Connecting:
                // _ServerAddr and _ServerPort may already hold a redirect target set in
                // CheckForCommand.
                _PushServerLink.AttachConnection(_ServerAddr, _ServerPort);
                _PushServerLink.InitChannel(_ChannelId);

                if (!_PushServerLink.CheckLastResponseStatus())
                {
                    _stt = PushAgentState.Disconnected;
                    return;
                }

                _PushServerLink.SetConnectionState(ConnectionState.Control);
                _stt = PushAgentState.Monitoring;
                break;

            case PushAgentState.Monitoring:
                if (CheckForCommand() == PushCommand.Break)
                {
                    _stt = PushAgentState.Disconnected;
                }
                break;
        }
    }

    /// <summary>
    /// Maps the four-character command strings; any other string yields NoCmd.
    /// </summary>
    PushCommand InterpretCommand(string f)
    {
        switch (f)
        {
            case "redr": return PushCommand.Break;
            case "auth": return PushCommand.Autorize;
            case "sett": return PushCommand.SetDef;
            case "cnct": return PushCommand.CreateRoute;
        }
        return PushCommand.NoCmd;
    }

    PushCommand CheckForCommand()
    {
        // Проверить наличи команды
        string data = (string) _PushServerLink.GetNextObject();
        PushCommand danm = InterpretCommand(data);
        if (danm == PushCommand.Break)
        {
            // A redirect is followed by one more object, which becomes the new server address
            // while the current port is kept.
            string serverAndPort = (string) _PushServerLink.GetNextObject();
            SetServerConnectionParams(serverAndPort, _ServerPort);
        }
        
        // Обработать команды
        if (danm == PushCommand.Autorize)
        {
            _PushServerLink.SetObject(_AdminUser, _AdminHash);
            if (!_PushServerLink.CheckLastResponseStatus())
            {
                // A rejected answer turns the command into NoCmd, so the caller stays in
                // Monitoring.
                danm = PushCommand.NoCmd;
            }
        }
        // Передача настроек канала
        if (danm == PushCommand.SetDef)
        {
            _PushServerLink.SendObject(_channelDef);
            if (!_PushServerLink.CheckLastResponseStatus())
            {
                danm = PushCommand.NoCmd;
            }
        }
        // Создать машрут
        if (danm == PushCommand.CreateRoute)
        {
            PushRequest pr = (PushRequest)_PushServerLink.GetNextObject();
            // The push server asks a route for each stream it takes; every worker is kept until the route is destroyed.
            var mediaSender = new PushStreamWorker(_ServerAddr, _ServerPort, _ChannelId, pr.Id);
            _mediaSenders.Add(mediaSender);
            mediaSender.Start();
        }
        return danm;
    }

    void SetServerConnectionParams(string serverAddr, int serverPort)
    {
        _ServerAddr = serverAddr;
        _ServerPort = serverPort;
    }

    /// <summary>
    /// Stops every worker, forgets them, then stops the control link. Running it with no workers
    /// only stops the link.
    /// </summary>
    void DestroyRetransleteRoute()
    {   
        foreach (var mediaSender in _mediaSenders)
        {
            mediaSender.Stop();
        }
        _mediaSenders.Clear();
        _PushServerLink.Stop();
    }

    public override void Stop()
    {
        base.Stop();
        // The base stop runs first, then the routes and the control link are torn down.
        DestroyRetransleteRoute();
    }
}
