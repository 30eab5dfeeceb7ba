using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Optimus plug-in (Plugin.3.cs) loaded by the server's plug-in host, its four types registered; an
    // IP-P0xx.x(xxx)D channel made through the registry as the server makes it, its main stream
    // (OptimusRtspStreamProvider) playing "/ch01/0" from a stand-in RTSP camera on 127.0.0.1 (the channel's port 554
    // pointed at it); the IP-P0xx.x channel's inputs stream against a stand-in control port.
    [Collection("LogFacade.LogManager")]
    public class OptimusPluginTests
    {
        private static readonly Guid IpP0xx = new Guid("DB2AC973-58C9-49CA-BDA0-6D217EBA07CE");

        private static readonly Guid IpE0xx = new Guid("B52A0D93-FFA1-486B-AA17-6C62848903CE");

        private static readonly Guid IpH061 = new Guid("F6CD7987-95A9-4E97-8B42-28ABC415653C");

        private static readonly Guid IpP0xxD = new Guid("B04F1888-BDE7-4E72-B693-622839C9002C");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void PluginRegistersTheOptimusTypesAndAnIpP0xxDChannelStreamsItsMainPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Optimus IP-P0xx.x", registry.DevTypes[IpP0xx].DevTypeBrandName + " " + registry.DevTypes[IpP0xx].DevTypeModelName);
            Assert.Equal("Optimus IP-E0xx.x", registry.DevTypes[IpE0xx].DevTypeBrandName + " " + registry.DevTypes[IpE0xx].DevTypeModelName);
            Assert.Equal("Optimus IP-H061.0W", registry.DevTypes[IpH061].DevTypeBrandName + " " + registry.DevTypes[IpH061].DevTypeModelName);
            Assert.True(registry.RtfrReferences[IpP0xxD].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpP0xxD, Ip = "127.0.0.1", Login = "admin", Password = "admin",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("OptimusRtspStreamProvider", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/ch01/0 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The IP-P0xx.x is the OMNY PRO's make (the Omny control port, RtspAudioStream): its inputs stream is the OMNY
        // inputs reader, which raises the input a stand-in's control port on 127.0.0.1 reports.
        [Fact]
        public void IpP0xxInputsStreamReadsTheOmnyControlPort()
        {
            var camera = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            System.Net.Sockets.TcpClient accepted = null;
            camera.BeginAcceptTcpClient(ar =>
            {
                var raised = System.Text.Encoding.ASCII.GetBytes("INNER:ALARM:INPORT:1:1\r\n");
                try { accepted = camera.EndAcceptTcpClient(ar); accepted.GetStream().Write(raised, 0, raised.Length); } catch (Exception) { }
            }, null);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpP0xx, Ip = "127.0.0.1", Login = "admin", Password = "admin", IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { CommonPortNames.OmnyServicePort, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                var levels = new List<int>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null) lock (levels) levels.Add(input.Level);
                };
                cameraService.StartStream(ChannelStreamTypes.IO);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
                try
                {
                    Assert.IsType<MideDor.DevCon.OMNY.OmnyCam.Detection.OmnyDetectionSubStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (levels) return levels.Contains(1); }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                camera.Stop();
                if (accepted != null) accepted.Close();
            }
        }
    }
}
