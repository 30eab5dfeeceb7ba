/*
 * Keeps one event-receiving session per subscriber and funnels all their events into a single
 * bounded queue of 1000 items, which consumers drain through DequeueAsync. TryRegister creates a
 * CameraEventReceiverWorker for the channel, starts it with EndRecording and stores it with its
 * subscription data. IsRegistered removes a subscriber, stops its session with BeginRecording and
 * disposes it. When the channel controller reports a started channel, matching sessions are
 * removed and registered again, so each new worker is built from the channel the provider returns
 * at that time. Dispose unsubscribes from that event, tears down every session and disposes the
 * shared queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using CommonTools.DataQueue;

internal class EventSubscriptionManager2 : IService, IDisposable, ISessionManager
{
    /// <summary>
    /// Sets the size of the merged queue and of each worker's own queue.
    /// </summary>
    private const int QueueSize = 1000;
    private readonly Gardalor.RealTimeFrameProviding.IRtChannelsProvider _rtChannelsProvider;
    private readonly GatewayAddressProvider _gatewayAddressProvider;
    private readonly Gardalor.RealTimeFrameProviding.IRtChannelsController _rtChannelsController;
    private readonly ConcurrentDictionary<Guid, SessionInfo> _sessions = new ConcurrentDictionary<Guid, SessionInfo>();
    private readonly AsyncDataQueue<EventQueueItem> _eventQueue = new AsyncDataQueue<EventQueueItem>(QueueSize);

    public EventSubscriptionManager2(Gardalor.RealTimeFrameProviding.IRtChannelsProvider rtChannelsProvider,
        VideoServerProvider videoServerProvider, Gardalor.RealTimeFrameProviding.IRtChannelsController rtChannelsController)
    {
        _rtChannelsProvider = rtChannelsProvider;
        // A channel (re)added is a live channel started (IRtChannelsController.RtChannelStarted).
        _rtChannelsController = rtChannelsController;
        _rtChannelsController.RtChannelStarted += OnRtChannelAdded;
        _gatewayAddressProvider = videoServerProvider.GetGatewayAddressProvider();
    }

    public void Dispose()
    {
        _rtChannelsController.RtChannelStarted -= OnRtChannelAdded;

        foreach(Guid subscriberId in _sessions.Keys) 
            IsRegistered(subscriberId);

        _eventQueue.Dispose();
    }

    /// <summary>
    /// Null results are skipped, so callers get null back only once cancellation is requested.
    /// </summary>
    public async Task<EventQueueItem> DequeueAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            EventQueueItem item = await _eventQueue.DequeueAsync(cancellationToken);
            if (item != null)
                return item;
        }
        return null;
    }

    public bool TryRegister(Guid subscriberId, Guid channelId, AuthInfo authInfo, bool isArchive)
    {
        try
        {
            // A subscriber already present is refused rather than replaced; the TryAdd below
            // covers a concurrent registration that gets past this check.
            if (_sessions.ContainsKey(subscriberId)) //делегат уже получил события
                return false;

            IRecordingSession s = CreateSession(subscriberId, channelId, authInfo, isArchive);
            try
            {
                // If starting throws, the session is disposed and the exception is rethrown to the
                // outer catch, which logs it and returns false.
                s.EndRecording();
            }
            catch
            {
                s.Dispose();
                throw;
            }
            if (!_sessions.TryAdd(subscriberId, new SessionInfo(subscriberId, channelId, s, authInfo, isArchive)))
            {
                // Losing the TryAdd race means another registration won, so this session is
                // stopped and disposed before returning false.
                s.BeginRecording();
                s.Dispose();
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            LoggerFactory.LogErrorWithMessage(e, "Error on subscribe events");
            return false;
        }
    }

    public bool IsRegistered(Guid subscriberId)
    {
        try
        {
            // TryRemove lets only one caller stop a given session; an unknown id returns false
            // with no side effects.
            if (!_sessions.TryRemove(subscriberId, out SessionInfo session))
                return false;

            session.Connection.BeginRecording();
            session.Connection.Dispose();
            return true;
        }
        catch (Exception e)
        {
            LoggerFactory.LogErrorWithMessage(e, "Error on subscribe events");
            return false;
        }
       
    }

    public IEnumerable<SessionInfo> GetSessions()
    {
        return _sessions.Values.ToList();
    }

    private IRecordingSession CreateSession(Guid subscriberId, Guid channelId,
        AuthInfo authInfo, bool isArchive)
    {
        if (isArchive)
            // The video server's channels run in this server (RealTimeChannelManager): its channel's worker reads them.
            return new CameraEventReceiverWorker(subscriberId, _rtChannelsProvider.GetRealTimeCameraChannel(channelId), _eventQueue, QueueSize);

        Gardalor.RealTimeFrameProviding.RealTimeCameraChannel realTimeCameraChannel = _rtChannelsProvider.GetRealTimeCameraChannel(channelId);
        return new CameraEventReceiverWorker(subscriberId, realTimeCameraChannel, _eventQueue,
            QueueSize);
    }

    //так как ConcurrentDictionary есть ситуация когда происходит перезаписывание, нужно переподписать новую модель для этого канала.
    //Однако только в случае когда ранее корректно происходила подписка.
    private void OnRtChannelAdded(Guid channelId)
    {
        // ToList takes a snapshot of the matches because the loop removes and re-adds entries in
        // _sessions. If re-registration fails, TryRegister logs and returns false, and the
        // subscriber stays removed.
        foreach(SessionInfo session in _sessions.Values.Where(s => s.SessionId == channelId).ToList())
        {
            IsRegistered(session.ConnectionId);
            TryRegister(session.ConnectionId, session.SessionId,
                session.AuthInfo, session.IsActive);
        }
    }
}
