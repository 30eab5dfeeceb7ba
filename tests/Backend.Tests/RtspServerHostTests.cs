using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public partial class RtspServerHostTests
    {
        static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA8, 0x28, 0x0F, 0x64 };
        static readonly byte[] Pps = { 0x68, 0xCE, 0x3C, 0x80 };

        // The archive as the server's receivers hand it over: one H.264 key frame (its parameter sets beside it) at the
        // time asked for, then the end notice.
        sealed class Receiver : ArchiveFramesReceiverBase
        {
            public Receiver(ArchiveFramesReceiverParams p, Gardalor.Archiving.FrameCallback d, int max) : base(p, d, max) { }

            protected override void ExecuteReceiving(object state)
            {
                try
                {
                    var p = (ArchiveFramesReceiverParams)state;
                    var key = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(new ByteArrayReference(new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x21 })));
                    key.SetAdditionalData(Join(new byte[] { 0, 0, 0, 1 }, Sps, new byte[] { 0, 0, 0, 1 }, Pps));
                    using (var m = new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, new FrameRef(key, p.ChannelId), p.VideoLink))
                        FramesDistributor.SendMessage(m);
                    FramesDistributor.SendMessage(new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, null, null, true));
                    FramesDistributor.SetCompleted(true);
                }
                catch (Exception)
                {
                    // The test side may have closed the server meanwhile.
                }
            }
        }

        sealed class Fabric : ArchiveFramesReceiverFabric
        {
            public volatile ArchiveFramesReceiverParams Asked;
            public volatile User AskedAs;

            public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, Gardalor.Archiving.FrameCallback framesDistributor,
                int maxBufferedVideoFrames, User user = null, string forceServerUrl = null)
            {
                Asked = receiverParams;
                AskedAs = user;
                return new Receiver(receiverParams, framesDistributor, maxBufferedVideoFrames);
            }
        }

        static byte[] Join(params byte[][] parts)
        {
            var all = new System.Collections.Generic.List<byte>();
            foreach (var part in parts) all.AddRange(part);
            return all.ToArray();
        }

        // The RTSP server's archive export (RtspFrameReceiver's archive source): the archive's frames reach the frame
        // queue, the end notice marks the end of the archive, and backward playback asks the archive for key frames only.
        [Fact]
        public void ArchiveExportQueuesTheArchivesFramesUntilItsEnd()
        {
            var fabric = new Fabric();
            var channel = Guid.NewGuid();
            var at = new DateTime(2026, 2, 1, 9, 5, 0, DateTimeKind.Utc);
            var queue = new DependentAndSoundFrameQueue(150, 30);
            using (var export = new ArchiveFramesProvider2(fabric, new ArchiveRequest(channel, at, new User { Name = "guard" }, 1, false), queue))
            {
                using (var frame = queue.Dequeue(5000))
                    Assert.True(frame.FrameWrapper.IsH264 && frame.FrameWrapper.IsIFrame);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => export.IsEndOfArchive, 5000));
                Assert.Equal(channel, fabric.Asked.ChannelId);
                Assert.Equal(at, fabric.Asked.VideoLink.timestmp);
                Assert.True(fabric.Asked.ForceOnlyI && !fabric.Asked.IsForward);
                Assert.Null(fabric.Asked.SoundLink);
            }
        }
    }
}
