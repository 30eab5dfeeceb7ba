using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The events reader's frame lookup (ArchiveEventsReader.FindVideoFrameNearest) over the archive's frames receivers,
    // as the client's remote receiver hands over what the server streams.
    public class ArchiveFramesTests
    {
        // A receiver as the client's remote receiver hands over what the server streams: a batch per splitter (the
        // message is disposed once sent), then the end notice, then completion.
        sealed class Receiver : ArchiveFramesReceiverBase
        {
            private readonly bool _hasFrames;

            public Receiver(ArchiveFramesReceiverParams p, Gardalor.Archiving.FrameCallback d, int max, bool hasFrames) : base(p, d, max)
            {
                _hasFrames = hasFrames;
            }

            protected override void ExecuteReceiving(object state)
            {
                var p = (ArchiveFramesReceiverParams)state;
                if (_hasFrames)
                {
                    var sound = new RawFrameWrapper(new RawG711UFrame(new ByteArrayReference(new byte[] { 7 })));
                    using (var m = new ArchiveFramesMessage(p.SessionId, FrameTypes.Sound, new FrameRef(sound, p.ChannelId), p.SoundLink))
                        FramesDistributor.SendMessage(m);
                    var video = new RawFrameWrapper(new RawH264IFrame(new ByteArrayReference(new byte[] { 1, 2, 3 })));
                    using (var m = new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, new FrameRef(video, p.ChannelId), p.VideoLink))
                        FramesDistributor.SendMessage(m);
                }
                FramesDistributor.SendMessage(new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, null, null, true));
                FramesDistributor.SetCompleted(true);
            }
        }

        sealed class Fabric : ArchiveFramesReceiverFabric
        {
            public bool HasFrames;
            public ArchiveFramesReceiverParams Asked;
            public User AskedAs;

            public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, Gardalor.Archiving.FrameCallback framesDistributor,
                int maxBufferedVideoFrames, User user = null, string forceServerUrl = null)
            {
                Asked = receiverParams;
                AskedAs = user;
                return new Receiver(receiverParams, framesDistributor, maxBufferedVideoFrames, HasFrames);
            }
        }

        // The events reader's frame lookup (ArchiveEventsReader.FindVideoFrameNearest): one backward frame at a time,
        // the first video batch comes back whole though its receiver has released its own message.
        [Fact]
        public void FrameSourceGivesTheFirstVideoBatchTheArchiveSends()
        {
            var fabric = new Fabric { HasFrames = true };
            var channel = Guid.NewGuid();
            var user = new User { Name = "anna" };
            var at = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            using (var source = new ArchiveFrameSource(fabric, channel, user, null, false))
            using (var batch = source.GetNextFrames(true, 1, false, false, 1, 60000, Guid.Empty, SearchTypes.Nearest, at, false, false, true))
            {
                Assert.Equal(FrameTypes.Video, batch.frameType);
                Assert.IsType<RawH264IFrame>(batch.frame.FrameWrapper.Frame);
                Assert.Equal(channel, fabric.Asked.VideoLink.srcid);
                Assert.Equal(at, fabric.Asked.VideoLink.timestmp);
                Assert.NotNull(fabric.Asked.SoundLink);
                Assert.False(fabric.Asked.IsForward);
                Assert.True(fabric.Asked.OneVideoFrameOnly);
                Assert.Equal(SearchTypes.Nearest, fabric.Asked.SearchType);
                Assert.Same(user, fabric.AskedAs);
            }
        }

        // An archive with nothing there ends the lookup at its end notice, not at the timeout.
        [Fact]
        public void FrameSourceGivesNothingWhenTheArchiveEnds()
        {
            using (var source = new ArchiveFrameSource(new Fabric(), Guid.NewGuid(), null, null, false))
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.Null(source.GetNextFrames(true, 1, true, false, 1, 60000, Guid.Empty, SearchTypes.Next, DateTime.UtcNow, false, false, true));
                Assert.True(watch.ElapsedMilliseconds < 30000);
            }
        }
    }
}
