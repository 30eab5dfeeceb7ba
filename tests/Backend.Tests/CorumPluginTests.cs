using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Corum plug-in loaded by the server's plug-in host, and a channel of its type streaming H.264 from a stand-in
    // camera on 127.0.0.1 through the VDG H264CameraSource.
    [Collection("LogFacade.LogManager")]
    public class CorumPluginTests
    {
        private static readonly Guid CorumType = new Guid("26209F25-0964-4A77-8003-059C0576F044");

        [Fact]
        public void ServersPluginHostRegistersTheCorumType()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[CorumType];
            Assert.Equal("Corum CS-xxx", type.DevTypeBrandName + " " + type.DevTypeModelName);
        }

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

        // Corum is a Vidigi (VDG) camera, as its sound driver CorumAudioStream (/GetStream.cgi?Audio=0): the type's
        // video format Jpeg maps the server's main stream to the VDG H.264 driver (H264CameraSource, which does the
        // work of the left-out MideDor/H264CameraStream.cs; the Sony /h264 H264CameraStream is another class of that
        // name). It asks /GetMultimedia.cgi?CH=0 for the codec, then reads the VDG packets of /GetStream.cgi?Video=0
        // and hands the server's main stream an H.264 frame.
        [Fact]
        public void CorumChannelStreamsTheCamerasH264FromItsVdgStream()
        {
            var au = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10 };
            var requests = new List<string>();
            var stream = VdgPacket(5, new byte[] { 1, 2, 3 }).Concat(VdgPacket(1, au)).ToArray();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/GetMultimedia.cgi") ? Encoding.ASCII.GetBytes("Mode=H264<br>") : stream, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = CorumType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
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
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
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
    }
}
