using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Device.MultiChanneling;
using Basic.Device.Storage.SD;
using Basic.Exceptions;
using Basic.Parsing.ContentLevel.Wav;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Queues;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Sound frames and their formats: the sound frame queue (SoundFrameQueue) cutting frames into equal pieces, the WAV
    // header (WavHeader) read from a wave file's start, and the AAC parser (AdtsFrameParser) of RTP AAC packets.
    [Collection("LogFacade.LogManager")]
    public class AudioFramesTests
    {
        [Fact]
        public void SoundFrameQueueCutsFramesIntoEqualPiecesAndKeepsTheRestForTheNextFrame()
        {
            byte[] sound = Enumerable.Range(0, 400).Select(i => (byte)i).ToArray();
#pragma warning disable 618
            var queue = new SoundFrameQueue(160, 50);
#pragma warning restore 618
            using (var memory = new Gardalor.BytesMemoryManager(1 << 20, 4096))
            {
                queue.AddSoundFrame(new Gardalor.Frames.Sound.RawAACFrame(memory.CreateReferencedBytesFrom(sound, 0, 300), Gardalor.Frames.Sound.AACProfile.LC, 8000, 16, 1, 0));
                Assert.Equal(sound.Take(160).ToArray(), queue.NextChunk());
                Assert.Null(queue.NextChunk());

                queue.AddSoundFrame(new Gardalor.Frames.Sound.RawAACFrame(memory.CreateReferencedBytesFrom(sound, 300, 100), Gardalor.Frames.Sound.AACProfile.LC, 8000, 16, 1, 0));
                Assert.Equal(sound.Skip(160).Take(160).ToArray(), queue.NextChunk());
                Assert.Null(queue.NextChunk());
            }
        }

        // The 44 header bytes Python's wave module writes for 8000 Hz, mono, 16-bit PCM with 1600 samples.
        private static readonly byte[] PythonWaveHeader =
        {
            0x52, 0x49, 0x46, 0x46, 0xa4, 0x0c, 0x00, 0x00, 0x57, 0x41, 0x56, 0x45, 0x66, 0x6d, 0x74, 0x20,
            0x10, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x40, 0x1f, 0x00, 0x00, 0x80, 0x3e, 0x00, 0x00,
            0x02, 0x00, 0x10, 0x00, 0x64, 0x61, 0x74, 0x61, 0x80, 0x0c, 0x00, 0x00,
        };

        [Fact]
        public void WavHeaderIsReadFromAWaveFilesStartAndAnotherRiffFormIsRefused()
        {
            var file = new MemoryStream();
            file.Write(PythonWaveHeader, 0, PythonWaveHeader.Length);
            file.Write(new byte[3200], 0, 3200);
            file.Position = 0;

            var header = new WavHeader();
            header.Parse(file);

            Assert.Equal(44, file.Position);
            Assert.Equal("RIFF", header.ChunkId);
            Assert.Equal(3236u, header.ChunkSize);
            Assert.Equal((ushort)1, header.AudioFormat);
            Assert.Equal((ushort)1, header.ChannelCount);
            Assert.Equal(8000u, header.SampleRate);
            Assert.Equal(16000u, header.ByteRate);
            Assert.Equal((ushort)2, header.BlockAlign);
            Assert.Equal((ushort)16, header.BitsPerSample);
            Assert.Equal("data", header.DataId);
            Assert.Equal(3200u, header.DataSize);

            var avi = (byte[])PythonWaveHeader.Clone();
            avi[8] = (byte)'A'; avi[9] = (byte)'V'; avi[10] = (byte)'I'; avi[11] = (byte)' ';
            Assert.Throws<WAVFormatException>(() => new WavHeader().Parse(avi));
        }

        [Fact]
        public void AdtsFrameParserSplitsAnRtpAacPacketAndStripsAdtsHeaders()
        {
            // RFC 3640 AAC-hbr: AU-headers-length 32 bits, two AU headers (13-bit size, 3-bit index), then the
            // access units: 4 raw bytes, then 9 bytes that start with an ADTS header (LC, 44.1 kHz, stereo).
            byte[] packet =
            {
                0x00, 0x20, 0x00, 0x20, 0x00, 0x48,
                0xAA, 0xBB, 0xCC, 0xDD,
                0xFF, 0xF1, 0x50, 0x80, 0x01, 0x3F, 0xFC, 0x21, 0x10,
            };
            var parser = new AdtsFrameParser(new BytesMemoryManager(1 << 20, 4096));
            // AudioSpecificConfig 0x1408: AAC LC, 16 kHz, one channel.
            parser.ApplyDecoderConfig(new DecoderConfig { Config = 0x1408, SizeLength = 13, IndexLength = 3, IndexDeltaLength = 3 });

            var frames = parser.ReadFrames(packet, 0, packet.Length);

            Assert.Equal(2, frames.Count);
            Assert.Equal(AACProfile.LC, frames[0].Profile);
            Assert.Equal(16000, frames[0].SampleRate);
            Assert.Equal(1, frames[0].Channels);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, Bytes(frames[0].UndecodedRefData));
            Assert.Equal(44100, frames[1].SampleRate);
            Assert.Equal(2, frames[1].Channels);
            Assert.Equal(new byte[] { 0x21, 0x10 }, Bytes(frames[1].UndecodedRefData));
        }

        private static byte[] Bytes(IReferencedBytes bytes)
        {
            var copy = new byte[bytes.Length];
            System.Buffer.BlockCopy(bytes.Buffer, bytes.Offset, copy, 0, bytes.Length);
            return copy;
        }
    }
}
