using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part numeric30b, session 30): stream keys the first commit wrote as numbers, named as the built members
    // the server asks. A type registered by CameraTypeRegistration (Aksilium's base model) streams its main video under
    // the server's SubStreamA (Primary, the key once written 1) from DevPlug31Tests' stand-in DVRIP device; the Iptronic
    // IPC's detection stream (once key 32) starts under the server's MdStream and plays the camera's RTSP stream of
    // DevicePluginChannelTests' stand-in camera, both on 127.0.0.1. The types written 65541 (0x10005) register
    // Video | Ptz | ExternalNetworkPorts, so the REST connection settings keep a channel's PTZ on (as Numeric30aTests).
    [Collection("LogFacade.LogManager")]
    public class Numeric30bTests
    {
        private static readonly Guid AksiliumIp = new Guid("0CA7E93A-4242-4C7A-BBA0-ACC674410CF0");
        private static readonly Guid IptronicIpc = new Guid("02E2B104-BB63-4369-9C01-727478F19E7A");

        [Fact]
        public void CameraTypeRegistrationChannelStreamsItsMainVideoUnderTheServersName()
        {
            var h264 = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            int time = (24 << 26) | (1 << 22) | (1 << 17);
            var frame = new byte[] { 0, 0, 1, 0xFC, 2, 25, 80, 45, (byte)(time >> 24), (byte)(time >> 16), (byte)(time >> 8), (byte)time, 0, 0, 0, (byte)h264.Length }
                .Concat(h264).ToArray();
            var commands = new List<ushort>();
            var device = DevPlug31Tests.DvripDevice(frame, commands);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "aksilium", DevTypeId = AksiliumIp, Ip = "127.0.0.1", Login = "admin", Password = "",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)device.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<FrameStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join(",", commands.ToArray()));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void IptronicIpcDetectionStreamStartsUnderTheServersMdStream()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ipc", DevTypeId = IptronicIpc, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                cameraService.StartStream(ChannelStreamTypes.MdStream);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MdStream);
                try
                {
                    Assert.IsType<MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("PLAY")); }, 10000), string.Join("|", requests.ToArray()));
                    lock (requests) Assert.Contains("/tcp_live/ch0_0 ", requests.First(r => r.StartsWith("DESCRIBE")));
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

        [Theory]
        [InlineData("B8CEC2D6-CFEF-4D47-A2BF-24F2A96CAEDF")] // Siemens CCMS (SiemensCcmsPlugin)
        [InlineData("873865C4-7779-49C9-B74E-4777FA9F161E")] // BSP DA-FL-VF (MacroscopPlugin16)
        public void TypesWritten65541TakePtzThroughTheRestConnectionSettings(string typeId)
        {
            var type = new Guid(typeId);
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts,
                registry.DevTypes[type].Capabilities);
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = "ptz", Ip = "127.0.0.1" };
            new RestConnectionSettingsApplier(new ArchiveSupportChecker(registry)).ModifySecChannel(channel,
                new RestConnectionSettings { ModelId = type, Hostname = "127.0.0.1", PtzEnabled = true });
            Assert.Equal(type, channel.DevTypeId);
            Assert.True(channel.IsPTZ);
        }
    }
}
