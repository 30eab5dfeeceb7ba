using System;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer.Push;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The frames a push transmitter sends: the channel's main stream and its sound, taken by ChannelStreamMultiplexer
    // from the real-time channel in the order they come.
    public class PushTransmitTests
    {
        internal sealed class LoopbackCamera : ICameraServiceProvider
        {
            public ChannelStreamTypes Running;

            public event NewRawFrameEventHandler NewRawFrame;

            public void StartStream(ChannelStreamTypes channelStreamType) { Running |= channelStreamType; }

            public void StopStream(ChannelStreamTypes channelStreamType) { Running &= ~channelStreamType; }

            public void Release() { }

            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }

            public void Raise(ChannelStreamTypes streamType, RawFrame frame)
            {
                NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(streamType, frame));
            }
        }

        internal static readonly BytesMemoryManager Bytes = new BytesMemoryManager(1024 * 1024, 1024);

        [Fact]
        public void MultiplexerTakesTheMainStreamAndItsSoundUntilDetached()
        {
            var camera = new LoopbackCamera();
            var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = camera };
            var multiplexer = new ChannelStreamMultiplexer();

            multiplexer.AttachStream(channel, ChannelStreamTypes.Primary);
            multiplexer.AttachStream(channel, ChannelStreamTypes.PrimarySecondary);
            Assert.Equal(ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary, camera.Running);

            var key = new RawH264IFrame(Bytes.CreateReferencedBytesFrom(new byte[] { 1, 2, 3 }));
            camera.Raise(ChannelStreamTypes.Primary, key);
            camera.Raise(ChannelStreamTypes.Extra2Stream, new RawH264IFrame(Bytes.CreateReferencedBytesFrom(new byte[] { 9 })));
            var frames = multiplexer.Receive();
            Assert.Same(key, Assert.Single(frames).FrameWrapper.Frame);

            Assert.True(Bytes.BytesInUse > 0);

            // Waiting for a frame that does not come, Receive gives up and returns none; the frames it handed out
            // before are given back.
            var started = DateTime.UtcNow;
            Assert.Empty(multiplexer.Receive());
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(400));
            Assert.Equal(0, Bytes.BytesInUse);

            multiplexer.DetachStream(channel);
            Assert.Equal(ChannelStreamTypes.None, camera.Running);
            camera.Raise(ChannelStreamTypes.Primary, new RawH264IFrame(Bytes.CreateReferencedBytesFrom(new byte[] { 4 })));
            Assert.Empty(multiplexer.Receive());
        }
    }
}
