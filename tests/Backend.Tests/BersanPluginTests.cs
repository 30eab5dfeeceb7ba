using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Bersan plug-in (006 DeviceRegistrationPlugin.cs) loaded by the server's plug-in host: its types, and a
    // BSI-S530 channel made through the registry as the server makes it, against stand-ins on 127.0.0.1: its video
    // (BersanRtspStreamProvider, on the port of its network page) and its outputs. Also the Bersan drivers of
    // 006_MideDor/src: the device client's two-step login and the inputs helper on the ONVIF message.
    [Collection("LogFacade.LogManager")]
    public class BersanPluginTests
    {
        private static readonly Guid BersanS530 = new Guid(DeviceRegistrationPlugin.S530DeviceTypeGuid);

        [Fact]
        public void ServersPluginHostRegistersTheBersanTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Bersan BSI-D110", types[new Guid(DeviceRegistrationPlugin.D110DeviceTypeGuid)].DevTypeBrandName + " " + types[new Guid(DeviceRegistrationPlugin.D110DeviceTypeGuid)].DevTypeModelName);
            Assert.Equal("Bersan BSI-S530", types[BersanS530].DevTypeBrandName + " " + types[BersanS530].DevTypeModelName);
        }

        // The BSI-S530's main stream: its RTSP port read off the camera's network page (NET_RTSPPORT=), then its H.264
        // path /video1 played there; its key frame handed on.
        [Fact]
        public void BersanS530ChannelStreamsVideo1OnThePortOfItsNetworkPage()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(BoschPluginTests.Sdp, BoschPluginTests.StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/httpapi/ReadParam?action=readpage&page=network") ? "NET_IPADDR=127.0.0.1\r\nNET_RTSPPORT=" + rtspPort + "\r\n" : "", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bersan", DevTypeId = BersanS530, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<BersanRtspStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (rtspRequests)
                Assert.Contains(":" + rtspPort + "/video1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        [Fact]
        public void BersanDeviceClientLogsInTwoStepsAndReadsTheRtspPortFromTheMulticall()
        {
            using (var camera = new HttpAuthenticationTests.HttpCamera(line =>
            {
                if (line.StartsWith("POST /RPC2_Login "))
                    return "{\"error\":{\"code\":268632079},\"params\":{\"encryption\":\"Default\",\"random\":\"4C1D37\",\"realm\":\"Login to 4K00A\"},\"session\":\"77aa-1\"}";
                return "{\"id\":29,\"params\":{\"table\":{\"Enable\" : true, \"Port\" : 8554, \"RTP\" : {\"EndPort\" : 40000}}},\"result\":true}";
            }))
            {
                var client = new BersanDeviceClient(camera.Connection());

                Assert.Equal(8554, client.GetRtspPort());
                lock (camera.Requests)
                {
                    Assert.Equal(4, camera.Requests.Count);
                    Assert.EndsWith("\"params\":{\"userName\":\"admin\",\"password\":\"\",\"clientType\":\"Web3.0\"},\"id\":10000}", camera.Requests[0]);
                    Assert.Null(HttpAuthenticationTests.Header(camera.Requests[0], "Cookie"));
                    // The second step sends the hash of the challenge under its session: MD5(login:random:MD5(login:realm:password)).
                    string hash = Md5("admin:4C1D37:" + Md5("admin:Login to 4K00A:secret"));
                    Assert.StartsWith("POST /RPC2_Login HTTP/1.1", camera.Requests[1]);
                    Assert.EndsWith("{\"method\":\"global.login\",\"session\":\"77aa-1\",\"params\":{\"userName\":\"admin\",\"password\":\"" + hash +
                        "\",\"clientType\":\"Web3.0\"},\"id\":10000}", camera.Requests[1]);
                    Assert.StartsWith("POST /RPC2 HTTP/1.1", camera.Requests[2]);
                    Assert.Contains("{\"method\":\"system.multicall\"", camera.Requests[2]);
                    Assert.Equal("DhWebClientSessionID=77aa-1", HttpAuthenticationTests.Header(camera.Requests[2], "Cookie"));
                    Assert.Contains("\"method\" : \"global.logout\"", camera.Requests[3]);
                }
            }
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        [Fact]
        public void BersanInputsHelperReportsTheStateOfTheInputTheOnvifMessageNames()
        {
            var signals = new List<string>();
            var helper = QborPluginTests.OldInputsHelper("MideDor.DevCon.Bersan.Models.BSI_S530.IO.BSI_S530_IOHelper", 2, signals);
            helper.ProcessAlarmInData("<tt:Data><tt:SimpleItem Name=\"InputNumber\" Value=\"1\"/><tt:SimpleItem Name=\"State\" Value=\"true\"/></tt:Data>");
            Assert.Equal(new[] { "1=1" }, signals);
        }

        // The S530's outputs (the Melnonex alarm CGI of the built DynacolorDigitalOutputs): output 1 on is AlarmOut[1]'s mode 1.
        [Fact]
        public void BersanS530OutputIsSetThroughTheAlarmOutConfig()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                var outputs = EtroVisionPluginTests.Channel(DeviceRegistrationPlugin.S530DeviceTypeGuid, camera).GetDigitalOutputsController();
                Assert.Equal("DynacolorDigitalOutputs", outputs.GetType().Name);
                outputs.SetOutput(1, 1);
                Assert.Matches(@"^GET /cgi-bin/configManager\.cgi\?action=setConfig&AlarmOut(\[|%5B)1(\]|%5D)\.Mode=1$", EtroVisionPluginTests.Line(requests, 0));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
