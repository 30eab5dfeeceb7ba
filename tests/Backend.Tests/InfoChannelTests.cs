using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Basic.Device.Analysts.Events;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.Commands.PTZ.Position;
using Gardalor.IpDevices.PTZ;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The info channel: its server side (InfoChannelRequestProcessor) answering the built client (065's InfoChannel)
    // through the running server's modules (ConnectionModule, ConfigStorageModule); and the payloads of channel events
    // (PTZ answers, the tracker's track events) as they reach a client: the info channel's executor
    // (CommandRequestExecutor) reads the server's streamed answer, one BinarySerializer object after another, through
    // the safe binder.
    [Collection("Environment.ExitCode")]
    public class InfoChannelTests
    {
        // The client's channel event receiver against the running server: the info channels are opened to the
        // server's configuration (a channel bound to it), and the receiver reports the channel's info channel as
        // connected once the server answers it.
        [Fact]
        public void InfoChannelReceiverReportsTheServersInfoChannelConnected()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            InfoChannelReceiver receiver = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var config = reader.TryGetSingleServerConfig().Config.GetDeepCopy();
                var channelId = Guid.NewGuid();
                config.BindChannelToServer(channelId, reader.TryGetServerId());
                InfoChannel.Initialize("127.0.0.1", reader.GetPortSettings().GetHttpPort(), config);
                InfoChannel.EstablishInfoChannels(new AuthInfo { UserName = config.SuperUser, Password = config.SuperPass }, false);

                var events = new BlockingCollection<CoreEvent>();
                receiver = new InfoChannelReceiver(channelId);
                receiver.ChannelEventCame += (sender, e) => events.Add(e.ChEvent);
                receiver.StartReceiving();

                CoreEvent ev;
                bool connected = false;
                while (!connected && events.TryTake(out ev, 15000))
                {
                    Assert.Equal(channelId, ev.ChannelId);
                    var established = ev.RawEvent as EstablishedInfoChannelConnectionEvent;
                    connected = established != null && !established.IsJustStarted;
                }
                Assert.True(connected);
            }
            finally
            {
                if (receiver != null)
                    receiver.StopReceiving();
                InfoChannel.StopAllInfoChannels();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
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

        private static CommonConfig Config;

        private static IVideoServerBehaviour Channels;

        private sealed class OneChannel : IVideoServerBehaviour
        {
            public RealTimeCameraChannel Channel;
            public RealTimeCameraChannel GetRtChannel(Guid channelId, AuthInfo authInfo) =>
                Channel.ChannelId == channelId ? Channel : null;
        }

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                registry.RegisterInstance<IVideoServerBehaviour>(Channels);
            }
        }

        private sealed class App : IChannelEvents
        {
            private readonly string _url;
            private ClientServerMgr _manager;
            public App(string url) { _url = url; }
            public void Construct(IServiceLocator serviceLocator)
            {
                _manager = serviceLocator.Resolve<ClientServerMgr>();
                _manager.Start(_url);
            }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        // A channel's event put into its event queues (as its event receiver does) reaches the client's info channel
        // that subscribed to the channel.
        [Fact]
        public void ChannelEventReachesTheInfoChannelClient()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var secChannel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, secChannel);
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = secChannel.Id, ChDef = secChannel };
            channel.StartEventsProcessing();
            Channels = new OneChannel { Channel = channel };

            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url + "/"), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var infoChannel = new InfoChannel(url, AuthInfo.CreateFromStrings("admin", passHash), false);
            var channelEvents = new BlockingCollection<CoreEvent>();
            infoChannel.ChannelEventCame += (sender, e) => channelEvents.Add(e.ChEvent);
            try
            {
                infoChannel.SubscribeChannelEvents(new ChannelEventSubscription(channel.ChannelId, ChannelEventTypes.All));
                var capabilities = new PtzCapabilities { MoveToSupports = true };
                CoreEvent received = null;
                // The event is put in again until the channel is open and subscribed (bounded: 15 s).
                for (int i = 0; i < 75 && received == null; i++)
                {
                    channel.DistributeSystemEvent(CoreEvent.CreateChannelEvent(channel.ChannelId, new PtzCapabilitiesEvent(capabilities), null, EventCategories.None));
                    channelEvents.TryTake(out received, 200);
                }
                Assert.True(received != null, "no channel event reached the info channel");
                Assert.True(infoChannel.IsConnected);
                Assert.Equal(channel.ChannelId, received.ChannelId);
                Assert.True(((PtzCapabilitiesEvent)received.RawEvent).Capabilities.MoveToSupports);
            }
            finally
            {
                infoChannel.StopReading(true);
                run.Terminator.Terminate(0, "test");
                run.Stop();
                Channels = null;
            }
        }

        /// <summary>
        /// A stand-in server on 127.0.0.1: takes one POST (answering an Expect: 100-continue) and answers the
        /// bytes given, then closes.
        /// </summary>
        private static Task Serve(TcpListener listener, byte[] answer)
        {
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    client.ReceiveTimeout = 10000;
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = stream.ReadByte();
                        if (b < 0) return;
                        head.Append((char)b);
                    }
                    var headers = head.ToString().ToLowerInvariant();
                    if (headers.Contains("expect: 100-continue"))
                    {
                        var go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Write(go, 0, go.Length);
                    }
                    int at = headers.IndexOf("content-length:", StringComparison.Ordinal);
                    int length = at < 0 ? 0 : int.Parse(headers.Substring(at + 15, headers.IndexOf('\r', at) - at - 15).Trim());
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0) return;
                        read += n;
                    }
                    var status = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
                    stream.Write(status, 0, status.Length);
                    stream.Write(answer, 0, answer.Length);
                }
            });
        }

        [Fact]
        public void PtzAnswersReachTheInfoChannelClient()
        {
            var channelId = Guid.NewGuid();
            var capabilities = new PtzCapabilities { MoveToSupports = true, SupportedStepMoveDirections = PanTiltDirection.Left | PanTiltDirection.Up };
            var answer = new MemoryStream();
            // The server's side of the answer: each channel event is one BinarySerializer object.
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId, new PtzCapabilitiesEvent(capabilities), null, EventCategories.None));
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId,
                new CameraAbsolutePositionPtzEvent(new AbsoluteCameraPosition(90, -15, 4)), null, EventCategories.None));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var served = Serve(listener, answer.ToArray());
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                using (var executor = new CommandRequestExecutor(new InfoChannelRequest("http://127.0.0.1:" + port, null, true)))
                {
                    var first = (CoreEvent)executor.ReadPacket();
                    var caps = ((PtzCapabilitiesEvent)first.RawEvent).Capabilities;
                    Assert.Equal(channelId, first.ChannelId);
                    Assert.True(caps.MoveToSupports);
                    Assert.Equal(PanTiltDirection.Left | PanTiltDirection.Up, caps.SupportedStepMoveDirections);

                    var second = (CoreEvent)executor.ReadPacket();
                    var position = ((CameraAbsolutePositionPtzEvent)second.RawEvent).AbsoluteCameraPosition;
                    Assert.Equal(90, position.PanAbsolutePositionInDegrees);
                    Assert.Equal(-15, position.TiltAbsolutePositionInDegrees);
                    Assert.Equal(4, position.ZoomAbsoluteFactor);
                }
                Assert.True(served.Wait(10000), "the stand-in server did not end");
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>One frame's group (id 1) with its object at (x, y), 4000 units wide and high.</summary>
        private static RecogResult Frame(long time, ushort y, bool lost)
        {
            var result = new RecogResult(0, time);
            var group = new GroupDescriptionEx(new GroupDescription { id = 1, blobCount = 1, flags = lost ? 1 : 0 }, time);
            var blob = new Blob { ID = time, x = 30000, y = y, w = 4000, h = 4000, time = time };
            group.AddObject(new BlobEx(ref blob));
            result.AddGroup(group);
            return result;
        }

        // The tracker's event processor (as NativeTracker runs it on a server channel) follows an object walking down
        // into the alert zone (the lower half) and closes its track; its track events, carried as channel events,
        // reach the client's info channel with their places.
        [Fact]
        public void TrackerTrackEventsReachTheInfoChannelClient()
        {
            var alert = new AlertSettings(AlertType.AlertOnEnterForZone) { Name = "lower half" };
            alert.Points = new List<System.Windows.Point> { new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5), new System.Windows.Point(1, 1), new System.Windows.Point(0, 1) };
            var settings = new ChannelSettings();
            settings.Alerts.Add(alert);
            var channelId = Guid.NewGuid();
            var raised = new List<RawEvent>();
            var processor = new TrackProcessor(settings, channelId, null);
            processor.GenerateEvent += (e, alarm) => raised.Add(e);
            processor.UpdateSettings(settings);
            long time = DateTime.UtcNow.ToFileTimeUtc();
            ushort[] places = { 5000, 15000, 40000, 50000 };
            for (int i = 0; i < places.Length; i++)
                processor.Process(Frame(time + i * 2000000, places[i], false));
            processor.Process(Frame(time + places.Length * 2000000, 52000, true));

            var update = raised.OfType<TrackResolveEvent>().Last();
            var closed = raised.OfType<SmoothTrackEvent>().Single();
            Assert.Contains(raised, e => e is TrackAlertEvent);
            Assert.NotEmpty(update.Track.AlertsList); // the zone's alert processor keeps its record on the track
            var answer = new MemoryStream();
            // The server's side of the answer: each channel event is one BinarySerializer object.
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId, update, null, EventCategories.None));
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId, closed, null, EventCategories.None));
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId,
                new TrackResolveExEvent { LastBlob = update.Track.LastBlob, Track = update.Track, IsGoodSize = true }, null, EventCategories.None));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var served = Serve(listener, answer.ToArray());
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                using (var executor = new CommandRequestExecutor(new InfoChannelRequest("http://127.0.0.1:" + port, null, true)))
                {
                    var first = (CoreEvent)executor.ReadPacket();
                    var track = ((TrackResolveEvent)first.RawEvent).Track;
                    Assert.Equal(channelId, first.ChannelId);
                    Assert.Equal(update.TrackGuid, track.Guid);
                    // The event holds the server's track itself, closed by now with its last place.
                    Assert.Equal(new[] { 5000, 15000, 40000, 50000, 52000 }, track.TrackList.Select(b => (int)b.Blob.y));
                    Assert.Equal(52000, track.LastBlob.AllObjects.Single().Blob.y);

                    var second = (SmoothTrackEvent)((CoreEvent)executor.ReadPacket()).RawEvent;
                    Assert.Equal(closed.ID, second.ID);
                    Assert.True(second.Accepted == closed.Accepted);
                    Assert.Equal(new[] { 5000, 15000, 40000, 50000, 52000 }, second.Track.Select(b => (int)b.Blob.y));
                    Assert.Equal(time + 4 * 2000000, second.Track[4].Blob.time);

                    var third = (TrackResolveExEvent)((CoreEvent)executor.ReadPacket()).RawEvent;
                    Assert.True(third.IsGoodSize);
                    Assert.Equal(30000, third.LastBlob.AllObjects.Single().Blob.x);
                    Assert.Equal(5, third.Track.TrackList.Count);
                }
                Assert.True(served.Wait(10000), "the stand-in server did not end");
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
