using System;
using System.Diagnostics;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The analyser's inputs as RealTimeChannelManager.InitOneChannel wires them to the channel: the channel's
    // frames go into the analyser's archive queues and the analyser's thread takes them.
    public class ChannelAnalyserInputsTests
    {
        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame;
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
            public void Send(ChannelStreamTypes t, RawFrame f) { NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(t, f)); }
        }

        private static ChannelAnalyser Analyser(StreamTypes archiveStream, out RealTimeCameraChannel channel, out Camera camera)
        {
            var analyser = ChannelAnalyser.CreateAnalyser(new SecChannel { Name = "cam", ArchiveStreamType = archiveStream },
                null, null, null, null, false, null, null, null, null);
            camera = new Camera();
            channel = new RealTimeCameraChannel(true, true) { ChannelId = Guid.NewGuid(), CameraService = camera };
            var streams = analyser.GetChannelStreams();
            channel.AttachFrameQueue(ChannelStreamTypes.SubStreamA, streams.GetMainArchiveQueueId(), streams.MainArchVideoFrameQueue);
            channel.AttachFrameQueue(ChannelStreamTypes.SubStreamB, streams.GetAltArchiveQueueId(), streams.AltArchVideoFrameQueue);
            return analyser;
        }

        private static void WaitEmpty(ChannelAnalyser analyser)
        {
            var watch = Stopwatch.StartNew();
            var streams = analyser.GetChannelStreams();
            while ((streams.MainArchVideoFrameQueue.HasData || streams.AltArchVideoFrameQueue.HasData) && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(10);
            Thread.Sleep(50);
        }

        private static RawFrame IFrame()
        {
            return new RawH264IFrame(new ByteArrayReference(new byte[100]));
        }

        [Fact]
        public void AnalyserTakesFramesOfTheArchivedStreamOnly()
        {
            RealTimeCameraChannel channel;
            Camera camera;
            var analyser = Analyser(StreamTypes.MainStream, out channel, out camera);
            analyser.StartAllProcessing();

            camera.Send(ChannelStreamTypes.SubStreamA, IFrame());
            camera.Send(ChannelStreamTypes.SubStreamB, IFrame());
            camera.Send(ChannelStreamTypes.SubStreamA, IFrame());
            WaitEmpty(analyser);

            Assert.Equal(2, analyser.ArchivedFrameCount);
            Assert.False(analyser.GetChannelStreams().AltArchVideoFrameQueue.HasData);

            analyser.Dispose();
            Assert.True(analyser.GetChannelStreams().MainArchVideoFrameQueue.IsDisposed);
        }

        [Fact]
        public void HaltedAnalyserReleasesFramesUncounted()
        {
            RealTimeCameraChannel channel;
            Camera camera;
            var analyser = Analyser(StreamTypes.AltStream, out channel, out camera);
            analyser.StartAllProcessing();
            analyser.StopReservedProcessing();

            camera.Send(ChannelStreamTypes.SubStreamB, IFrame());
            WaitEmpty(analyser);
            Assert.Equal(0, analyser.ArchivedFrameCount);

            analyser.StartAllProcessing();
            camera.Send(ChannelStreamTypes.SubStreamB, IFrame());
            WaitEmpty(analyser);
            Assert.Equal(1, analyser.ArchivedFrameCount);
            analyser.Dispose();
        }
    }
}
