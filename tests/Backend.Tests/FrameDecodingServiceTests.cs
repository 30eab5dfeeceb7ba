using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using QuabeTec.PlatformInvoke;
using Xunit;

namespace Backend.Tests
{
    public class FrameDecodingServiceTests
    {
        // The sound decoders a server's decoder factory gives (as FrameDecoderFactory.CreateSoundDecoderFromFrame:
        // G.711 A-law by the frame's rate and bitrate); no video decoders are asked for here.
        sealed class SoundDecoders : IDecoderFactory
        {
            public DecoderBase CreateFrameDecoder(FrameDecoderTypes decoderType, DecodingSubscriberParams parameters, IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.Auto) { throw new NotSupportedException(); }

            public DxvaBalancer GetDxvaBalancer() { throw new NotSupportedException(); }

            public DecoderBase CreateDecoderForSource(ChannelSizeKey sourceKey, DecodingSubscriberParams parameters) { throw new NotSupportedException(); }

            public SoundDecoder CreateSoundDecoderFromFrame(SoundFrame frame)
            {
                var decoder = new G711ADecoder(new GFormat(frame.SamplesPerSecond, frame.Bitrate));
                decoder.Initialize();
                return decoder;
            }

            public SoundDecoder CreateSoundDecoderFromFrameEx(SoundDecoder decoder, SoundFrame frame) { return null; }
        }

        // Sound read back from the archive is decoded as the archive's event reader asks the server's decoding service
        // (FrameServiceFactory): the raw frame of its codec (CreateRawFrame), then the service's synchronous decoder
        // (SyncDecodingCluster over SyncDecoder, FrameDecodingBase and the decoder pool) hands back its samples.
        [Fact]
        public void ArchivedSoundIsDecodedThroughTheServicesSynchronousDecoder()
        {
            var service = new FrameServiceFactory(new SoundDecoders(), new ChannelsConfigReader(new CommonConfigHolder(new CommonConfig())));
            var alaw = Enumerable.Repeat((byte)0xD5, 160).ToArray();
            var raw = service.CreateRawFrame(FrameTypes.Audio, FrameEncodingFormats.G711A, new ReusableArray<byte>(alaw));
            raw.Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 1 };

            using (var decoder = (SyncDecodingCluster)service.CreateSoundDecoder())
            {
                var sound = decoder.DecodeSoundFrame(new FrameRef(raw, Guid.NewGuid()));
                // 160 A-law codes 0xD5 become 160 16-bit samples of +8.
                Assert.Equal(16, sound.BitsPerSample);
                Assert.Equal(320, sound.Data.Length);
                Assert.Equal(8, BitConverter.ToInt16(sound.Data, 318));
            }
        }

        // A source's raw frames, as the distributor factory attaches the decoding systems' queues to it.
        sealed class Source : IRawFramesProvider
        {
            public readonly System.Collections.Generic.List<Guid> Queues = new System.Collections.Generic.List<Guid>();
            public Guid SourceId { get; } = Guid.NewGuid();
            public void AttachFrameQueue(Gardalor.IpDevices.ChannelStreamTypes channelStreamType, Guid subscrId, CommonTools.DataQueue.IQueueWriter<FrameRef> queue) { Queues.Add(subscrId); }
            public void DetachFrameQueue(Gardalor.IpDevices.ChannelStreamTypes channelStreamType, Guid subscrId) { Queues.Remove(subscrId); }
        }

        // A decoding system of one stream that holds no frames; Leave raises its subscriber's unsubscription.
        sealed class DecodingSystem : IFrameDecodingSystem
        {
            public Gardalor.IpDevices.ChannelStreamTypes StreamType;
            public bool IsDisposed { get; private set; }
            public Guid FrameQueueId { get; } = Guid.NewGuid();
            public event StreamTypeChangedHandler SubscriberUnsubscribed;
            public void Leave(Guid subscriberId) { SubscriberUnsubscribed?.Invoke(StreamType, subscriberId); }
            public void Enqueue(FrameRef data) { }
            public void EnqueueFrame(FrameRef frame) { }
            public DecodedAsyncDistributor Subscribe(IFrameSubscriber subscriber) { return null; }
            public FrameDecoder GetStatistics(IFrameSubscriber subscriber) { return null; }
            public int GetQueueSize() { return 0; }
            public void Dispose() { IsDisposed = true; }
        }

        sealed class DecodingSystems : IDecodingSystemFactory
        {
            public readonly System.Collections.Generic.List<DecodingSystem> Created = new System.Collections.Generic.List<DecodingSystem>();
            public IFrameDecodingSystem CreateDecodingSystem(Gardalor.IpDevices.ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode, IFrameSubscriber subscriber)
            {
                var system = new DecodingSystem { StreamType = streamType };
                Created.Add(system);
                return system;
            }
        }

        // One subscriber watching two streams of a source: leaving each stream frees that stream's decoding system and
        // takes its queue off the source.
        [Fact]
        public void SubscriberOfTwoStreamsFreesBothDecodingSystemsWhenItLeavesThem()
        {
            var systems = new DecodingSystems();
            var distributors = new DistributorFactory(systems);
            var source = new Source();
            var subscriber = new IFrameSubscriber(Guid.NewGuid(), VideoRequiredTypes.None, 1);
            distributors.CreateAsyncDistributor(source, Gardalor.IpDevices.ChannelStreamTypes.SubStreamA, RotationModes.Default, subscriber);
            distributors.CreateAsyncDistributor(source, Gardalor.IpDevices.ChannelStreamTypes.SubStreamB, RotationModes.Default, subscriber);
            Assert.Equal(2, source.Queues.Count);

            systems.Created[0].Leave(subscriber.Id);
            systems.Created[1].Leave(subscriber.Id);
            Assert.True(systems.Created.All(system => system.IsDisposed));
            Assert.Empty(source.Queues);
        }
    }
}
