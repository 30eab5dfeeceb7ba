/*
 * Connects to the info channels of the local server and passes their channel events on through the
 * EventReceived event. Start reads the full multi-server config and the HTTP port, initializes and
 * establishes the info channels with the super-user credentials, then subscribes to all event
 * types on each channel id returned by ChannelWithFaces. Stop undoes this for every recorded
 * subscription and clears the records. Both methods run under one lock and check the established
 * flag, so a second Start or Stop does nothing until the other method has run.
 */
using Gardalor;
using Gardalor.Common;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.MessengerBotIntegration;
using Gardalor.ConfigProviding;
using System;
using System.Collections.Concurrent;

internal class ChannelEventSubscriber : IService, IRealTimeFrameProvider
{
    /// <summary>
    /// Keeps the subscription made for each channel, so that Stop can pass the same object back to
    /// UnsubscribeEvents.
    /// </summary>
    private readonly ConcurrentDictionary<InfoChannel, ChannelEventSubscription> _channelEventSubscriptions = new ConcurrentDictionary<InfoChannel, ChannelEventSubscription>();

    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IMultiServerConfigProvider _multiServerConfigProvider;
    /// <summary>
    /// Set only at the end of Start, so a Start that throws part way leaves it false.
    /// </summary>
    private bool _areInfoChannelsEstablished;
    private readonly object _lockObj = new object();

    public ChannelEventSubscriber(ISingleServerConfigReader singleServerConfigReader, IMultiServerConfigProvider multiServerConfigProvider)
    {
        _singleServerConfigReader = singleServerConfigReader;
        _multiServerConfigProvider = multiServerConfigProvider;
    }

    public event Action<CoreEvent> EventReceived;

    public void Start()
    {
        lock (_lockObj)
        {
            if (_areInfoChannelsEstablished)
            {
                return;
            }

            var commonConfig = _multiServerConfigProvider.GetFullConfig();
            Gardalor.ClientServer.PortSettings port = _singleServerConfigReader.GetPortSettings();
            InfoChannel.Initialize("127.0.0.1", port.GetHttpPort(), commonConfig);
            var authInfo = new AuthInfo { UserName = commonConfig.SuperUser, Password = commonConfig.SuperPass };
            InfoChannel.EstablishInfoChannels(commonConfig, authInfo, false);
            var facesChannels = ChannelWithFaces.GetAllChannelsWithFaces(commonConfig);
            // Each returned id is looked up as an info channel and subscribed to every event type.
            foreach (var guid in facesChannels)
            {
                var channel = InfoChannel.GetInfoChannelByObjectId(guid);
                SubscribeEvents(channel, guid);
            }
            _areInfoChannelsEstablished = true;
        }
    }

    public void Stop()
    {
        lock (_lockObj)
        {
            if (!_areInfoChannelsEstablished)
            {
                return;
            }
            foreach (var infoChannel in _channelEventSubscriptions.Keys)
            {
                infoChannel.ChannelEventCame -= InfoChannelEventCame;
                // The dictionary is cleared only after this loop, so every key read here still has
                // its entry.
                var subscription = _channelEventSubscriptions[infoChannel];
                infoChannel.UnsubscribeEvents(subscription);
                infoChannel.StopReading(false);
            }
            _channelEventSubscriptions.Clear();
            _areInfoChannelsEstablished = false;
        }
    }

    private void SubscribeEvents(InfoChannel reader, Guid guidChannel)
    {
        // The handler is attached before the subscription request, so events that arrive right
        // after SubscribeChannelEvents already reach InfoChannelEventCame.
        reader.ChannelEventCame += InfoChannelEventCame;
        var subscription = new ChannelEventSubscription(guidChannel, ChannelEventTypes.All);
        // If the same channel object comes back for two ids, TryAdd keeps only the first
        // subscription in the dictionary.
        _channelEventSubscriptions.TryAdd(reader, subscription);
        reader.SubscribeChannelEvents(subscription);
    }

    private void InfoChannelEventCame(object sender, NewChannelEventEventArgs newChannelEventEventArgs)
    {
        // Forwards only the channel event carried by the args, and does nothing when no one
        // listens.
        EventReceived?.Invoke(newChannelEventEventArgs.ChEvent);
    }
}
