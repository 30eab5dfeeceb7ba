using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor.ClientServer;
using System.Runtime.InteropServices;
using Basic.Device.Analysts.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // An event type of a plug-in's own assembly, under the server branch of the event tree.
    [EventLocalizedName("Tests.ClientFabric.ServerSideEvent")]
    [EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
    [EventSaveable(EventSaveMode.UnifiedLog, "ClientFabricTests")]
    [Guid("5d0c7a51-3b0e-4c43-9f55-6f1d2a7e9c01")]
    public class ClientFabricServerSideEvent : RawEvent
    {
    }

    // Declares no name, tree path nor saving.
    [Guid("5d0c7a51-3b0e-4c43-9f55-6f1d2a7e9c02")]
    public class ClientFabricBareEvent : RawEvent
    {
    }

    [Guid("5d0c7a51-3b0e-4c43-9f55-6f1d2a7e9c03")]
    public abstract class ClientFabricAbstractEvent : RawEvent
    {
    }

    [Serializable]
    [GardalorSerializable]
    public class ClientFabricChannelEvent : RawEvent
    {
    }

    public class ClientFabricTests
    {
        [Fact]
        public void EventCatalogListsTheServerEventTypesOfTheLoadedAssemblies()
        {
            var descriptions = EventCatalog.GetReadOnlyECD().EventDescriptions;
            var serverEvents = new EventDescriptionCatalog(descriptions).ServerEventDescriptions.ToList();

            var serverEvent = Assert.Single(serverEvents, d => d.EventType == typeof(ClientFabricServerSideEvent));
            Assert.Equal(new Guid("5d0c7a51-3b0e-4c43-9f55-6f1d2a7e9c01"), serverEvent.GUID);
            Assert.False(string.IsNullOrEmpty(serverEvent.GUIName));
            Assert.Equal(EventSaveMode.UnifiedLog, EventDescriptionCompiler.CompileDefault(serverEvent).SaveMode);
            // The camera's plate event stands under the device branch: in the catalog, not among the server events.
            Assert.True(descriptions.ContainsKey(typeof(CameraBuiltInPlateRecognitionEvent).GUID));
            Assert.DoesNotContain(serverEvents, d => d.EventType == typeof(CameraBuiltInPlateRecognitionEvent));
        }

        [Fact]
        public void TypeDeclaringNothingIsNotSavedAndAbstractTypesAreLeftOut()
        {
            var descriptions = EventCatalog.GetReadOnlyECD().EventDescriptions;

            var bare = descriptions[typeof(ClientFabricBareEvent).GUID];
            Assert.Null(bare.GUIName);
            Assert.Empty(bare.SubClassNames);
            Assert.Equal(EventSaveMode.NoSave, EventDescriptionCompiler.CompileDefault(bare).SaveMode);
            Assert.False(descriptions.ContainsKey(typeof(ClientFabricAbstractEvent).GUID));
        }
    
        [Fact]
        public void InfoChannelPassesTheServersChannelEventsOnAndSkipsKeepAlives()
        {
            var channelId = Guid.NewGuid();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var subscriptions = new BlockingCollection<SubscribeEventsRequest>();
            // The server: the info channel's answer is a keep-alive, then one event of the subscribed channel.
            var server = new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        var request = BinarySerializer.DeserializeSafe(body.ToArray());
                        if (request is InfoChannelRequest)
                        {
                            var initiator = InitiatorProvider.GetInitiator(Gardalor.SystemInitiatorTypes.System);
                            BinarySerializer.Serialize(context.Response.OutputStream,
                                CoreEvent.CreateSystemEvent(new KeepAliveEvent(), initiator, EventCategories.None));
                            BinarySerializer.Serialize(context.Response.OutputStream,
                                CoreEvent.CreateChannelEvent(channelId, new ClientFabricChannelEvent(), initiator, EventCategories.None));
                        }
                        else if (request is SubscribeEventsRequest)
                            subscriptions.Add((SubscribeEventsRequest)request);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
                catch (IOException) { }
            }) { IsBackground = true };
            server.Start();

            var infoChannel = new InfoChannel("http://127.0.0.1:" + port, null, false);
            var channelEvents = new BlockingCollection<CoreEvent>();
            var systemEvents = new BlockingCollection<CoreEvent>();
            infoChannel.ChannelEventCame += (sender, e) => channelEvents.Add(e.ChEvent);
            infoChannel.SystemEventCame += (sender, e) => systemEvents.Add(e.ChEvent);
            try
            {
                infoChannel.SubscribeChannelEvents(new ChannelEventSubscription(channelId, ChannelEventTypes.All));

                Assert.True(channelEvents.TryTake(out CoreEvent channelEvent, 10000));
                Assert.Equal(channelId, channelEvent.ChannelId);
                Assert.IsType<ClientFabricChannelEvent>(channelEvent.RawEvent);
                Assert.Equal(0, systemEvents.Count);
                // Once connected, the channel sends its subscriptions to the server.
                Assert.True(subscriptions.TryTake(out SubscribeEventsRequest subscription, 10000));
                Assert.Equal(channelId, Assert.Single(subscription.ChannelEventSubscriptions).ChannelId);
            }
            finally
            {
                infoChannel.StopReading(true);
                listener.Close();
            }
        }
    }
}
