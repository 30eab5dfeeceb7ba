using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The GarvoLix plug-in (006 CameraDevicePlugin3.cs, under its own id) loaded by the server's plug-in host; a
    // channel of its IPC11S/IPC12SW/IPC42L type made through the registry as the server makes it plays the family's
    // RTSP stream (GarvolixLiveSubStream) from DevicePluginChannelTests' stand-in RTSP camera on 127.0.0.1, its port
    // from port 0. The R04-08-LB recorder's archive reader (FrameReader2) reads a stream of ZLAV packets, and the
    // IPC43WDN's inputs helper is given the camera's alarm texts.
    [Collection("LogFacade.LogManager")]
    public class GarvolixPluginTests
    {
        private static readonly Guid Ipc1xS = new Guid("5000A532-CB9E-47C7-9328-FCFC90D1E997");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The host registers the plug-in's 14 GarvoLix types, the IPC and R0xLB types also under their alternative ids.
        [Fact]
        public void HostRegistersTheFourteenGarvolixTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var types = registry.DevTypes.Values.Where(t => t.DevTypeBrandName == "GarvoLix").Distinct().ToList();
            Assert.Equal(14, types.Count);
            Assert.Contains(types, t => t.DeviceTypeGuid == Ipc1xS && t.DevTypeModelName == "IPC11S, IPC12SW, IPC42L");
            Assert.Contains(types, t => t.DeviceTypeGuid == new Guid("10EF46FA-0210-4BAA-BD85-104AC53EE066") && t.DevTypeModelName == "2NCxxxxx");
            Assert.Contains(types, t => t.DeviceTypeGuid == new Guid("04808D1E-8A38-46FE-886B-5E556628B390")
                                        && t.DeviceAlternativeGuids.Contains(new Guid("7D083129-ED9B-4AF8-B36F-36A01D9D356A")));
        }

        // An IPC1xS channel plays /GarvoLix/1/1 on its RTSP port and hands on the H.264 key frame.
        [Fact]
        public void Ipc1xSChannelPlaysTheFamilysRtspStream()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "garvolix", DevTypeId = Ipc1xS, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<GarvolixLiveSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", requests));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/GarvoLix/1/1 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // A ZLAV packet of the recorder's stream: a 32-byte header with the length big-endian at offset 4, then the bytes.
        private static byte[] ZlavPacket(byte[] content)
        {
            var header = new byte[32];
            header[4] = (byte)(content.Length >> 8);
            header[5] = (byte)content.Length;
            return header.Concat(content).ToArray();
        }

        // A frame: ZLAV, its type at 4, sequence number (big-endian) at 8, time stamp (ms, big-endian) at 20, header
        // of 36 (I frame) or 24 (P frame) bytes, the payload, zlav.
        private static byte[] ZlavFrame(byte type, uint sequence, int stamp, byte[] payload)
        {
            var header = new byte[type == 0xfd ? 36 : 24];
            Encoding.ASCII.GetBytes("ZLAV").CopyTo(header, 0);
            header[4] = type;
            new[] { (byte)(sequence >> 24), (byte)(sequence >> 16), (byte)(sequence >> 8), (byte)sequence }.CopyTo(header, 8);
            new[] { (byte)(stamp >> 24), (byte)(stamp >> 16), (byte)(stamp >> 8), (byte)stamp }.CopyTo(header, 20);
            return header.Concat(payload).Concat(Encoding.ASCII.GetBytes("zlav")).ToArray();
        }

        [Fact]
        public void ZlavFramesSplitOverPacketsAreJoinedAndTimedUntilTheEndOfFile()
        {
            // An I frame in one packet, then a P frame 40 ms later cut over two packets, then the end-of-file header.
            byte[] second = ZlavFrame(0xfc, 2, 1040, new byte[] { 7, 8, 9 });
            var stream = new MemoryStream(ZlavPacket(ZlavFrame(0xfd, 1, 1000, new byte[] { 1, 2, 3, 4 }))
                .Concat(ZlavPacket(second.Take(10).ToArray())).Concat(ZlavPacket(second.Skip(10).ToArray()))
                .Concat(new byte[] { 0xbb, 0x11, 0xee }).Concat(new byte[29]).ToArray());
            var frames = new List<Tuple<byte[], TimeSpan>>();
            using (var reader = new FrameReader2(stream, new BytesMemoryManager(1024 * 1024, 4096)))
            {
                reader.FrameReceived += (sender, e) => frames.Add(Tuple.Create(
                    e.Frame.Buffer.Skip(e.Frame.Offset).Take(e.Frame.Length).ToArray(), e.Timestamp));
                Assert.Throws<MideDor.DevCon.GarvoLix.Models.GarvoLix_R04_08_LB.Archive.ArchiveException.EndOfFileException>(
                    () => reader.ReadLoop(CancellationToken.None));
            }

            Assert.Equal(2, frames.Count);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, frames[0].Item1);
            Assert.Equal(TimeSpan.Zero, frames[0].Item2);
            Assert.Equal(new byte[] { 7, 8, 9 }, frames[1].Item1);
            Assert.Equal(TimeSpan.FromMilliseconds(40), frames[1].Item2);
        }

        // A memory manager whose stretches start 8 bytes into their arrays, as a pooling manager hands them out.
        private sealed class OffsetMemoryManager : IBytesMemoryManager
        {
            private readonly BytesMemoryManager _inner = new BytesMemoryManager(1024 * 1024, 4096);

            public IReferencedBytes CreateReferencedBytes(int length) => _inner.CreateReferencedBytes(length + 8).CreateSubReferencedBytes(8, length);

            public IReferencedBytes CreateReferencedBytesFrom(byte[] source) => CreateReferencedBytesFrom(source, 0, source.Length);

            public IReferencedBytes CreateReferencedBytesFrom(byte[] source, int offset, int length)
            {
                IReferencedBytes bytes = CreateReferencedBytes(length);
                Buffer.BlockCopy(source, offset, bytes.Buffer, bytes.Offset, length);
                return bytes;
            }

            public void Dispose()
            {
            }
        }

        // Bytes left from one packet, then a packet ending a frame whose start was lost: the bytes after its end marker
        // are kept, so a frame whose start marker is cut over that packet and the next one is still read whole.
        [Fact]
        public void BytesAfterALoneEndMarkerAreJoinedToTheNextPacket()
        {
            byte[] frame = ZlavFrame(0xfd, 1, 1000, new byte[] { 1, 2, 3, 4 });
            var stream = new MemoryStream(ZlavPacket(new byte[] { 9, 9 })
                .Concat(ZlavPacket(Encoding.ASCII.GetBytes("zlav").Concat(frame.Take(2)).ToArray()))
                .Concat(ZlavPacket(frame.Skip(2).ToArray()))
                .Concat(new byte[] { 0xbb, 0x11, 0xee }).Concat(new byte[29]).ToArray());
            var frames = new List<byte[]>();
            using (var reader = new FrameReader2(stream, new OffsetMemoryManager()))
            {
                reader.FrameReceived += (sender, e) => frames.Add(e.Frame.Buffer.Skip(e.Frame.Offset).Take(e.Frame.Length).ToArray());
                Assert.Throws<MideDor.DevCon.GarvoLix.Models.GarvoLix_R04_08_LB.Archive.ArchiveException.EndOfFileException>(
                    () => reader.ReadLoop(CancellationToken.None));
            }

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Assert.Single(frames));
        }

        [Fact]
        public void GarvolixInputsHelperReleasesEveryActivatedInputWhenTheCameraHasNoAlarmInfo()
        {
            var signals = new List<string>();
            var helper = DLinkPluginTests.InputsHelper<string>("MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs.GARVOLIX_IPC43WDN_IOHelper", signals);
            helper.ProcessAlarmInData("alarmFlag=true alarmType=alarmIO sourceID=1\nalarmFlag=true alarmType=alarmIO sourceID=2");
            helper.ProcessAlarmInData("Not Find AlarmInfo");
            Assert.Equal(new[] { "0=1", "1=1", "0=0", "1=0" }, signals);
        }
    }
}
