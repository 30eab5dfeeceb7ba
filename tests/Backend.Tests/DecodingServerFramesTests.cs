using System;
using System.Collections.Concurrent;
using System.Linq;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")] // starts the decoding server, which opens its command channel under one name for the process
    public class DecodingServerFramesTests
    {
        // The H.264 key frame of DecoderFactoryTests (32x32, left half red, right half blue; parameter sets: 31 bytes).
        private static readonly byte[] RedBlueH264 = Convert.FromBase64String(
            "AAABZ0LACtyWhAAAAwAEAAADAMo8SJ4AAAFozgI8gAAAAWWIhDoRigACMbHAAEIuOAAI7kRigACKbHAAEoqOAAJGNdPg");

        // The channel's raw frames as a client hands them to the server (through the shared memory RawFramesReader
        // reads in DecodingExchangeTests; here straight to the decoding).
        sealed class HandedFrames : IRawFramesProvider
        {
            public Guid SourceId { get; } = Guid.NewGuid();
            public IQueueWriter<FrameRef> Queue;

            public void AttachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue)
            {
                Queue = queue;
            }

            public void DetachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId)
            {
                Queue = null;
            }
        }

        // The decoding server program as its start composes it (ServerServicesModule: DecodingModule's FrameServiceFactory
        // over DecoderFactory) decodes an H.264 key frame for a client's subscriber (DecodingSubscriberFactory: RGB32 at
        // the render size; the picture, RawBitmap, as the client names the kind it needs), attached as the server's
        // subscription service attaches it (CreateCpuAsyncDistributor): the frame goes through the decoding system's
        // queue to FFmpeg's decoder and the picture comes back to the distributor's handler.
        [Fact]
        public void DecodingServerProgramDecodesAFrameForAClientsSubscriber()
        {
            DecodingDaemonTests.UseANewCommandChannelName();
            var run = CameraServiceFactory.RunService<ServerServicesModule>(new EmbeddedServerWatchdog(), new CommandLineOptions(new string[0], false));
            run.Start();
            try
            {
                var service = run.Services.Resolve<FrameDecodingService>();
                var source = new HandedFrames();
                var subscriber = DecodingSubscriberFactory.GetDecodingSystemSubscriber(new VideoRenderParams(), Guid.NewGuid(),
                    new Int32Size(32, 32), RotationModes.Default, IppScaleQuality.Linear, VideoRequiredTypes.RawBitmap);
                var decoded = new BlockingCollection<Tuple<DecodedFrameStatus, IDecodedFrame>>();
                using (var distributor = service.CreateCpuAsyncDistributor(source, ChannelStreamTypes.Primary, subscriber))
                {
                    // The distributor keeps no frame: a handler takes its own copy (as the server's DecodingSubscriber
                    // writes the frame to the client's memory before it returns).
                    distributor.AddFrameDecodedHandler((status, frame) =>
                        decoded.Add(Tuple.Create(status, (frame as SharedFrameView)?.CloneAsInterface() ?? frame)));
                    Assert.NotNull(source.Queue);

                    var raw = service.CreateRawFrame(FrameTypes.Video, FrameEncodingFormats.H264I, new ReusableArray<byte>(RedBlueH264));
                    raw.Frame.SpecInitData = RedBlueH264.Take(31).ToArray();
                    raw.Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 1 };
                    source.Queue.Enqueue(new FrameRef(raw, source.SourceId));

                    Assert.True(decoded.TryTake(out var result, 5000));
                    Assert.Equal(DecodedFrameStatus.Decoded, result.Item1);
                    using (var picture = Assert.IsType<SharedFrameView>(result.Item2))
                    {
                        Assert.Equal(32, picture.Width);
                        Assert.Equal(32, picture.Height);
                        // Four bytes a pixel (blue, green, red first): red on the left, blue on the right.
                        var pixels = picture.Data;
                        Assert.Equal(32 * 32 * 4, pixels.Length);
                        int left = (5 * 32 + 4) * 4, right = (5 * 32 + 28) * 4;
                        Assert.True(pixels[left + 2] > 150 && pixels[left] < 100, "left pixel not red");
                        Assert.True(pixels[right] > 150 && pixels[right + 2] < 100, "right pixel not blue");
                    }
                }
            }
            finally
            {
                run.Stop();
            }
        }

        // A damaged key frame (bytes with no H.264 unit in them) is reported to the client's subscriber as not decoded, with no
        // picture, and the decoding system goes on: the next whole key frame of the channel decodes.
        [Fact]
        public void DamagedFrameIsReportedNotDecodedAndTheNextKeyFrameDecodes()
        {
            DecodingDaemonTests.UseANewCommandChannelName();
            var run = CameraServiceFactory.RunService<ServerServicesModule>(new EmbeddedServerWatchdog(), new CommandLineOptions(new string[0], false));
            run.Start();
            try
            {
                var service = run.Services.Resolve<FrameDecodingService>();
                var source = new HandedFrames();
                var subscriber = DecodingSubscriberFactory.GetDecodingSystemSubscriber(new VideoRenderParams(), Guid.NewGuid(),
                    new Int32Size(32, 32), RotationModes.Default, IppScaleQuality.Linear, VideoRequiredTypes.RawBitmap);
                var decoded = new BlockingCollection<Tuple<DecodedFrameStatus, IDecodedFrame>>();
                var sequence = Guid.NewGuid();
                using (var distributor = service.CreateCpuAsyncDistributor(source, ChannelStreamTypes.Primary, subscriber))
                {
                    distributor.AddFrameDecodedHandler((status, frame) =>
                        decoded.Add(Tuple.Create(status, (frame as SharedFrameView)?.CloneAsInterface() ?? frame)));
                    var damaged = Enumerable.Repeat((byte)0xFF, 48).ToArray();
                    foreach (var (bytes, number) in new[] { (damaged, 1L), (RedBlueH264, 2L) })
                    {
                        var raw = service.CreateRawFrame(FrameTypes.Video, FrameEncodingFormats.H264I, new ReusableArray<byte>(bytes));
                        raw.Frame.SpecInitData = RedBlueH264.Take(31).ToArray();
                        raw.Id = new FrameId { SeqId = sequence, NumInSeq = number };
                        source.Queue.Enqueue(new FrameRef(raw, source.SourceId));
                    }

                    Assert.True(decoded.TryTake(out var first, 5000));
                    Assert.Equal(DecodedFrameStatus.NotDecoded, first.Item1);
                    Assert.Null(first.Item2);
                    Assert.True(decoded.TryTake(out var second, 5000));
                    Assert.Equal(DecodedFrameStatus.Decoded, second.Item1);
                    using (var picture = Assert.IsType<SharedFrameView>(second.Item2))
                    {
                        Assert.Equal(32, picture.Width);
                    }
                }
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
