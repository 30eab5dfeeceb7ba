/*
 * Handles one client's attach, detach and keep-alive commands against decoding channels held by an
 * IChannelFactory. On attach it looks up the channel for the stream type and channel id. If there
 * is none, it takes a raw-frame provider from the optional finder or, failing that, creates its
 * own RawFramesReader over shared memory, and then creates the channel. Three dictionaries record
 * which channel each subscriber is on, which channels run on a reader created here, and the
 * subscribers of those channels, so that detach and Dispose can unsubscribe and remove channels.
 * LastPing holds the Environment.TickCount of the last attach or keep-alive.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Реализация клиента видеопотока, взаимодействующего с транспортным уровнем посредством общей памяти
/// </summary>
internal class ClientCommandsProcessor : IDisposable
{
    private readonly IChannelFactory _channelsStorage;
    private readonly ISharedMemoryFactory _sharedMemoryBuffers;
    private readonly IMcLogger _log;
    private readonly FrameProviderFinderBase _providerService;

    private readonly Guid _clientId;

    public Guid ClientId
    {
        get { return _clientId; }
    }

    /// <summary>
    /// Environment.TickCount in milliseconds, set at construction, on each attach and on each
    /// keep-alive; detach leaves it unchanged.
    /// </summary>
    private int _lastPing;

    public int LastPing
    {
        get { return _lastPing; }
        private set { _lastPing = value; }
    }

    /// <summary>
    /// Maps each subscriber attached through this processor to its channel key; Dispose walks it to
    /// unsubscribe.
    /// </summary>
    private readonly Dictionary<Guid, ChannelKey2> _subscrIdChannKeyDict = new Dictionary<Guid, ChannelKey2>();

    /// <summary>
    /// Filled only for channels whose raw frames come from a RawFramesReader created here, listing
    /// the subscriber ids attached through this processor; when a list empties in DetachSubscriber
    /// the channel is removed.
    /// </summary>
    private readonly Dictionary<ChannelKey2, List<Guid>> _channelKeySubscrDict =
        new Dictionary<ChannelKey2, List<Guid>>();

    /// <summary>
    /// Maps a channel key to the Guid given to the RawFramesReader created here; an entry marks the
    /// channel as owned by this processor and supplies the source id returned on later attaches.
    /// </summary>
    private readonly Dictionary<ChannelKey2, Guid> _channelSourceIdDict = new Dictionary<ChannelKey2, Guid>();

    public ClientCommandsProcessor(Guid clientId, IChannelFactory channelsStorage,
        ISharedMemoryFactory sharedMemoryBuffersFactory, IMcLogger errorsLogger,
        FrameProviderFinderBase providerService = null)
    {
        // providerService may be null; then every new channel gets its own RawFramesReader.
        if (clientId == Guid.Empty)
        {
            throw new ArgumentException("clientId");
        }

        if (sharedMemoryBuffersFactory == null)
        {
            throw new ArgumentNullException("sharedMemoryBuffersFactory");
        }

        if (channelsStorage == null)
        {
            throw new ArgumentNullException("channelsStorage");
        }

        if (errorsLogger == null)
        {
            throw new ArgumentNullException("errorsLogger");
        }

        _clientId = clientId;
        _channelsStorage = channelsStorage;
        _sharedMemoryBuffers = sharedMemoryBuffersFactory;
        _log = errorsLogger;
        _providerService = providerService;

        LastPing = Environment.TickCount;
    }

    /// <summary>
    /// Returns the command id, the source id (Guid.Empty unless the channel runs on a reader
    /// created here), and the subscriber id and buffer count reported by Subscribe.
    /// </summary>
    public ParentedItem AttachSubscriber(DecodingSession command)
    {
        var subscriptionParameters = command.Channel;

        CheckSubscriptionParameters(subscriptionParameters);

        var subscrId = subscriptionParameters.DecodingSubscriber.SubscriberId;
        var channelKey = new ChannelKey2(subscriptionParameters.StreamType, subscriptionParameters.ChannelId);
        var frameDecodingChannel = _channelsStorage.GetChannel(channelKey);
        Guid sourceId = Guid.Empty;
        DecodingSubscriptionInfo subscriptionInfo;   
        if (frameDecodingChannel == null)
        {
            IRawFramesProvider rawFramesProvider = null;
            if (_providerService != null)
            {
                rawFramesProvider =
                    _providerService.FindRawFramesProvider(subscriptionParameters.ChannelId);
            }

            if (rawFramesProvider == null) //такого источника сырых кадров нет - создаем свой
            {
                // The new Guid is the reader's second argument, which names its shared memory
                // region, and is returned to the client as the source id; the channel id goes in
                // as the first argument and 256*1024 as the block size.
                sourceId = Guid.NewGuid();
                rawFramesProvider =
                    new RawFramesReader(subscriptionParameters.ChannelId, sourceId, 256 * 1024, _sharedMemoryBuffers,
                        _log);
                _channelSourceIdDict[channelKey] = sourceId;

                _channelKeySubscrDict[channelKey] = new List<Guid> { subscrId }; //первый подписчик приходит с сырыми кадрами
            }

            frameDecodingChannel = _channelsStorage.CreateAndAddChannel(subscriptionParameters, rawFramesProvider);
            // The lambda captures rawFramesProvider; when the channel is disposed, the provider is
            // disposed only if it is a RawFramesReader, which cancels its reading thread.
            frameDecodingChannel.Disposed += (o, args) => (rawFramesProvider as RawFramesReader)?.Dispose();
        }
        else
        {
            // Drops any earlier subscription with this id on the channel before Subscribe below,
            // so attaching the same subscriber twice goes through Subscribe again.
            frameDecodingChannel.Unsubscribe(subscrId);

            // TryGetValue leaves sourceId as Guid.Empty when the key is absent, as for a channel
            // built on a found provider; that subscriber is then not listed in
            // _channelKeySubscrDict.
            if (_channelSourceIdDict.TryGetValue(channelKey, out sourceId)) //если наш подписчик - первый для полученных кадров, то добавляем его в словарь
            {
                _channelKeySubscrDict[channelKey].Add(subscrId);
            }
        }

        _subscrIdChannKeyDict[subscrId] = channelKey;

        subscriptionInfo = frameDecodingChannel.Subscribe(subscriptionParameters);

        LastPing = Environment.TickCount;

        return new ParentedItem(command.Id, sourceId, subscriptionInfo.SubscriberId,
            subscriptionInfo.BufferCount);
    }

    /// <summary>
    /// For an unknown channel, returns Guid.Empty as the subscriber id without touching any
    /// dictionary.
    /// </summary>
    public GroupedItem DetachSubscriber(ChannelStreamDescriptor command)
    {
        var channelKey = new ChannelKey2(command.StreamType, command.ChannelId);
        var frameDecodingChannel = _channelsStorage.GetChannel(channelKey);
        if (frameDecodingChannel == null)
        {
            return new GroupedItem(command.Id, Guid.Empty);
        }

        frameDecodingChannel.Unsubscribe(command.SubscriberId);
        _subscrIdChannKeyDict.Remove(command.SubscriberId);

        // Example: an owned channel with subscribers A and B. Detaching A leaves [B] and keeps the
        // channel unless its SubscriberCount is already 0. Detaching B empties the list, so the
        // channel is removed even if other subscribers remain on it.
        bool removeDecodingChannel = false;

        List<Guid> sourceGuids;
        if (_channelKeySubscrDict.TryGetValue(channelKey, out sourceGuids)) //удаляем нашего подписчика из словаря
        {
            sourceGuids.Remove(command.SubscriberId);
            if (sourceGuids.Count == 0)
            {
                _channelKeySubscrDict.Remove(channelKey);
                removeDecodingChannel = true;
            }
        }

        if (frameDecodingChannel.SubscriberCount == 0 ||
            removeDecodingChannel) //по соглашению, декодер, подписанный без подключения к реальной камере - должен сам отвалиться, когда подписчики отключатся
        {
            _channelsStorage.RemoveChannel2(channelKey);
            _channelSourceIdDict.Remove(channelKey);
        }

        return new GroupedItem(command.Id, command.SubscriberId);
    }

    public KeepAliveItem KeepAlive(ClientSession command)
    {
        LastPing = Environment.TickCount;
        return new KeepAliveItem(command.Id);
    }

    public void Dispose()
    {
        // Each unsubscribe and each removal has its own try, so one failure is logged and the rest
        // still run.
        foreach (var channelKeyPair in _subscrIdChannKeyDict)
        {
            try
            {
                _channelsStorage.GetChannel(channelKeyPair.Value)?.Unsubscribe(channelKeyPair.Key);
            }
            catch (Exception e)
            {
                _log.LogException(e, "ClientCommandsProcessor->Dispose->frameDecodingChannel?.RemoveSubcriber");
            }
        }

        // Only channels still listed as owned here are removed; channels on a found provider are
        // only unsubscribed from.
        foreach (var channelKey in _channelKeySubscrDict.Keys)
        {
            try
            {
                _channelsStorage.RemoveChannel2(channelKey);
            }
            catch (Exception e)
            {
                _log.LogException(e, "ClientCommandsProcessor->Dispose->frameDecodingChannel?.RemoveSubcriber");
            }
        }

        _subscrIdChannKeyDict.Clear();
        _channelKeySubscrDict.Clear();
        _channelSourceIdDict.Clear();
    }

    /// <summary>
    /// Rejects null at each level down to PostDecodingParameters, and negative scaled sizes; a
    /// width or height of zero passes.
    /// </summary>
    private static void CheckSubscriptionParameters(DecodingChannel subscriptionParameters)
    {
        if (subscriptionParameters == null)
        {
            throw new ArgumentNullException("subscriptionParameters");
        }

        if (subscriptionParameters.DecodingSubscriber == null)
        {
            throw new ArgumentException("attachSubscriberCommand: Subscriber is null");
        }

        if (subscriptionParameters.DecodingSubscriber.SubscriberParams == null)
        {
            throw new ArgumentException("attachSubscriberCommand: DecParams is null");
        }

        if (subscriptionParameters.DecodingSubscriber.SubscriberParams.PostDecodingParameters == null)
        {
            throw new ArgumentException("attachSubscriberCommand: PostDecodingParameters is null");
        }

        if (subscriptionParameters.DecodingSubscriber.SubscriberParams.PostDecodingParameters.ScaledWidth < 0 ||
            subscriptionParameters.DecodingSubscriber.SubscriberParams.PostDecodingParameters.ScaledHeight < 0)
        {
            throw new ArgumentException("attachSubscriberCommand: PostDecodingParameters size is invalid");
        }
    }
}
