using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.DecodingServer.Common.SharedMemory;
using System.Threading;
using QuabeTec.Decoders.Video.Common;
using Gardalor;
using Gardalor.Sound;
using Gardalor.Frames.Sound;
using Gardalor.PlatformInvoke.FFmpeg;
using QuabeTec.Frames;
using Xunit;

namespace Backend.Tests
{
    public class DecodingTests
    {
        private static readonly int HeaderSize = Marshal.SizeOf<CommandHeader>();

        private static byte[] Write(CommandHeader header, int writtenSize, int bufferSize)
        {
            var bytes = new byte[bufferSize];
            var ptr = Marshal.AllocHGlobal(HeaderSize);
            try
            {
                Marshal.StructureToPtr(header, ptr, false);
                Marshal.Copy(ptr, bytes, 0, Math.Min(writtenSize, HeaderSize));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            BitConverter.GetBytes(writtenSize).CopyTo(bytes, 0);
            return bytes;
        }

        private static CommandHeader Read(byte[] bytes, out int consumed)
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                var start = handle.AddrOfPinnedObject();
                var ptr = start;
                var left = bytes.Length;
                var header = new BackwardCompatibilityStructureDeserializer<CommandHeader>().Deserialize(ref ptr, ref left);
                consumed = (int)(ptr.ToInt64() - start.ToInt64());
                Assert.Equal(bytes.Length - consumed, left);
                return header;
            }
            finally
            {
                handle.Free();
            }
        }

        // A client's command header crosses the shared memory as it was written, by a client of this version or of
        // an older or newer one.
        [Fact]
        public void CommandHeaderIsReadFromAnyVersionOfTheClient()
        {
            var clientId = Guid.NewGuid();
            var requestId = Guid.NewGuid();
            var header = new CommandHeader(clientId, requestId, CommandType.KeepAlive);

            var same = Read(Write(header, HeaderSize, HeaderSize + 8), out var consumed);
            Assert.Equal(HeaderSize, consumed);
            Assert.Equal(clientId, same.ClientId);
            Assert.Equal(requestId, same.RequestId);
            Assert.Equal(CommandType.KeepAlive, same.Command);

            // An older client wrote no command field: it reads as the first command, and the reader moves on by
            // what was written.
            var older = Read(Write(header, HeaderSize - 4, HeaderSize + 8), out consumed);
            Assert.Equal(HeaderSize - 4, consumed);
            Assert.Equal(requestId, older.RequestId);
            Assert.Equal(CommandType.Attach, older.Command);
            Assert.Equal(HeaderSize, older.SerializableHeaderSize);

            // A newer client's longer header is read as far as this version knows it and skipped whole.
            var newer = Read(Write(header, HeaderSize + 6, HeaderSize + 8), out consumed);
            Assert.Equal(HeaderSize + 6, consumed);
            Assert.Equal(CommandType.KeepAlive, newer.Command);
        }

        [Fact]
        public void DamagedOrCutHeaderIsRefused()
        {
            var header = new CommandHeader(Guid.NewGuid(), Guid.NewGuid(), CommandType.Remove);
            Assert.Throws<InvalidDataException>(() => Read(Write(header, 0, HeaderSize), out _));
            Assert.Throws<InvalidDataException>(() => Read(Write(header, HeaderSize + 1, HeaderSize), out _));
            Assert.Throws<InvalidDataException>(() => Read(new byte[3], out _));
        }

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

        private static byte[] ReadFrame(IFrameReader reader)
        {
            using (var frame = reader.ReadFrame(1000, CancellationToken.None))
            using (var bytes = frame.GetPlaneData())
                return bytes.ToByteArray();
        }

