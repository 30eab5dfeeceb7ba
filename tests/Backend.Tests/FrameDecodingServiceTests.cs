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
    }
}
