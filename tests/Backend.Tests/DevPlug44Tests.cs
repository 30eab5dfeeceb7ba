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
    // Issues 24, 29-31 (part devPlug44, session 22): the Surveon plug-in (SurveonDevicePlugin) loaded by the server's
    // plug-in host; a CAM-1320 channel's main stream (ValidatedMotionStreamProvider over TcpStreamSession) made through the
    // registry as the server makes it, against a stand-in camera on 127.0.0.1 (DevAF4Tests' web server with the Surveon
    // login, and the camera's TCP video port it names).
    [Collection("LogFacade.LogManager")]
    public class DevPlug44Tests
    {
        private static readonly Guid Cam1320 = new Guid("0CEB58CB-93CE-4946-8364-28753C23ED9E");

        private static readonly byte[] Idr = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void ServersPluginHostRegistersTheSurveonTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Surveon CAM-1320,3351,4311", types[Cam1320].DevTypeBrandName + " " + types[Cam1320].DevTypeModelName);
            Assert.Equal("CAM-1301", types[new Guid("0AB2B291-9068-429C-BB7A-AE0CCE4FB446")].DevTypeModelName);
        }

        // The camera's video port: reads the PLAY line, answers its 512 bytes, then sends the record (64-byte header:
        // 40 00 <channel> 00, frame type 0x10 at byte 4, the payload's length at bytes 10-12) three times and keeps the line open.
        private static TcpListener TcpCamera(byte[] payload, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 10000;
                        var request = new StringBuilder();
                        while (!request.ToString().EndsWith("password=secret"))
                            request.Append((char)stream.ReadByte());
                        lock (requests) requests.Add(request.ToString());
                        stream.Write(new byte[512], 0, 512);
                        var header = new byte[64];
                        header[0] = 0x40;
                        header[4] = 0x10;
                        header[10] = (byte)payload.Length;
                        for (int i = 0; i < 3; i++)
                        {
                            stream.Write(header, 0, header.Length);
                            stream.Write(payload, 0, payload.Length);
                        }
                        while (stream.ReadByte() >= 0) { }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // CAM-1320 with an H.264 main stream: the driver logs in, takes the TCP port (field 1 of GetCameraParameter.cgi's
        // answer), asks it for channel 0 with the channel's credentials and hands on the key frame of the records.
        [Fact]
        public void Cam1320ChannelStreamsTheKeyFrameFromTheCamerasTcpPort()
        {
            var videoRequests = new List<string>();
            var video = TcpCamera(Idr, videoRequests);
            var webRequests = new List<string>();
            var web = DevAF4Tests.HttpCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/liveview/GetCameraParameter.cgi", "1," + ((IPEndPoint)video.LocalEndpoint).Port + ",554" },
            }, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Cam1320, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(videoRequests)));
                Assert.IsType<ValidatedMotionStreamProvider>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                video.Stop();
                web.Stop();
            }
            lock (videoRequests) Assert.Equal(new[] { "PLAY /video?ch=0 user=admin password=secret" }, videoRequests);
            lock (webRequests)
                Assert.Equal(new[] { "POST /cgi-bin/checkLogin.cgi", "POST /cgi-bin/liveview/GetCameraParameter.cgi" },
                    webRequests.Take(2).Select(r => string.Join(" ", r.Split(' ').Take(2))));
        }
    }
}
