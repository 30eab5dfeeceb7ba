/*
 * Runs a background thread that, while at least one subscriber is registered, attaches a bounded
 * event queue to each ONVIF-compatible real-time channel. It polls those queues about every 20 ms
 * and raises OnvifEventReceived on that thread for each event that passes the compatibility check.
 * Subscribe and Unsubscribe keep a count under a lock on the wait handle, and the handle parks the
 * worker while the count is zero. Channel start and removal callbacks only mark the channel list
 * as stale, and the worker does the attaching, detaching and queue disposal. Dispose sets the stop
 * flag and wakes the worker, which detaches from its channels and disposes the wait handle before
 * it exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using ArchiveChannel.ArchiveEventSupport.EventLookup;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using Gardalor.Util;
using CommonTools.DataQueue;

class OnvifEventReceivedEventArgs : EventArgs
{
    private readonly ChannelEvent _onvifCompatibleEvent;

    public OnvifEventReceivedEventArgs(RawEvent rawEvent, Guid channelId, string[] onvifEventTopics)
    {
        _onvifCompatibleEvent = new ChannelEvent(rawEvent, channelId, onvifEventTopics);
    }

    public ChannelEvent OnvifEvent => _onvifCompatibleEvent;
}

partial class OnvifEventListener : IDisposable
{
    /// <summary>
    /// Capacity given to every per-channel DataQueue that UpdateSubscriptionToChannels creates.
    /// </summary>
    private const int ChannelEventQueueMaxCapacity = 100;
    /// <summary>
    /// Milliseconds passed to TimeoutHelper.IsTimeout together with the tick count of the last
    /// compatible channel change, so a burst of changes leads to one rebuild once the threshold is
    /// reported as passed.
    /// </summary>
    private const double SubscriptionListExpirationThreshold = 10000d;

    private readonly OnvifCompatibilityService _rtspSpecificInfoProvider;
    private volatile bool _isDisposed;
    private volatile bool _isStopping;
    /// <summary>
    /// Set by channel callbacks and cleared by the worker just before a rebuild; the flag alone
    /// does not trigger a rebuild, because the threshold check must also pass.
    /// </summary>
    private volatile bool _channelsShouldBeUpdated;
    /// <summary>
    /// Read and changed by UnsubscribeFromChannels, UpdateSubscriptionToChannels and
    /// DistributeReceivedEventsFromChannels, which the worker thread calls, so it has no lock and
    /// must be kept off other threads.
    /// </summary>
    private readonly Dictionary<Guid, DataQueue<CoreEvent>> _channelEventQueues = new Dictionary<Guid, DataQueue<CoreEvent>>();
    private volatile int _activeSubscriptionsCount;
    private volatile int _lastSubscriptionUpdateTickCount;
    /// <summary>
    /// Key under which this listener's queues are attached to and detached from channels; it is a
    /// new Guid for each instance.
    /// </summary>
    private readonly Guid _serviceSessionId = Guid.NewGuid();

    private readonly Dictionary<Type, string[]> _eventUriCache = new Dictionary<Type, string[]>();

    /// <summary>
    /// Signalled while subscribers exist or while stopping, and also the lock object for the count,
    /// the stop flag and its own disposal.
    /// </summary>
    private readonly ManualResetEvent _hasActiveSubscriptionsEvent = new ManualResetEvent(false);
    private readonly IRtChannelsController _rtChannelsController;

    public event EventHandler<OnvifEventReceivedEventArgs> OnvifEventReceived;

    /// <summary>
    /// Both channel events go to the same handler, and the worker starts at once, then blocks in
    /// WaitOne until the first Subscribe.
    /// </summary>
    public OnvifEventListener(OnvifCompatibilityService rtspSpecificInfoProvider, IRtChannelsController rtChannelsController)
    {
        _rtspSpecificInfoProvider = rtspSpecificInfoProvider;
        _rtChannelsController = rtChannelsController;
        _rtChannelsController.RtChannelStarted += OnRtChannelChanged;
        _rtChannelsController.RtChannelRemoved += OnRtChannelChanged; 
        ThreadWrapper.Run(ListenAndDistributeEventsWorkFunc, "OnvifEventServiceListenerThread");
    }

    /// <summary>
    /// Runs on whatever thread the controller raises its events on; it only records the time and
    /// sets the flag and leaves the rebuild to the worker, and it ignores channels that
    /// IsChannelIdCompatible rejects.
    /// </summary>
    private void OnRtChannelChanged(Guid channelId)
    {
        var channelAffectsOnvifServer = _rtspSpecificInfoProvider.IsChannelIdCompatible(channelId);
        if (!channelAffectsOnvifServer)
            return;

        // The tick count is written before the flag, so the worker measures the threshold from
        // this change, and each further change delays the rebuild again.
        _lastSubscriptionUpdateTickCount = Environment.TickCount;
        _channelsShouldBeUpdated = true;
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;
        _rtChannelsController.RtChannelStarted -= OnRtChannelChanged;
        _rtChannelsController.RtChannelRemoved -= OnRtChannelChanged;
        // The stopping flag is set before Set, and the worker checks _isStopping after it wakes, so
        // a worker blocked on WaitOne leaves its loop. Both are done under the lock the worker
        // takes to dispose the wait handle, so Set never meets a disposed handle.
        lock (_hasActiveSubscriptionsEvent)
        {
            _isStopping = true;
            _hasActiveSubscriptionsEvent.Set(); // to wake up from waiting for subscribers
        }
    }

    public void Subscribe()
    {
        // The event is set only on the 0→1 transition and reset on the return to 0, which wakes
        // the worker and parks it again. The count changes are made under a lock.
        lock (_hasActiveSubscriptionsEvent)
        {
            var isFirstSubscriber = _activeSubscriptionsCount == 0;
            _activeSubscriptionsCount++;
            if (isFirstSubscriber)
                _hasActiveSubscriptionsEvent.Set();
        }
    }

    /// <summary>
    /// Each call must pair with an earlier Subscribe; the reset at zero makes the worker's next
    /// WaitOne block once it has detached from all channels.
    /// </summary>
    public void Unsubscribe()
    {
        lock (_hasActiveSubscriptionsEvent)
        {
            _activeSubscriptionsCount--;
            if (_activeSubscriptionsCount == 0)
                _hasActiveSubscriptionsEvent.Reset();
        }
    }

    /// <summary>
    /// Each pass parks while there are no subscribers, rebuilds the channel list when it is empty
    /// or when a flagged change is old enough, then drains all queues and sleeps 20 ms. An
    /// exception that escapes the loop is logged and ends the thread without the cleanup after the
    /// loop.
    /// </summary>
    void ListenAndDistributeEventsWorkFunc(ThreadArgs threadArgs)
    {
        try
        {
            var onvifCompatibleChannels = new List<RealTimeCameraChannel>();
            while (threadArgs.IsNotCanceled && !_isStopping)
            {
                if (_activeSubscriptionsCount == 0)
                {
                    // Detaching before parking stops channels from filling queues that nobody
                    // drains, and clearing the list forces a full rebuild on waking.
                    UnsubscribeFromChannels(onvifCompatibleChannels);
                    onvifCompatibleChannels.Clear();
                    _hasActiveSubscriptionsEvent.WaitOne(Timeout.Infinite);
                    // Dispose sets the event too, so after waking only the stop flag tells
                    // shutdown apart from a new subscriber.
                    if (_isStopping)
                        break;
                }

                var channelListStoredForTooLong = TimeoutHelper.IsTimeout(_lastSubscriptionUpdateTickCount, SubscriptionListExpirationThreshold);
                // Example: channels change at tick 50000 and again at 55000; the flag is set both
                // times, but the rebuild waits until IsTimeout reports 10000 ms past 55000.
                var updateNecessary = _channelsShouldBeUpdated && channelListStoredForTooLong;

                // An empty list also triggers a rebuild, so when no compatible channels exist
                // GetOnvifCompatibleRtChannels is queried on every pass.
                if (onvifCompatibleChannels.Count == 0 || updateNecessary)
                {
                    // The flag is cleared before the rebuild, so a change arriving during the
                    // rebuild triggers another rebuild.
                    _channelsShouldBeUpdated = false;
                    onvifCompatibleChannels = UpdateSubscriptionToChannels(onvifCompatibleChannels);
                }

                // Handlers of OnvifEventReceived run on this thread, so a slow handler delays the
                // draining of every channel; the sleep below sets the polling rate.
                DistributeReceivedEventsFromChannels();
                Thread.Sleep(20);
            }

            // On a normal exit everything is detached, then the handle is disposed under the same
            // lock that Dispose takes around Set.
            UnsubscribeFromChannels(onvifCompatibleChannels);
            lock (_hasActiveSubscriptionsEvent)
                _hasActiveSubscriptionsEvent.Dispose();
        }
        catch (Exception e)
        {
            ServerErrorLog.LogInfoWithException(e, @"ONVIF event distribution thread stopped");
        }
    }

    /// <summary>
    /// Detaches by session id first, then removes and disposes the queue if one is recorded; a
    /// channel with no queue entry is only detached.
    /// </summary>
    private void UnsubscribeFromChannels(IEnumerable<RealTimeCameraChannel> channels)
    {
        foreach (var channel in channels)
        {
            channel.DetachEventQueue(_serviceSessionId);
            if (_channelEventQueues.TryGetValue(channel.ChannelId, out var eventQueue))
            {
                _channelEventQueues.Remove(channel.ChannelId);
                eventQueue.Dispose();
            }
        }
    }

    /// <summary>
    /// Compares the new compatible list with the old one using Except, which relies on the channel
    /// type's equality. Example: old {A, B} and new {B, C} detach A, attach a new queue to C and
    /// leave B's queue in place. The returned list becomes the worker's current list.
    /// </summary>
    private List<RealTimeCameraChannel> UpdateSubscriptionToChannels(List<RealTimeCameraChannel> oldOnvifCompatibleChannels)
    {
        var onvifCompatibleChannels = _rtspSpecificInfoProvider.GetOnvifCompatibleRtChannels().ToList();
        var channelsToUnsubscribeFrom = oldOnvifCompatibleChannels.Except(onvifCompatibleChannels);
        var channelsToSubscribeTo = onvifCompatibleChannels.Except(oldOnvifCompatibleChannels);

        UnsubscribeFromChannels(channelsToUnsubscribeFrom);

        foreach (var channel in channelsToSubscribeTo)
        {
            // Dictionary.Add throws if the id already has a queue, so a channel must be detached
            // before it is attached again.
            var eventQueue = new DataQueue<CoreEvent>(ChannelEventQueueMaxCapacity, false, false);
            channel.AttachEventQueue(_serviceSessionId, eventQueue);
            _channelEventQueues.Add(channel.ChannelId, eventQueue);
        }

        return onvifCompatibleChannels;
    }

    /// <summary>
    /// Drains each queue with one DequeueAll call, where a null result means there is nothing to
    /// hand out. An exception is logged with that channel's id and the loop moves on, so it loses
    /// only the rest of that channel's dequeued batch.
    /// </summary>
    private void DistributeReceivedEventsFromChannels()
    {
        foreach (var channelEventQueue in _channelEventQueues)
        {
            try
            {
                var receivedEvents = channelEventQueue.Value.DequeueAll();
                if (receivedEvents == null)
                    continue;

                foreach (var receivedEvent in receivedEvents)
                {
                    string[] eventUri;
                    // Events that IsEventCompatibleWithOnvifServer rejects are dropped; for
                    // accepted events, eventUri holds the topics it reports.
                    if (IsEventCompatibleWithOnvifServer(receivedEvent.RawEvent, out eventUri))
                        RaiseOnvifCompatibleEventReceived(receivedEvent, eventUri);
                }
            }
            catch (Exception e)
            {
                var channelId = channelEventQueue.Key;
                var format = $"Error while distributing events from ONVIF server, channelId {channelId}";
                ServerErrorLog.LogInfoWithException(e, format);
            }
        }
    }

    /// <summary>
    /// When no handler is attached, the null-conditional invoke does nothing, but the queues have
    /// still been drained.
    /// </summary>
    private void RaiseOnvifCompatibleEventReceived(IArchiveEvent coreEvent, string[] onvifEventTopics)
    {
        var eventArgs = new OnvifEventReceivedEventArgs(coreEvent.RawEvent, coreEvent.ChannelId, onvifEventTopics);
        OnvifEventReceived?.Invoke(this, eventArgs);
    }
}
