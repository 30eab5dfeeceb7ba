/*
 * Keeps one decoding system per source and stream type, shared by every subscriber of that pair,
 * and records which frame provider each subscriber came through. Both Create methods look up or
 * build the system under one lock, hook its FrameBufferReleased event and hand out a
 * per-subscriber async or sync endpoint. A system built by the call is attached to the provider's
 * frame queue only after the lock is released. When a system reports a released buffer, the
 * subscriber mapping is removed. If the system's queue length is below one, it is also disposed,
 * unregistered and detached from its provider.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

class FrameDistributorRegistry
{
    private readonly IDecodingSystemFactory _decodingSystemFactory;
    /// <summary>
    /// Guards both dictionaries. Provider attach and detach calls are made outside it.
    /// </summary>
    private readonly object _sync = new object();
    private readonly Dictionary<SourceStreamKey, IFrameQueue> _decodingSystems = new Dictionary<SourceStreamKey, IFrameQueue>();
    /// <summary>
    /// Maps a subscriber id to the provider it subscribed through. A repeated subscription
    /// overwrites the entry.
    /// </summary>
    private readonly Dictionary<Guid, IRawFramesProvider> _subscribersToSourcesMap = new Dictionary<Guid, IRawFramesProvider>();

    public FrameDistributorRegistry(IDecodingSystemFactory decodingSystemFactory)
    {
        _decodingSystemFactory = decodingSystemFactory;
    }

    /// <summary>
    /// Подключает к декодирующей системе подписчика.
    /// </summary>
    /// <param name="rawFramesProvider">Источник кадров.</param>
    /// <param name="channelStreamType">Тип потока.</param>
    /// <param name="rotationMode">Режим поворота кадра.</param>
    /// <param name="subscriber">Подсистема подписчика.</param>
    /// <returns>Асинхронный декодирующий фреймфлоу.</returns>
    public AsyncFrameDistributor CreateAsyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, Gardalor.Config.RotationModes rotationMode, ConsumerRequest subscriber)
    {
        // Records whether this call created the system, so each system is attached to its provider
        // only once.
        var needAttach = false;
        AsyncFrameDistributor distributor;
        IFrameQueue controller;

        lock (_sync)
        {
            _subscribersToSourcesMap[subscriber.ConsumerId] = rawFramesProvider;

            var decSystemParams = new SourceStreamKey(rawFramesProvider.SourceId, channelStreamType);
            if (!_decodingSystems.TryGetValue(decSystemParams, out controller))
            {
                // Later subscribers of the same source and stream type reuse the system created
                // here instead of calling the factory.
                controller = _decodingSystemFactory.CreateDecodingSystem(channelStreamType, rawFramesProvider.SourceId, 50, rotationMode, subscriber);
                // The handler captures this provider, so teardown can rebuild the system's key
                // without the subscriber map.
                controller.FrameBufferReleased += (releasedStreamType, releasedConsumerId) => OnControllerEmpty(rawFramesProvider, releasedStreamType, releasedConsumerId);

                _decodingSystems.Add(decSystemParams, controller);

                needAttach = true;
            }

            distributor = controller.GetFrameSource(subscriber);
        }

        if (needAttach)
        {
            // Runs after the lock is released, so the provider call is not made while _sync is
            // held. The system itself is passed as the queue writer.
            rawFramesProvider.AttachFrameQueue(channelStreamType, controller.FrameQueueId, (IQueueWriter<FrameRef>)controller);
        }

        return distributor;
    }

    /// <summary>
    /// Подключает к декодирующей системе подписчика.
    /// </summary>
    /// <param name="rawFramesProvider">Источник кадров.</param>
    /// <param name="channelStreamType">Тип потока.</param>
    /// <param name="rotationMode">Режим поворота кадра.</param>
    /// <param name="subscriber">Подсистема подписчика.</param>
    /// <returns>Синхронный декодирующий фреймфлоу.</returns>
    public DecodingSubscriberHandle CreateSyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, Gardalor.Config.RotationModes rotationMode, ConsumerRequest subscriber)
    {
        var needAttach = false;
        DecodingSubscriberHandle distributor;
        IFrameQueue controller;

        lock (_sync)
        {
            _subscribersToSourcesMap[subscriber.ConsumerId] = rawFramesProvider;

            var decSystemParams = new SourceStreamKey(rawFramesProvider.SourceId, channelStreamType);
            if (!_decodingSystems.TryGetValue(decSystemParams, out controller))
            {
                controller = _decodingSystemFactory.CreateDecodingSystem(channelStreamType, rawFramesProvider.SourceId, 50, rotationMode, subscriber);
                controller.FrameBufferReleased += (releasedStreamType, releasedConsumerId) => OnControllerEmpty(rawFramesProvider, releasedStreamType, releasedConsumerId);

                _decodingSystems.Add(decSystemParams, controller);

                needAttach = true;
            }

            // Uses the same lookup as the async method, but GetFrameWriter returns a synchronous
            // handle.
            distributor = controller.GetFrameWriter(subscriber);
        }

        if (needAttach)
        {
            rawFramesProvider.AttachFrameQueue(channelStreamType, controller.FrameQueueId, (IQueueWriter<FrameRef>)controller);
        }

        return distributor;
    }

    /// <summary>
    /// Finds the subscriber's provider in the map and delegates. Unknown subscribers are ignored.
    /// </summary>
    private void OnControllerEmpty(ChannelStreamTypes channelStreamType, Guid consumerId)
    {
        IRawFramesProvider source;

        lock (_sync)
        {
            if (!_subscribersToSourcesMap.TryGetValue(consumerId, out source))
            {
                return;
            }
        }

        OnControllerEmpty(source, channelStreamType, consumerId);
    }

    /// <summary>
    /// Same as above, with the source that the released system belongs to.
    /// </summary>
    private void OnControllerEmpty(IRawFramesProvider source, ChannelStreamTypes channelStreamType, Guid consumerId)
    {
        var frameQueueId = Guid.Empty;

        lock (_sync)
        {
            // The mapping is removed even when no system is found or the system stays registered.
            _subscribersToSourcesMap.Remove(consumerId);

            var decSystemParams = new SourceStreamKey(source.SourceId, channelStreamType);
            if (!_decodingSystems.TryGetValue(decSystemParams, out var decodingSystem))
            {
                return;
            }

            // Teardown happens only when nothing is queued; otherwise the system stays registered.
            if (decodingSystem.GetQueueLength() < 1)
            {
                frameQueueId = decodingSystem.FrameQueueId;
                ((IDisposable)decodingSystem).Dispose();

                _decodingSystems.Remove(decSystemParams);
            }
        }

        // Detaching runs outside the lock and only for a system that was disposed above.
        if (frameQueueId != Guid.Empty)
        {
            source.DetachFrameQueue(channelStreamType, frameQueueId);
        }
    }

    /// <summary>
    /// Dictionary key pairing a source id with a stream type. Equality compares both fields.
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
