using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.PlatformInvoke.FFmpeg;
using Gardalor.Sound;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.DecodingServer.Common.SharedMemory;
using QuabeTec.Frames;
using Xunit;

namespace Backend.Tests
{
    public class SoundCodecsTests
    {
        // One MS ADPCM block of an 8 kHz mono stream: the header (predictor 0, delta 16, both samples 1000), then the
        // 4-bit codes, the first +1 (one delta up) and the rest 0 (hold).
        private static byte[] AdpcmBlock()
        {
            var block = new byte[256];
            block[0] = 0;
            BitConverter.GetBytes((ushort)16).CopyTo(block, 1);
            BitConverter.GetBytes((short)1000).CopyTo(block, 3);
            BitConverter.GetBytes((short)1000).CopyTo(block, 5);
            block[7] = 0x10;
            return block;
        }

        private static DecodeStatus DecodeAdpcm(byte[] bytes, int samplesRate, out MSADPCMFrame frame)
        {
            frame = new MSADPCMFrame(ByteArrayFactory.Create(bytes), samplesRate, 1);
            frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, new MSADPCMDecoder(new MSADPCMFormat(samplesRate, 1)));
            return frame.Decode(KnownFrameDecodings.BmpFrameDecoding);
        }

        [Fact]
        public void SoundFrameIsDecodedToPcmByItsDecoder()
        {
            var twoBlocks = new byte[512];
            AdpcmBlock().CopyTo(twoBlocks, 0);
            AdpcmBlock().CopyTo(twoBlocks, 256);

            Assert.Equal(DecodeStatus.Success, DecodeAdpcm(twoBlocks, 8000, out var frame));
            Assert.True(frame.IsDecoded);
            var pcm = (byte[])frame.DecodedItem;
            // 500 samples a block, two bytes each; the decoder puts samples out at half scale.
            Assert.Equal(2000, pcm.Length);
            Assert.Equal(508, BitConverter.ToInt16(pcm, 4));
            Assert.Equal(508, BitConverter.ToInt16(pcm, 998));
            Assert.Equal(508, BitConverter.ToInt16(pcm, 1004));
            Assert.Equal(125.0, frame.LengthMs());
        }

        // A stereo block puts out the left channel's samples and then the right channel's, each at half scale.
        [Fact]
        public void StereoBlockIsDecodedToTheLeftSamplesFollowedByTheRightOnes()
        {
            // Header: predictors 0 and 0, deltas 16 and 16, the left samples 1000, the right ones -1000; every code 0 (hold).
            var block = new byte[256];
            BitConverter.GetBytes((ushort)16).CopyTo(block, 2);
            BitConverter.GetBytes((ushort)16).CopyTo(block, 4);
            BitConverter.GetBytes((short)1000).CopyTo(block, 6);
            BitConverter.GetBytes((short)-1000).CopyTo(block, 8);
            BitConverter.GetBytes((short)1000).CopyTo(block, 10);
            BitConverter.GetBytes((short)-1000).CopyTo(block, 12);

            Assert.True(new MSADPCMDecoder(new MSADPCMFormat(8000, 2)).Decode(8000, 2, ByteArrayFactory.Create(block), out var output));
            var pcm = (byte[])output;
            // 244 samples a channel, two bytes each.
            Assert.Equal(976, pcm.Length);
            Assert.Equal(new short[] { 500, 500, 500, -500, -500, -500 },
                new[] { 0, 2, 486, 488, 490, 974 }.Select(offset => BitConverter.ToInt16(pcm, offset)).ToArray());
        }

        [Fact]
        public void SoundFrameOfAnUnknownRateFailsAndStaysUndecoded()
        {
            Assert.Equal(DecodeStatus.Fail, DecodeAdpcm(AdpcmBlock(), 16000, out var frame));
            Assert.True(frame.IsDecodingFailed());
            Assert.Null(frame.DecodedItem);
            // A failed frame is not decoded again.
            Assert.Equal(DecodeStatus.Fail, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
        }

        // A G.711 frame from a camera is decoded through the native speech codec into 16-bit PCM; the codec is
        // opened by Initialize and closed by ReleaseDecoder.
        [Fact]
        public void G711FrameIsDecodedThroughTheSpeechCodec()
        {
            var decoder = new G711ADecoder(new GFormat(8000, 64000));
            decoder.Initialize();
            try
            {
                var frame = new G711AFrame(ByteArrayFactory.Create(new byte[] { 0xD5, 0x55, 0xAA }));
                frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, decoder);

                Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
                var pcm = (byte[])frame.DecodedItem;
                Assert.Equal(new short[] { 8, -8, 32256 }, new[] { BitConverter.ToInt16(pcm, 0), BitConverter.ToInt16(pcm, 2), BitConverter.ToInt16(pcm, 4) });
                Assert.Equal(0.375, frame.LengthMs());
            }
            finally
            {
                decoder.ReleaseDecoder();
            }
        }