        // Frames cross a named shared memory from its writer (the server) to its reader (a client) in the order they
        // were written; a block is written again only after its frame has been read.
        [Fact]
        public void FramesCrossSharedMemoryInTheOrderWritten()
        {
            var platform = new SharedMemoryClientPlatform();
            var name = "DecodingTests_" + Guid.NewGuid().ToString("N");
            using (var writer = platform.CreateSharedMemoryAccessor(name, SharedMemoryFileMode.Create, 16, 2))
            using (var reader = platform.CreateSharedMemoryReader(name, SharedMemoryFileMode.OpenExisting, 16, 2))
            {
                Assert.False(reader.TryReadFrame(out _));
                writer.Write(new byte[] { 0, 1, 2, 3 }, 1, 3, 1000, CancellationToken.None);
                writer.Write(new byte[] { 9, 8 }, 0, 2, 1000, CancellationToken.None);
                Assert.Throws<TimeoutException>(() => writer.Write(new byte[] { 7 }, 0, 1, 50, CancellationToken.None));

                Assert.Equal(new byte[] { 1, 2, 3 }, ReadFrame(reader));
                writer.Write(new byte[] { 7 }, 0, 1, 1000, CancellationToken.None);
                Assert.Equal(new byte[] { 9, 8 }, ReadFrame(reader));
                Assert.Equal(new byte[] { 7 }, ReadFrame(reader));
                Assert.False(reader.TryReadFrame(out _));
            }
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
            // A 16x16 JPEG frame (4:2:0, quality 90) as a camera sends it: the left half red, the right half blue.
        private static readonly byte[] RedBlueJpeg = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAMCAgMCAgMDAwMEAwMEBQgFBQQEBQoHBwYIDAoMDAsKCwsNDhIQDQ4RDgsLEBYQERMUFRUVDA8XGBYUGBIUFRT/2wBDAQMEBAUEBQkFBQkUDQsNFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBQUFBT/wAARCAAQABADASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwD50rwKvfa8Cr9w+jL/AMzj/uB/7mP6N+kN/wAyr/uN/wC4j//Z");

        private static bool DecodeJpeg(DecoderBase decoder, byte[] jpeg, out byte[] picture, out byte[] reduced, out int[] sizes)
        {
            picture = null;
            reduced = null;
            var sampling = default(Ipp_JPEG_SAMPLING);
            int channels = 0, reducedWidth = 0, reducedHeight = 0, width = 0, height = 0, reserved = 0;
            var decoded = decoder.DecodeFrame(ByteArrayFactory.Create(jpeg), ref picture, ref reduced, ref sampling, ref channels,
                ref reducedWidth, ref reducedHeight, ref width, ref height, ref reserved);
            sizes = new[] { width, height, reducedWidth, reducedHeight };
            return decoded;
        }

        private static void AssertColour(byte[] pixels, int offset, int blue, int green, int red)
        {
            Assert.InRange(pixels[offset], blue - 40, blue + 40);
            Assert.InRange(pixels[offset + 1], green - 40, green + 40);
            Assert.InRange(pixels[offset + 2], red - 40, red + 40);
        }

        // A JPEG frame is decoded by the native JPEG decoder into a 24-bit picture (B, G, R rows) and its copy reduced
        // by 8, which comes as a BMP.
        [Fact]
        public void JpegFrameIsDecodedToAPictureAndItsReducedCopy()
        {
            var decoder = new JpegNativeDecoder();
            Assert.True(DecodeJpeg(decoder, RedBlueJpeg, out var picture, out var reduced, out var sizes));
            Assert.Equal(new[] { 16, 16, 2, 2 }, sizes);
            AssertColour(picture, 8 * 48 + 2 * 3, 0, 0, 255);
            AssertColour(picture, 8 * 48 + 13 * 3, 255, 0, 0);

            Assert.Equal((byte)'B', reduced[0]);
            Assert.Equal(2, BitConverter.ToInt32(reduced, 18));
            AssertColour(reduced, 54, 0, 0, 255);
            AssertColour(reduced, 57, 255, 0, 0);
            decoder.ReleaseDecoder();
        }

        // A damaged frame fails without stopping the decoder; once released, the decoder decodes nothing more.
        [Fact]
        public void DamagedJpegFrameFailsAndTheDecoderGoesOn()
        {
            var decoder = new JpegNativeDecoder();
            var damaged = (byte[])RedBlueJpeg.Clone();
            damaged[1] = 0;
            Assert.False(DecodeJpeg(decoder, damaged, out _, out _, out _));
            Assert.True(DecodeJpeg(decoder, RedBlueJpeg, out _, out _, out var sizes));
            Assert.Equal(16, sizes[0]);
            decoder.ReleaseDecoder();
            Assert.False(DecodeJpeg(decoder, RedBlueJpeg, out _, out _, out _));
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

        // An H.264 key frame (SPS, PPS and one IDR slice, 32x32, 4:2:0) as a camera sends it: the left half red,
        // the right half blue.
        private static readonly byte[] RedBlueH264 = Convert.FromBase64String(
            "AAABZ0LACtyWhAAAAwAEAAADAMo8SJ4AAAFozgI8gAAAAWWIhDoRigACMbHAAEIuOAAI7kRigACKbHAAEoqOAAJGNdPg");

        // The server's own H.264 decoder decodes a key frame into its raw picture (flag 2: the decoded 4:2:0
        // planes) and the converted one (flag 1: 24-bit B, G, R rows), or scales it to the size asked for.
        [Fact]
        public void H264KeyFrameIsDecodedByTheNativeVideoDecoder()
        {
            using (var decoder = new NativeVideoDecoder(FFmpegCodecId.H264, McPixelFormats.Bgr24, IppScaleQuality.Linear, Int32Size.Empty))
            {
                var transfer = new FrameTransferData();
                var packet = new VideoPacket(ByteArrayFactory.Create(RedBlueH264), VideoCodecFrameType.Iframe);
                // Nothing is decoded before the decoder is initialized.
                Assert.Equal(DecodeStatus.Fail, decoder.Decode(packet, new VideoFormatInfo(Int32Size.Empty, (VideoRequiredTypes)2), ref transfer));

                Assert.Equal(0, decoder.InitializeDefault());
                Assert.Equal(DecodeStatus.Success, decoder.Decode(packet, new VideoFormatInfo(Int32Size.Empty, (VideoRequiredTypes)3), ref transfer));
                Assert.Equal(new Int32Size(32, 32), transfer.InputSize);
                Assert.Equal(McPixelFormats.Yuv420, transfer.InputPixelFormat);
                Assert.Equal(32 * 32 * 3 / 2, transfer.InputData.Length);
                Assert.InRange(transfer.InputData[5 * 32 + 4], 71, 91);
                Assert.InRange(transfer.InputData[5 * 32 + 28], 31, 51);
                Assert.Equal(new[] { 32, 32, 32 * 32 * 3 }, new[] { transfer.OutputWidth, transfer.OutputHeight, transfer.OutputData.Length });
                AssertColour(transfer.OutputData, (5 * 32 + 4) * 3, 0, 0, 255);
                AssertColour(transfer.OutputData, (5 * 32 + 28) * 3, 255, 0, 0);

                Assert.Equal(DecodeStatus.Success, decoder.Decode(packet, new VideoFormatInfo(new Int32Size(16, 8), (VideoRequiredTypes)2), ref transfer));
                Assert.Equal(new Int32Size(16, 8), transfer.OutputSize);
                Assert.Equal(McPixelFormats.Bgr24, transfer.InputPixelFormat);
                Assert.Equal(16 * 8 * 3, transfer.InputData.Length);
                AssertColour(transfer.InputData, (4 * 16 + 2) * 3, 0, 0, 255);
                AssertColour(transfer.InputData, (4 * 16 + 14) * 3, 255, 0, 0);

                // A copy of the last picture in another size, as the decoders' TryDecodeFrame asks for it.
                byte[] copy = null;
                var stride = 0;
                Assert.True(decoder.TryCopyFrame(ref copy, ref stride, new Int32Size(8, 4), McPixelFormats.Bgr24));
                Assert.Equal(new[] { 24, 8 * 4 * 3 }, new[] { stride, copy.Length });
                AssertColour(copy, (2 * 8 + 7) * 3, 255, 0, 0);
                Assert.Throws<ArgumentException>(() => decoder.TryCopyFrame(ref copy, ref stride, Int32Size.Empty, McPixelFormats.Bgra32));
            }
        }
    }
}
