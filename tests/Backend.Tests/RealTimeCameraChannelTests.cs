using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // A live channel (RealTimeCameraChannel): a queue attached to a stream starts that stream on the camera service,
    // each frame the camera service receives reaches the queue with the frames it depends on, and the last queue
    // detached stops the stream. The events the server generates for a channel it serves
    // (ServerHost.DistributeCoreEvent hands them to the channel's ServerEventReceiver) reach the channel's listeners
    // only while the receiver is started. A camera's own events (here its inputs) go from its camera service
    // (CameraStreamProvider.NewRawEvent) to the live channel's event queues as the channel's events: a channel of the
    // PSIA plug-in's type (PsiaPluginTests) made through the registry as the server makes it, its inputs stream
    // (Psia_AlarmSubStream) polling a stand-in camera on 127.0.0.1. Such an event reaches the info channel's client:
    // the server writes each channel event as one BinarySerializer object, the client's executor reads it back through
    // BinarySerializer.Deserialize5 (BinaryFormatter and the safe binder, InfoChannelTests).
    public class RealTimeCameraChannelTests
    {
        private sealed class Camera : ICameraServiceProvider
        {
            public readonly List<string> Calls = new List<string>();
            public event NewRawFrameEventHandler NewRawFrame;
            public void StartStream(ChannelStreamTypes t) { Calls.Add("start " + t); }
            public void StopStream(ChannelStreamTypes t) { Calls.Add("stop " + t); }
            public void Release() { Calls.Add("release"); }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { Calls.Add("sound"); }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
            public void Send(ChannelStreamTypes t, RawFrame f) { NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(t, f)); }
        }

        private static IReferencedBytes Bytes() => new BytesMemoryManager(1024, 64).CreateReferencedBytes(8);

        [Fact]
        public void FramesReachTheAttachedQueueWithTheirDependencies()
        {
            var camera = new Camera();
            var id = Guid.NewGuid();
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = id, CameraService = camera };
            var queue = new DataQueue<FrameRef>(10);
            var subscriber = Guid.NewGuid();

            channel.AttachFrameQueue(ChannelStreamTypes.Video, subscriber, queue);
            camera.Send(ChannelStreamTypes.Video, new RawH264IFrame(Bytes()));
            camera.Send(ChannelStreamTypes.Video, new RawH264PFrame(Bytes()));
            camera.Send(ChannelStreamTypes.Sound, new RawH264IFrame(Bytes()));
            channel.DetachFrameQueue(ChannelStreamTypes.Video, subscriber);

            var first = queue.Dequeue(0);
            var second = queue.Dequeue(0);
            Assert.Null(queue.Dequeue(0));
            Assert.Equal(id, second.SrcId);
            Assert.Single(first.FrameWithDepends);
            Assert.Equal(2, second.FrameWithDepends.Length);
            Assert.Same(first.FrameWrapper, second.FrameWithDepends[0]);
            Assert.Equal(1, second.FrameWrapper.DependenciesCount);
            Assert.Equal(first.FrameWrapper.Id, second.FrameWrapper.PrevFrameId);
            Assert.Equal(new[] { "start Video", "stop Video" }, camera.Calls);
        }

        // An event the server generates for a channel reaches the channel's event queues while its events
        // processing runs.
        [Fact]
        public void GeneratedEventsReachTheEventQueuesWhileProcessingRuns()
        {
            var id = Guid.NewGuid();
            var receiver = new ServerEventReceiver(id);
            receiver.Start();
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = id, EventReceiver = receiver };
            var queue = new DataQueue<CoreEvent>(10);
            channel.AttachEventQueue(Guid.NewGuid(), queue);
            var before = CoreEvent.CreateChannelEvent(id, null, null, default(EventCategories));
            var during = CoreEvent.CreateChannelEvent(id, null, null, default(EventCategories));

            receiver.GenerateEvent(before);
            channel.StartEventsProcessing();
            receiver.GenerateEvent(during);

            Assert.Same(during, queue.Dequeue(0));
            Assert.Null(queue.Dequeue(0));
        }

        [Fact]
        public void DisabledOrNotAutoStartedStreamsDoNotRunAndEarlyDependentFramesAreDropped()
        {
            var camera = new Camera();
            var channel = new RealTimeCameraChannel(false, true) { CameraService = camera };
            var queue = new DataQueue<FrameRef>(10);
            channel.DisableStreamType(ChannelStreamTypes.Sound);
            channel.DisableAutoStart(ChannelStreamTypes.Video);
            channel.AttachFrameQueue(ChannelStreamTypes.Sound, Guid.NewGuid(), queue);
            channel.AttachFrameQueue(ChannelStreamTypes.Video, Guid.NewGuid(), queue);
            Assert.Empty(camera.Calls);

            channel.StartReceivingFrames(ChannelStreamTypes.Video | ChannelStreamTypes.Sound);
            camera.Send(ChannelStreamTypes.Video, new RawH264PFrame(Bytes()));
            camera.Send(ChannelStreamTypes.Sound, new RawH264IFrame(Bytes()));
            Assert.Null(queue.Dequeue(0));

            channel.Dispose();
            Assert.Equal(new[] { "start Video", "stop Video", "release" }, camera.Calls);
        }

        [Fact]
        public void CameraInputEventOfTheChannelReachesTheInfoChannelClient()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<IOPortStatusList xmlns=\"urn:psialliance-org\">" +
                "<IOPortStatus><id>1</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPortStatus></IOPortStatusList>", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "psia", DevTypeId = new Guid(PsiaCameraPlugin.PsiaDeviceTypeGuid), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var events = new DataQueue<CoreEvent>(100);
            var channel = new RealTimeCameraChannel(true) { CameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef), ChDef = chDef, ChannelId = chDef.Id };
            try
            {
                channel.AttachEventQueue(Guid.NewGuid(), events);
                channel.StartEventsProcessing();
                channel.StartReceivingFrames(ChannelStreamTypes.IO);
                CoreEvent e = null;
                var watch = Stopwatch.StartNew();
                while (!(e?.RawEvent is InputSignalLevelChangedDeviceEvent) && watch.ElapsedMilliseconds < 10000)
                    e = events.Dequeue(1000);
                Assert.True(e?.RawEvent is InputSignalLevelChangedDeviceEvent, string.Join("|", requests.ToArray()));

                var packet = new MemoryStream();
                BinarySerializer.Serialize(packet, e);
                packet.Position = 0;
                var read = Assert.IsType<CoreEvent>(BinarySerializer.Deserialize5(packet));
                Assert.Equal(chDef.Id, read.ChannelId);
                var input = Assert.IsType<InputSignalLevelChangedDeviceEvent>(read.RawEvent);
                Assert.Equal(1, input.InputNumber);
                Assert.Equal(((InputSignalLevelChangedDeviceEvent)e.RawEvent).Level, input.Level);
            }
            finally
            {
                var stream = ((CameraStreamProvider)channel.CameraService).GetStream(ChannelStreamTypes.IO);
                channel.StopEventsProcessing();
                LiveStreamStop.Await(channel.Dispose, stream);
                web.Stop();
            }
        }

        [Fact]
        public void GeneratedEventsReachTheListenersOnlyWhileTheReceiverRuns()
        {
            var channelId = Guid.NewGuid();
            var receiver = new ServerEventReceiver(channelId);
            var received = new List<CoreEvent>();
            receiver.ChannelEventCame += (sender, e) => received.Add(e.ChEvent);
            CoreEvent Generate() => CoreEvent.CreateChannelEvent(channelId, new ServerStartedEvent(),
                InitiatorProvider.GetInitiator(SystemInitiatorTypes.Server), EventCategories.System);

            receiver.GenerateEvent(Generate());
            receiver.StartReceiving();
            var passed = Generate();
            receiver.GenerateEvent(passed);
            receiver.StopReceiving();
            receiver.GenerateEvent(Generate());

            Assert.Equal(new[] { passed }, received);
        }

        [Fact]
        public void CameraInputEventReachesTheChannelsEventQueueAsTheChannelsEvent()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<IOPortStatusList xmlns=\"urn:psialliance-org\">" +
                "<IOPortStatus><id>1</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPortStatus></IOPortStatusList>", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "psia", DevTypeId = new Guid(PsiaCameraPlugin.PsiaDeviceTypeGuid), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var events = new DataQueue<CoreEvent>(100);
            var channel = new RealTimeCameraChannel(true) { CameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef), ChDef = chDef, ChannelId = chDef.Id };
            try
            {
                channel.AttachEventQueue(Guid.NewGuid(), events);
                channel.StartEventsProcessing();
                channel.StartReceivingFrames(ChannelStreamTypes.IO);
                CoreEvent e = null;
                var watch = Stopwatch.StartNew();
                while (!(e?.RawEvent is InputSignalLevelChangedDeviceEvent) && watch.ElapsedMilliseconds < 10000)
                    e = events.Dequeue(1000);
                Assert.True(e?.RawEvent is InputSignalLevelChangedDeviceEvent, string.Join("|", requests.ToArray()));
                Assert.Equal(chDef.Id, e.ChannelId);
                Assert.Equal(1, ((InputSignalLevelChangedDeviceEvent)e.RawEvent).InputNumber);
                Assert.NotNull(e.ChannelState);
                Assert.Equal(SystemInitiatorTypes.System, Assert.IsType<SystemInitiator>(e.EventInitiator).InitiatorType);
                Assert.Equal(EventCategories.None, e.EventCategory);
            }
            finally
            {
                var stream = ((CameraStreamProvider)channel.CameraService).GetStream(ChannelStreamTypes.IO);
                channel.StopEventsProcessing();
                LiveStreamStop.Await(channel.Dispose, stream);
                web.Stop();
            }
        }
    }
}
