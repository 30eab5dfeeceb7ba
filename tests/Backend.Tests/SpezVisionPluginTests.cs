using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The SpezVision plug-in (006 SpezVisionPlugin.cs) loaded by the server's plug-in host registers its seven types; each
    // type's drivers are streamed through the plug-in as the host registers it, from a stand-in web camera on 127.0.0.1.
    // Its SVI-101 type picks each stream's driver by that stream's format, the detection stream following the second
    // stream's: with an H.264 main and an MJPEG second stream, the main stream (the server's SubStreamA) is the VDG HTTP
    // stream H264CameraSource; the SVI-x4xx reads its inputs and motion through the ONVIF event stream.
    [Collection("LogFacade.LogManager")]
    public class SpezVisionPluginTests
    {
        private static readonly Guid Svi101 = new Guid("3E8DE3DC-A71B-4E13-9B31-22B5DA220D18");

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // One VDG packet (as VdgStreamTests): the 20-byte header (sync "3297", the channel id at 5, the payload length from
        // byte 12) and the payload.
        private static byte[] VdgPacket(byte channel, byte[] payload)
        {
            var packet = new byte[20 + payload.Length];
            new byte[] { 51, 50, 57, 55 }.CopyTo(packet, 0);
            packet[5] = channel;
            packet[12] = (byte)((payload.Length & 0x7F) << 1);
            packet[13] = (byte)(payload.Length >> 7);
            packet[14] = (byte)(payload.Length >> 15);
            payload.CopyTo(packet, 20);
            return packet;
        }

        [Fact]
        public void SpezVisionSvi101ChannelPicksDriversByFormatAndStreamsTheH264VdgStream()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("SpezVision SVI-101, 202, 402, 602(P/ICR)", types[Svi101].DevTypeBrandName + " " + types[Svi101].DevTypeModelName);
            Assert.Equal("SVP-11x, 21x, 41xx", types[new Guid("726B385F-1DED-4AC5-B2DA-B79E82051813")].DevTypeModelName);
            Assert.Equal("SVI-x5/6/7/8xx", types[new Guid("DA7DACFF-1420-4952-AD6D-E10AF95445F3")].DevTypeModelName);

            var requests = new List<string>();
            var stream = VdgPacket(5, new byte[] { 1, 2, 3 }).Concat(VdgPacket(1, AnnexB)).ToArray();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/GetMultimedia.cgi") ? Encoding.ASCII.GetBytes("Mode=H264<br>") : stream, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "spezvision", DevTypeId = Svi101, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    UseAlternativeStream = true,
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var classes = ((CameraStreamProvider)cameraService).StreamClasses;
                Assert.Equal(typeof(MjpegCameraSource), classes[ChannelStreamTypes.ExtraStream]);
                Assert.Equal(typeof(MjpegCameraSource), classes[ChannelStreamTypes.MdStream]);
                Assert.Equal(typeof(AudioStreamProvider4), classes[ChannelStreamTypes.ExtraArchiveStream]);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<H264CameraSource>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                NewRawFrameEventArgs first;
                lock (frames) first = frames[0];
                Assert.Equal(ChannelStreamTypes.SubStreamA, first.StreamType);
                var data = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(first.Frame).UndecodedRefData;
                Assert.Equal(AnnexB, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /GetMultimedia.cgi?CH=0 ", requests[0]);
                    Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The SVI-x4xx (an ONVIF-found IPC) reads its inputs and motion, its IO and MdStream slots,
        // through the ONVIF event stream OnvifLiveStream; its video stays the vendor's RTSP driver.
        [Fact]
        public void SviX4xxInputsAndMotionSlotsTakeTheOnvifEventStream()
        {
            var x4xx = new Guid(SpezVisionPlugin.SviX4xxTypeId);
            var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = x4xx, Ip = "127.0.0.1" }.ExtractConnectionParameters();
            var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[x4xx].GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) });
            Assert.Equal(typeof(OnvifLiveStream), service.SubStreamTypes[ChannelStreamTypes.IO]);
            Assert.Equal(typeof(OnvifLiveStream), service.SubStreamTypes[ChannelStreamTypes.MdStream]);
            Assert.Equal(typeof(BrickcomMediaPlayerStream), service.SubStreamTypes[ChannelStreamTypes.Primary]);
        }

        internal static List<NewRawFrameEventArgs> Stream(SecChannel channel, Type driverType, List<string> requests)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // SpezVision SVI-101, MPEG-4: VidigiVideoDevice.cs's VideoStreamProvider reads the VDG stream /GetStream.cgi?Video=0
        // (no codec query first) and hands its video packets (channel 1) to the MPEG-4 decoder: the I-VOP is a key frame.
        [Fact]
        public void SpezVisionMpeg4ChannelStreamsTheVdgVideoThroughItsVideoStreamProvider()
        {
            byte[] vol = { 0, 0, 1, 0x20, 8, 8, 8 };
            byte[] iVop = { 0, 0, 1, 0xB6, 0x10, 1, 2, 3 };
            byte[] pVop = { 0, 0, 1, 0xB6, 0x50, 4, 5 };
            var requests = new List<string>();
            var stream = VdgPacket(1, vol.Concat(iVop).ToArray()).Concat(VdgPacket(1, pVop)).Concat(VdgPacket(1, pVop)).ToArray();
            var camera = StandInCameras.HttpCamera(path => stream, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "svi101", DevTypeId = new Guid("3E8DE3DC-A71B-4E13-9B31-22B5DA220D18"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
                }, typeof(VideoStreamProvider), requests);
                var data = Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame).UndecodedRefData;
                Assert.Equal(iVop, data.Buffer.Skip(data.Offset + data.Length - iVop.Length).Take(iVop.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
