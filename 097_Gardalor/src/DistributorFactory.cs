/*
 * Shares one decoding system among all subscribers of the same raw frame source and channel stream
 * type, building it on the first subscription and tearing it down once it empties. Both Create
 * methods look up or build the decoding system under one lock and register the subscriber with it.
 * They attach the system's frame queue to the provider after the lock is released, and only when
 * the system was newly built. The decoding system's SubscriberUnsubscribed event drives
 * OnSubscriberRemoved, which disposes an emptied system, unregisters it and detaches its queue
 * from the same provider.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

internal class DistributorFactory
{
    private readonly IDecodingSystemFactory _decodingSystemFactory;
    /// <summary>
    /// Guards both dictionaries; the provider's attach and detach calls are made outside it.
    /// </summary>
    private readonly object _syncRoot = new object();
    /// <summary>
    /// Keyed by source id and stream type; an entry is removed at the moment its decoding system is
    /// disposed.
    /// </summary>
    private readonly Dictionary<SourceStreamKey, IFrameDecodingSystem> _decodingSystems = new Dictionary<SourceStreamKey, IFrameDecodingSystem>();
    /// <summary>
    /// Remembers which provider each subscriber came from; removal takes the provider from the
    /// decoding system's handler instead, since one subscriber may hold several stream types.
    /// </summary>
    private readonly Dictionary<Guid, IRawFramesProvider> _subscribersToSourcesMap = new Dictionary<Guid, IRawFramesProvider>();

    public DistributorFactory(IDecodingSystemFactory decodingSystemFactory)
    {
        _decodingSystemFactory = decodingSystemFactory;
    }

    /// <summary>
    /// Returns an asynchronous distributor from the shared decoding system for this source and
    /// stream type, creating that system on first use.
    /// </summary>
    public DecodedAsyncDistributor CreateAsyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, Gardalor.Config.RotationModes rotationMode, IFrameSubscriber subscriber)
    {
        bool subscriberAdded = false;
        DecodedAsyncDistributor distributor;
        IFrameDecodingSystem decodingSystem;
        lock (_syncRoot)
        {
            // Overwrites any provider recorded earlier for the same subscriber id.
            _subscribersToSourcesMap[subscriber.Id] = rawFramesProvider;
            var key = new SourceStreamKey(rawFramesProvider.SourceId, channelStreamType);
            if (!_decodingSystems.TryGetValue(key, out decodingSystem))
            {
                decodingSystem = _decodingSystemFactory.CreateDecodingSystem(channelStreamType, rawFramesProvider.SourceId, 50, rotationMode, subscriber);
                // The handler captures this provider, so a later removal detaches the queue from
                // the same provider it was attached to.
                decodingSystem.SubscriberUnsubscribed += (removedStreamType, removedSubscriberId) => OnSubscriberRemoved(rawFramesProvider, removedStreamType, removedSubscriberId);
                _decodingSystems.Add(key, decodingSystem);
                // Set only when a new decoding system was built, which is the one case where the
                // queue still has to be attached below.
                subscriberAdded = true;
            }

            distributor = decodingSystem.Subscribe(subscriber);
        }

        // Existing decoding systems are already attached, so a second subscriber to the same key
        // skips this call.
        if (subscriberAdded)
        {
            rawFramesProvider.AttachFrameQueue(channelStreamType, decodingSystem.FrameQueueId, decodingSystem);
        }

        return distributor;
    }

    /// <summary>
    /// Follows the same lookup, creation and attach steps as CreateAsyncDistributor, but returns
    /// the FrameDecoder that the decoding system's GetStatistics gives for this subscriber.
    /// </summary>
    public FrameDecoder CreateSyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, Gardalor.Config.RotationModes rotationMode, IFrameSubscriber subscriber)
    {
        bool subscriberAdded = false;
        FrameDecoder distributor;
        IFrameDecodingSystem decodingSystem;
        lock (_syncRoot)
        {
            _subscribersToSourcesMap[subscriber.Id] = rawFramesProvider;
            var key = new SourceStreamKey(rawFramesProvider.SourceId, channelStreamType);
            if (!_decodingSystems.TryGetValue(key, out decodingSystem))
            {
                decodingSystem = _decodingSystemFactory.CreateDecodingSystem(channelStreamType, rawFramesProvider.SourceId, 50, rotationMode, subscriber);
                decodingSystem.SubscriberUnsubscribed += (removedStreamType, removedSubscriberId) => OnSubscriberRemoved(rawFramesProvider, removedStreamType, removedSubscriberId);
                _decodingSystems.Add(key, decodingSystem);
                subscriberAdded = true;
            }

            distributor = decodingSystem.GetStatistics(subscriber);
        }

        if (subscriberAdded)
        {
            rawFramesProvider.AttachFrameQueue(channelStreamType, decodingSystem.FrameQueueId, decodingSystem);
        }

        return distributor;
    }

    /// <summary>
    /// Raised by a decoding system when a subscriber leaves, with the provider that the decoding
    /// system is attached to.
    /// </summary>
    private void OnSubscriberRemoved(IRawFramesProvider rawFramesProvider, ChannelStreamTypes streamType, Guid subscriberId)
    {
        // Stays Guid.Empty unless the decoding system is torn down below, and so also tells
        // whether a detach is needed after the lock.
        var frameQueueId = Guid.Empty;
        lock (_syncRoot)
        {
            _subscribersToSourcesMap.Remove(subscriberId);

            var key = new SourceStreamKey(rawFramesProvider.SourceId, streamType);
            IFrameDecodingSystem decodingSystem;
            // Nothing to do when no system is registered for this source and stream type, for
            // example when an earlier call already removed it.
            if (!_decodingSystems.TryGetValue(key, out decodingSystem))
                return;

            // When GetQueueSize reports less than 1, the system is disposed and unregistered while
            // locked, and its queue id is kept for the detach.
            if (decodingSystem.GetQueueSize() < 1)
            {
                frameQueueId = decodingSystem.FrameQueueId;
                decodingSystem.Dispose();
                _decodingSystems.Remove(key);
            }
        }

        if (frameQueueId != Guid.Empty)
            rawFramesProvider.DetachFrameQueue(streamType, frameQueueId);
    }

    /// <summary>
    /// Key for the decoding-system map; two keys are equal when both the source id and the stream
    /// type match.
    /// </summary>
    private struct SourceStreamKey : IEquatable<SourceStreamKey>
    {
        public readonly Guid SourceId;
        public readonly ChannelStreamTypes StreamType;

        public SourceStreamKey(Guid sourceId, ChannelStreamTypes streamType)
        {
            SourceId = sourceId;
            StreamType = streamType;
        }

        public bool Equals(SourceStreamKey other)
        {
            return other.SourceId == SourceId && other.StreamType == StreamType;
        }
    }
}