        private static short[] DecodeIma(IMADecoder decoder, params byte[] bytes)
        {
            var frame = new IMAFrame(ByteArrayFactory.Create(bytes), 8000, 4, 1, Gardalor.Frames.Sound.GBitOrder.LittleEndian);
            frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, decoder);
            Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
            var pcm = (byte[])frame.DecodedItem;
            var samples = new short[pcm.Length / 2];
            Buffer.BlockCopy(pcm, 0, samples, 0, pcm.Length);
            return samples;
        }

        // A camera's IMA ADPCM sound is one stream: the decoder's predictor and step carry on from frame to frame
        // (a fresh decoder would put out 0, 0 for the second frame); low 4 bits first in LittleEndian order.
        [Fact]
        public void ImaSoundFramesAreDecodedAsOneStream()
        {
            var decoder = new IMADecoder(new IMAFormat(1, Gardalor.Frames.Sound.GBitOrder.LittleEndian));
            Assert.Equal(new short[] { 11, 13, 12, 13 }, DecodeIma(decoder, 0x07, 0x08));
            Assert.Equal(new short[] { 14, 15 }, DecodeIma(decoder, 0x00));
        }

            private static RawPCMFrame StereoRamp(int firstFrame, int frames)
        {
            // 16 kHz stereo, 16-bit: the left channel rises by 10 a frame, the right is 100 above it.
            var bytes = new byte[frames * 4];
            for (var i = 0; i < frames; i++)
            {
                BitConverter.GetBytes((short)(10 * (firstFrame + i))).CopyTo(bytes, 4 * i);
                BitConverter.GetBytes((short)(10 * (firstFrame + i) + 100)).CopyTo(bytes, 4 * i + 2);
            }
            return new RawPCMFrame(bytes.ToReferencedBytes(), 16000, 16, 2, Gardalor.Frames.Sound.GBitOrder.LittleEndian);
        }

        // A client's sound for a camera's loudspeaker is brought to the camera's format (8 kHz mono here) and sent in
        // portions of the set size; what falls short of a portion waits for the client's next sound.
        [Fact]
        public void SoundForTheCameraIsResampledAndCutIntoPortions()
        {
            var encoder = new PCMEncoder(8000, 16, 1, 320);
            Assert.Equal(20, encoder.GetPortionLengthMs());

            var frames = encoder.Encode(StereoRamp(0, 480));
            var portion = Assert.IsType<RawPCMFrame>(Assert.Single(frames));
            Assert.Equal(8000, portion.SamplesPerSecond);
            Assert.Equal(1, portion.Channels);
            var pcm = ByteArrayFactory.CreateFrom(portion.UndecodedRefData);
            Assert.Equal(320, pcm.Length);
            Assert.Equal(new short[] { 50, 70, 3230 }, new[] { BitConverter.ToInt16(pcm, 0), BitConverter.ToInt16(pcm, 2), BitConverter.ToInt16(pcm, 318) });

            Assert.Null(encoder.Encode(StereoRamp(480, 60)));
            frames = encoder.Encode(StereoRamp(540, 100));
            pcm = ByteArrayFactory.CreateFrom(Assert.Single(frames).UndecodedRefData);
            Assert.Equal(new short[] { 3250, 6430 }, new[] { BitConverter.ToInt16(pcm, 0), BitConverter.ToInt16(pcm, 318) });
        }

        // A camera's MPEG audio frame (layer II, 32 kHz mono, 32 kbit/s: a 1 kHz tone) is decoded through the native
        // MP3 codec into 16-bit PCM; the frame takes its rate and channels from what the codec found in it.
        [Fact]
        public void MpegAudioFrameIsDecodedThroughTheMp3Codec()
        {
            var decoder = new MPEGAudioDecoder();
            decoder.Initialize();
            try
            {
                var frame = new MpegAudioFrame(ByteArrayFactory.Create(Convert.FromBase64String("//0YxFNosgkmqqqszS/Odcft/uAAAAFsfAWwButaAAAAWx8BbAG61oAAABbHwFsAbrWgAAAFsfAWwButaAAAAWx8BbAG61oAAABbHwFsAbrWgAAAFsfAWwButaAAAAWx8BbAG61oAAABbHwFsAbrWgAAAFsfAWwButaAAAAWx8BbAG61oAAABbHwFsAbrWgA")));
                frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, decoder);

                Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
                var pcm = (byte[])frame.DecodedItem;
                Assert.Equal(1152 * 2, pcm.Length);
                Assert.Equal(new[] { 32000, 1, 16 }, new[] { frame.SamplesPerSecond, frame.Channels, frame.BitsPerSample });
                Assert.Equal(36.0, frame.LengthMs());
                var loudest = 0;
                for (var i = 1152; i < pcm.Length; i += 2)
                    loudest = Math.Max(loudest, Math.Abs((int)BitConverter.ToInt16(pcm, i)));
                Assert.InRange(loudest, 6000, 10000);
            }
            finally
            {
                decoder.ReleaseDecoder();
            }
        }

        // A camera's AAC sound as RTP brings it (RFC 3640): the SDP's config (AAC LC, 16 kHz, mono) gives the stream's
        // format, the payload's AU header gives the access unit (here a 1 kHz tone), and the AAC codec decodes it to
        // 16-bit PCM.
        [Fact]
        public void AacFrameFromRtpIsDecodedThroughTheAacCodec()
        {
            var accessUnit = Convert.FromBase64String("AOozGVZqYSjz4off8/vzx/8fb/9M45nncyLnckiSA7Ozs7YY4Yuzs7Ozs7Ozs7O38fv/H/XZ2p2nqdp52u52u52tU8wZZR0t4yYKics3XREztwwhp/nOT+EvCyWnLZYxGtXJQIREhf12xYsSiMxZMbNkclkbNZWTFkxZMWTFkxZMclkclXa9Xa9XWTFkxZMWTFkxZMWTFkxGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFGFeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeeee4=");
            var payload = new byte[4 + accessUnit.Length];
            payload[1] = 16;
            payload[2] = (byte)(accessUnit.Length >> 5);
            payload[3] = (byte)(accessUnit.Length << 3);
            accessUnit.CopyTo(payload, 4);

            var format = new AACFormat();
            AACDecoder.ConfigToAACFormat(format, 0x1408);
            Assert.Equal(new[] { (int)Gardalor.Frames.Sound.AACProfile.LC, 16000, 1 }, new[] { (int)format.profile, format.samplerate, format.channels });
            Assert.True(AACDecoder.ParseRTPFrame(ByteArrayFactory.Create(payload), out var unit, new AACSDPFields { sizeLength = 13, indexLength = 3, indexDeltaLength = 3 }));
            Assert.Equal(accessUnit, ByteArrayFactory.CreateFrom(unit));

            var decoder = new AACDecoder(format);
            decoder.Initialize();
            try
            {
                var frame = new AACFrame(unit, format.profile, format.samplerate, 16, format.channels, 32000);
                frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, decoder);
                Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
                var pcm = (byte[])frame.DecodedItem;
                Assert.Equal(1024 * 2, pcm.Length);
                var loudest = 0;
                for (var i = 1024; i < pcm.Length; i += 2)
                    loudest = Math.Max(loudest, Math.Abs((int)BitConverter.ToInt16(pcm, i)));
                Assert.InRange(loudest, 4000, 12000);
            }
            finally
            {
                decoder.ReleaseDecoder();
            }
        }

        // Sound for a camera that takes G.711 mu-law is encoded in portions of 160 bytes (20 ms); a camera's G.711
        // decoding of a portion gives the sound back within the codec's rounding.
        [Fact]
        public void SoundForTheCameraIsEncodedToG711InPortions()
        {
            var pcm = new byte[400 * 2];
            for (var i = 0; i < 400; i++)
                BitConverter.GetBytes((short)(i % 2 == 0 ? 1000 : -3000)).CopyTo(pcm, 2 * i);
            var encoder = new SoundEncoderFactory().CreateFrom(new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(160));
            var decoder = new G711UDecoder(new GFormat(8000, 64000));
            decoder.Initialize();
            try
            {
                Assert.Equal(20, encoder.GetPortionLengthMs());
                var portions = encoder.Encode(new RawPCMFrame(pcm.ToReferencedBytes(), 8000, 16, 1, Gardalor.Frames.Sound.GBitOrder.LittleEndian));
                Assert.Equal(2, portions.Length);
                var frame = new G711UFrame(Assert.IsType<RawG711UFrame>(portions[1]).UndecodedRefData);
                frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, decoder);
                Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
                var decoded = (byte[])frame.DecodedItem;
                Assert.Equal(320, decoded.Length);
                Assert.InRange(BitConverter.ToInt16(decoded, 0), 970, 1030);
                Assert.InRange(BitConverter.ToInt16(decoded, 2), -3090, -2910);
            }
            finally
            {
                decoder.ReleaseDecoder();
                encoder.Dispose();
            }
        }

            private static RawPCMFrame Tone(int samplesRate, int samples)
        {
            var pcm = new byte[samples * 2];
            for (var i = 0; i < samples; i++)
                BitConverter.GetBytes((short)(8000 * Math.Sin(2 * Math.PI * 1000 * i / samplesRate))).CopyTo(pcm, 2 * i);
            return new RawPCMFrame(pcm.ToReferencedBytes(), samplesRate, 16, 1, Gardalor.Frames.Sound.GBitOrder.LittleEndian);
        }

        private static short[] DecodeSound(SoundFrame frame, SoundDecoder decoder)
        {
            frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, decoder);
            Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
            var pcm = (byte[])frame.DecodedItem;
            var samples = new short[pcm.Length / 2];
            Buffer.BlockCopy(pcm, 0, samples, 0, pcm.Length);
            return samples;
        }

        // The encoder for a camera's loudspeaker is picked by the camera's output codec: AAC comes out as whole access
        // units a camera's AAC decoding reads back, IMA ADPCM in portions; a codec without an encoder is refused.
        [Fact]
        public void SoundEncoderIsPickedByTheCamerasOutputCodec()
        {
            var factory = new SoundEncoderFactory();
            using (var aac = factory.CreateFrom(new Gardalor.IpDevices.OutputSoundCodecs.AACOutputSoundCodec(32000, 16000, 1, 0)))
            {
                Assert.Equal(64, aac.GetPortionLengthMs());
                var units = aac.Encode(Tone(16000, 1024 * 6));
                var unit = Assert.IsType<RawAACFrame>(units[units.Length - 1]);
                var decoder = new AACDecoder(new AACFormat(unit.Profile, 32000, 16, unit.SampleRate, unit.Channels));
                decoder.Initialize();
                var samples = DecodeSound(new AACFrame(unit.UndecodedRefData, unit.Profile, unit.SampleRate, 16, unit.Channels, 32000), decoder);
                decoder.ReleaseDecoder();
                Assert.Equal(1024, samples.Length);
                Assert.InRange(samples.Skip(512).Max(v => Math.Abs((int)v)), 6000, 10000);
            }

            using (var ima = factory.CreateFrom(new Gardalor.IpDevices.OutputSoundCodecs.IMAOutputSoundCodec(80, Gardalor.Frames.Sound.GBitOrder.LittleEndian)))
            {
                Assert.Equal(20, ima.GetPortionLengthMs());
                var tone = Tone(8000, 200);
                var portion = Assert.Single(ima.Encode(tone));
                var samples = DecodeSound(new IMAFrame(portion.UndecodedRefData, 8000, 4, 1, Gardalor.Frames.Sound.GBitOrder.LittleEndian),
                    new IMADecoder(new IMAFormat(1, Gardalor.Frames.Sound.GBitOrder.LittleEndian)));
                Assert.Equal(160, samples.Length);
                var original = ByteArrayFactory.CreateFrom(tone.UndecodedRefData);
                for (var i = 100; i < 160; i++)
                    Assert.InRange(samples[i] - BitConverter.ToInt16(original, 2 * i), -1200, 1200);
            }

            Assert.Throws<GardalorException>(() => factory.CreateFrom(new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec()));
        }

        // Sound for a camera that takes G.726 at 32 kbit/s is encoded in portions of 80 bytes (20 ms); the camera's
        // G.726 decoding of the portions, in order, gives the tone back within the codec's error.
        [Fact]
        public void SoundForTheCameraIsEncodedToG726AndDecodedBack()
        {
            var pcm = new byte[480 * 2];
            for (var i = 0; i < 480; i++)
                BitConverter.GetBytes((short)(8000 * Math.Sin(2 * Math.PI * 1000 * i / 8000))).CopyTo(pcm, 2 * i);
            var encoder = new SoundEncoderFactory().CreateFrom(new Gardalor.IpDevices.OutputSoundCodecs.G726OutputSoundCodec(32000, GBitOrder.BigEndian, 8000, 80));
            var decoder = new G726Decoder(new GFormat(8000, 32000, GBitOrder.BigEndian));
            decoder.Initialize();
            try
            {
                Assert.Equal(20, encoder.GetPortionLengthMs());
                var portions = encoder.Encode(new RawPCMFrame(pcm.ToReferencedBytes(), 8000, 16, 1, GBitOrder.LittleEndian));
                Assert.Equal(3, portions.Length);
                byte[] decoded = null;
                foreach (var portion in portions)
                {
                    var raw = Assert.IsType<RawG726Frame>(portion);
                    var frame = new G726Frame(raw.UndecodedRefData, 32000, GBitOrder.BigEndian);
                    frame.SetInput(KnownFrameDecodings.BmpFrameDecoding, decoder);
                    Assert.Equal(DecodeStatus.Success, frame.Decode(KnownFrameDecodings.BmpFrameDecoding));
                    decoded = (byte[])frame.DecodedItem;
                    Assert.Equal(320, decoded.Length);
                }
                var error = Enumerable.Range(0, 160).Max(i => Math.Abs(BitConverter.ToInt16(decoded, 2 * i) - BitConverter.ToInt16(pcm, 640 + 2 * i)));
                Assert.InRange(error, 0, 600);
            }
            finally
            {
                decoder.ReleaseDecoder();
                encoder.Dispose();
            }
        }
    }
}
