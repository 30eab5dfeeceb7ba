/*
 * Replays one channel's archived frames from the server that owns it, passing each frame to
 * subscribers through NewFrame. StartFrameReplication builds an archive receiver from the storage
 * credentials and the server's URLs, then asks for frames from a start time. Each reply arrives in
 * OnArchiveFrameReceived, which raises NewFrame, FrameUnavailable or ArchiveCompleted. After each
 * frame it requests the next batch, so the stream keeps itself going one reply at a time.
 * StopFrameReplication detaches the handler and stops the receiver.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal class ChannelFrameReplicator : FrameStreamBase
{
    private ArchiveFramesReceiver _receiver;
    private readonly Guid _channelId;
    private readonly IStorageService _storageService;
    private readonly ArchiveConnectionProvider _connectionProvider;
    private readonly IConfigFileStorage _configFileStorage;
    private const int RequestDepth = 4;

    public event Action<RawFrameWrapper> NewFrame;
    private readonly IMcLogger _logger = ConfigStorageLoggers.ConfigStorageServerLogger;

    public ChannelFrameReplicator(Guid channelId, IStorageService storageService, ArchiveConnectionProvider connectionProvider, IConfigFileStorage configFileStorage)
    {
        _channelId = channelId;
        _storageService = storageService;
        _connectionProvider = connectionProvider;
        _configFileStorage = configFileStorage;
        _logger.LogInfo(string.Format("Начали реплицировать канал: {0}.", channelId));
    }

    public void StartFrameReplication(DateTime startTime)
    {
        // Restarting replaces any earlier receiver; its handler is detached before disposal so it
        // can't call back into this instance.
        if (_receiver != null)
        {
            _receiver.RemoveFrameReceivedHandler(OnArchiveFrameReceived);
            _receiver.Dispose();
            _receiver = null;
        }
        var authInfo = _storageService.GetStorageInfo().StorageAuthInfo;

        var user = new User
                  {
                      Name = authInfo.UserName,
                      PassHash = authInfo.Password
                  };
        // If the config gives no server for the channel, no receiver is created and no event is
        // raised.
        var server = _configFileStorage.GetConfig().GetServerByChannel(_channelId);
        if (server == null)
        {
            return;
        }

        var protocol = NetworkProtocolProvider.GetProtocol();
        var serverUrls = server.GetServerUrls(protocol);
        _receiver = new ArchiveFramesReceiver(_connectionProvider, _channelId, user, serverUrls, true);

        _receiver.AddFrameReceivedHandler(OnArchiveFrameReceived);


        // Only this first request carries startTime; later requests in OnArchiveFrameReceived omit
        // it and go on from where the receiver stands.
        _receiver.RequestNextFrames(true, DefaultSearchFilter.Instance, false, true, 32, UrlBuilder.Default, Gardalor.NewArchive.SearchTypes.NoBreak, startTime, false, false, false);
    }

    public void StopFrameReplication()
    {
        if (_receiver == null)
            return;
        _receiver.RemoveFrameReceivedHandler(OnArchiveFrameReceived);
        _receiver.Stop();
    }

    private void OnArchiveFrameReceived(Guid ignored, ArchiveFrameResult result)
    {
        // A null result raises FrameUnavailable and requests nothing more, so the chain of
        // requests ends here.
        if (result == null)
        {
            RaiseFrameUnavailable();
            return;
        }

        // ReSharper disable once PossibleNullReferenceException
        if (result.frame == null)
        {
            // IsArchiveEnd is compared with true, so null counts as not at the end. Without a
            // frame, neither branch requests further frames.
            if (result.IsArchiveEnd == true)
            {
                RaiseArchiveCompleted();
                return;
            }

            RaiseFrameUnavailable();
            return;
        }

        // The finally block requests the next frames even when a NewFrame subscriber throws, so
        // replication continues; the exception still leaves this handler.
        try
        {
            RaiseNewFrame(result.frame.FrameWrapper);
        }
        finally
        {
            _receiver.RequestNextFrames(true, DefaultSearchFilter.Instance, false, true, 32, UrlBuilder.Default, Gardalor.NewArchive.SearchTypes.NoBreak);
        }
    }

    private void RaiseArchiveCompleted()
    {
        ArchiveCompleted?.Invoke();
    }

    private void RaiseFrameUnavailable()
    {
        FrameUnavailable?.Invoke();
    }

    private void RaiseNewFrame(RawFrameWrapper rawFrame)
    {
        NewFrame?.Invoke(rawFrame);
    }

    public event Action FrameUnavailable;
    public event Action ArchiveCompleted;

    public double GetFrameRequestIntervalSeconds()
    {
        return 0.25;
    }

    public double GetArchiveTimeoutMs()
    {
        // 240000 × 0.75 = 180000 ms.
        return 240000.0 * 0.75;
    }
}
