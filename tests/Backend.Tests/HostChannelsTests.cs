using System;
using System.Collections.Generic;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // A live channel: a queue attached to a stream starts that stream on the camera service, each frame the
    // camera service receives reaches the queue with the frames it depends on, and the last queue detached stops
    // the stream.
    public class HostChannelsTests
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

        // Reservation: a primary server counts as failed after 2 errors in a row with fast reservation, after 10
        // without; a success starts the count anew. Only enabled channels with a reserve server are tracked.
        [Fact]
        public void ReservedServerFailsAfterErrorsInARow()
        {
            var config = new CommonConfig();
            var fast = new SecServer { Id = Guid.NewGuid(), UseFastReservation = true };
            var slow = new SecServer { Id = Guid.NewGuid() };
            config.AddServer(fast);
            config.AddServer(slow);
            var reserve = Guid.NewGuid();
            var channels = new List<SecChannel>();
            foreach (var server in new[] { fast, slow, slow })
            {
                var channel = new SecChannel { Id = Guid.NewGuid(), IsDisabled = channels.Count == 2 };
                config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id, ReservedServerId = reserve };
                channels.Add(channel);
            }
            var tracker = new ReservedChannelTracker(config);
            tracker.Initialize(channels);

            Assert.Equal(new[] { channels[1].Id }, tracker.GetChannelIds(slow.Id));
            tracker.UpdateCounters(fast.Id, false);
            tracker.UpdateCounters(fast.Id, true);
            tracker.UpdateCounters(fast.Id, false);
            Assert.Empty(tracker.GetFailedServers());
            tracker.UpdateCounters(fast.Id, false);
            for (var i = 0; i < 9; i++)
                tracker.UpdateCounters(slow.Id, false);
            Assert.Equal(new[] { fast.Id }, tracker.GetFailedServers());
            tracker.UpdateCounters(slow.Id, false);
            Assert.Equal(2, tracker.GetFailedServers().Count);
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
    }
}
