using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The server's side of a client's info channel (065's InfoChannel): the answer to an InfoChannelRequest stays open,
    /// and the events of the channels and the system events the channel subscribed to (SubscribeEventsRequestProcessor)
    /// are written on it as they come, one BinarySerializer object each (CoreEvent), with a keep-alive event
    /// (KeepAliveEvent) at once when the answer opens and when nothing came for KeepAliveIntervalMs; the answer ends when the client goes (a write fails).
    /// While open, the channel is registered in the server's ChannelRegistry under the info channel's id.
    /// The licence check publishes here the time of the last successful synchronisation read from the key file
    /// (K2CLdt) and the key's protected block of that record (K2CScb), once the key has taken them.
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true)]
    public class InfoChannelRequestProcessor : RequestProcessor<InfoChannelRequest>
    {
        public static DateTime K2CLdt { get; set; }

        public static byte[] K2CScb { get; set; }

        /// <summary>Sent when no event came for so long; well inside the client's read timeout.</summary>
        private const int KeepAliveIntervalMs = 5000;

        /// <summary>The open info channels by their id; subscriptions that came before their channel opened, by its id.</summary>
        private static readonly Dictionary<Guid, InfoChannelRequestProcessor> OpenChannels = new Dictionary<Guid, InfoChannelRequestProcessor>();
        private static readonly Dictionary<Guid, SubscribeEventsRequest> PendingSubscriptions = new Dictionary<Guid, SubscribeEventsRequest>();

        private readonly IVideoServerBehaviour _channels;
        private readonly ChannelEventQueue _queue = new ChannelEventQueue(500);
        private readonly List<RealTimeCameraChannel> _attached = new List<RealTimeCameraChannel>();
        private IRealTimeSystemEventsChannel _systemEvents;
        private InfoChannelRequest _request;

        public InfoChannelRequestProcessor(IVideoServerBehaviour channels)
        {
            _channels = channels;
        }

        /// <summary>Hands a client's subscription to its open info channel, or keeps it until the channel opens.</summary>
        internal static void Subscribe(SubscribeEventsRequest request)
        {
            InfoChannelRequestProcessor channel;
            lock (OpenChannels)
            {
                if (!OpenChannels.TryGetValue(request.InfoChannelId, out channel))
                {
                    PendingSubscriptions[request.InfoChannelId] = request;
                    return;
                }
            }
            channel.ApplySubscription(request);
        }

        protected override void ProcessRequestInternal(InfoChannelRequest request)
        {
            _request = request;
            SubscribeEventsRequest pending;
            lock (OpenChannels)
            {
                OpenChannels[request.InfoChannelId] = this;
                if (PendingSubscriptions.TryGetValue(request.InfoChannelId, out pending))
                    PendingSubscriptions.Remove(request.InfoChannelId);
            }
            // The connected clients' report and the commands sent to clients (ClientsInfoCollector, RemoteCommandDispatcher)
            // find the client here. No request says the client's monitor: its MonitorId stays empty.
            var client = ClientData;
            ChannelRegistry.Register(request.InfoChannelId, new ChannelHolder(new Client(this, new global::ClientData
            {
                IpAddress = client?.FromHost,
                ComputerName = client?.ComputerName
            })));
            try
            {
                if (pending != null)
                    ApplySubscription(pending);
                var stream = OutputStream;
                var keepAlive = CoreEvent.CreateSystemEvent(new KeepAliveEvent(),
                    InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.None);
                // The first keep-alive at once: the answer (its headers) opens with it, and the client's first read returns.
                var coreEvent = keepAlive;
                while (true)
                {
                    try
                    {
                        BinarySerializer.Serialize(stream, coreEvent);
                        stream.Flush();
                    }
                    catch (Exception ex) when (ex is IOException || ex is HttpListenerException || ex is ObjectDisposedException)
                    {
                        // The client has gone.
                        return;
                    }
                    coreEvent = _queue.Dequeue(KeepAliveIntervalMs) ?? keepAlive;
                }
            }
            finally
            {
                ChannelRegistry.Unregister(request.InfoChannelId);
                lock (OpenChannels)
                {
                    InfoChannelRequestProcessor open;
                    if (OpenChannels.TryGetValue(request.InfoChannelId, out open) && open == this)
                        OpenChannels.Remove(request.InfoChannelId);
                }
                lock (_attached)
                {
                    ApplySubscription(null);
                    _queue.Dispose();
                }
            }
        }

        /// <summary>
        /// The channel's queue is attached to the subscribed channels this user may reach (all their events) and to the
        /// server's system events of the types selected; a former subscription is replaced, none detaches all.
        /// </summary>
        private void ApplySubscription(SubscribeEventsRequest subscription)
        {
            var infoChannelId = _request.InfoChannelId;
            lock (_attached)
            {
                foreach (var channel in _attached)
                    channel.DetachEventQueue(infoChannelId);
                _attached.Clear();
                _systemEvents?.UnsubscribeEvents(infoChannelId);
                _systemEvents = null;
                if (subscription == null || _queue.IsDisposed)
                    return;

                foreach (var channelSubscription in subscription.ChannelEventSubscriptions ?? new List<ChannelEventSubscription>())
                {
                    var channel = _channels?.GetRtChannel(channelSubscription.ChannelId, _request.AuthInfo);
                    if (channel == null)
                        continue;
                    channel.AttachEventQueue(infoChannelId, _queue);
                    _attached.Add(channel);
                }
                if (subscription.SystemEvents != null)
                {
                    _systemEvents = GetSystemEventsChannel();
                    _systemEvents?.SubscribeEvents(infoChannelId, new SystemEventsSubscriber(subscription.SystemEvents,
                        (sender, e) => { if (!_queue.IsDisposed) _queue.Enqueue(e.ChEvent); }));
                }
            }
        }

        /// <summary>The open info channel as the server's channel registry holds a client's.</summary>
        private sealed class Client : ClientChannel
        {
            private readonly InfoChannelRequestProcessor _processor;
            private readonly global::ClientData _clientData;

            public Client(InfoChannelRequestProcessor processor, global::ClientData clientData)
            {
                _processor = processor;
                _clientData = clientData;
            }

            public override global::ClientData ClientData => _clientData;

            public override string UserName => _processor._request.AuthInfo?.UserName;

            public override AuthInfo AuthInfo => _processor._request.AuthInfo;

            public override Guid ProcssorId => _processor._request.InfoChannelId;

            /// <summary>Sends an event to the client on its info channel.</summary>
            public override void SendEvent(CoreEvent coreEvent)
            {
                if (!_processor._queue.IsDisposed)
                    _processor._queue.Enqueue(coreEvent);
            }
        }

        /// <summary>The running server's system events (none where no server host runs).</summary>
        private static IRealTimeSystemEventsChannel GetSystemEventsChannel()
        {
            try
            {
                return ServerContext.GetInstance().ServerRealTimeSystemEventsChannel;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
