using System;
using System.Collections.Generic;
using System.IO;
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
    // The POWERTONE and Pishion plug-ins (006 MideDor.4.cs) loaded by the server's plug-in host, a PWT-series channel
    // made through the registry as the server makes it and played by its RtspStreamProvider5 from a stand-in RTSP
    // camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class PowertonePluginTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersThePowertoneAndPishionTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var names = new[] { PowertonePlugin.PwtSeriesGuid, PowertonePlugin.PicSeriesGuid, PishionPlugin.PishionSeriesGuid }
                .Select(g => types[new Guid(g)].DevTypeBrandName + " " + types[new Guid(g)].DevTypeModelName);
            Assert.Equal(new[] { "POWERTONE PWT-series", "POWERTONE PIC-series", "Pishion PishionCam" }, names.ToArray());
        }

        // A PWT-series channel of H.264 gets RtspStreamProvider5 for its main stream, which plays /id=0 of the camera's
        // RTSP port (554, mapped here to the stand-in) and hands on the key frame.
        [Fact]
        public void PwtSeriesChannelPlaysId0OverRtsp()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "powertone", DevTypeId = new Guid(PowertonePlugin.PwtSeriesGuid), Ip = "127.0.0.1",
                Login = "admin", Password = "admin",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                Assert.IsType<RtspStreamProvider5>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests) Assert.Contains("/id=0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The finder reads the model from the 24 bytes at 164 of a reply; only the padding is trimmed, so a model name
        // that ends in a zero keeps it.
        [Fact]
        public void PowertoneFinderKeepsTheZeroAtTheEndOfTheModelName()
        {
            var finder = new PowertoneDeviceFinder();
            var parse = finder.GetType().GetMethod("ParseResponse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var reply = new byte[200];
            var model = Encoding.ASCII.GetBytes("PWT-IP200");
            Buffer.BlockCopy(model, 0, reply, 164, model.Length);
            var device = (Gardalor.IpDevices.Discovery.DeviceInformation)parse.Invoke(finder, new object[] { new IPEndPoint(IPAddress.Loopback, 5513), reply });

            Assert.Equal("PWT-IP200", device.ModelName);
        }
    }
}
