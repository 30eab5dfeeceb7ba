using System;
using System.Collections.Generic;
using System.IO;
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
    // Issues 29-31, 24 (part devPlug50, session 22): the TrendNet plug-in (TrendNetPlugin) loaded by the server's plug-in host,
    // and a TTV-IP572P channel's H.264 second stream (H264CameraStream2: D-Link packets over HTTP) made through the registry as
    // the server makes it, against Dev5moTests' stand-in web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug50Tests
    {
        private static readonly Guid Tvip572p = new Guid("22A85A9C-6411-497C-B3A5-1E15D7ECCDE2");

        [Fact]
        public void ServersPluginHostRegistersTheTrendNetTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("TrendNet TTV-IP572P", registry.DevTypes[Tvip572p].DevTypeBrandName + " " + registry.DevTypes[Tvip572p].DevTypeModelName);
            Assert.Equal("TV-IP672WI", registry.DevTypes[new Guid("A32F89AE-2616-4C26-A436-A9E0A5839151")].DevTypeModelName);
        }

        // One D-Link packet: a 40-byte header (the tag 0x1F5 big-endian in bytes 0-3, the payload's length little-endian in
        // bytes 8-11), then the payload.
        private static byte[] Packet(byte[] payload)
        {
            var p = new byte[40 + payload.Length];
            p[2] = 0x01; p[3] = 0xF5;
            BitConverter.GetBytes(payload.Length).CopyTo(p, 8);
            payload.CopyTo(p, 40);
            return p;
        }

        [Fact]
        public void H264SecondStreamOfATtvIp572pChannelAsksForProfileTwoAndDeliversAKeyFrame()
        {
            byte[] au = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80,
                0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => path.StartsWith("/video/ACVS-H264.cgi") ? Packet(au) : new byte[0], requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "trendnet", DevTypeId = Tvip572p, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }, UseAlternativeStream = true,
                AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamB);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            Assert.IsType<MideDor.DevCon.Trendnet.Basic.PhysicalDevices.H264CameraStream2>(driver);
            lock (requests) Assert.StartsWith("GET /video/ACVS-H264.cgi?profileid=2 ", requests.First(r => r.Contains("ACVS")));
            lock (frames)
            {
                Assert.Equal(ChannelStreamTypes.SubStreamB, frames[0].StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
        }

        // The generic TV-IPxxx type's pan/tilt device: a diagonal step is two posts to the camera's pan/tilt control page,
        // one a direction (right for a positive horizontal step, down for a negative vertical one).
        [Fact]
        public void PanTiltDeviceSendsADiagonalStepAsTwoMoves()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "OK", requests);
            try
            {
                new PanTiltDevice("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, "admin", "secret").StepMove(3, -2);
            }
            finally
            {
                camera.Stop();
            }
            lock (requests)
                Assert.Equal(new[] { "POST /admin/ptctl.cgi?move=right", "POST /admin/ptctl.cgi?move=down" },
                    requests.Select(r => r.Substring(0, r.IndexOf(" HTTP/"))).Distinct().ToArray());
        }
    }
}
