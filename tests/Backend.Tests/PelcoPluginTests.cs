using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Pelco cameras, loaded by the server's plug-in host, against stand-in web cameras on 127.0.0.1: the Spectra IV
    // IP's stream and PTZ over its web session, a channel made through the registry as the server makes it; the
    // IPSXME036-2X type (registered by PelcoSpectraPlugin, the fuller version of the left-out PelcoPlugin.cs) and its
    // PTZ driver PelcoPtzCamera.
    [Collection("LogFacade.LogManager")]
    public class PelcoPluginTests
    {
        // The Pelco Spectra IV IP's one stream (MjpegVideoStream, on the built SessionAuthenticator's login): it takes the
        // PHPSESSID of the web interface's first answer, posts the login under it, then asks /jpeg with that session and
        // hands on the picture.
        [Fact]
        public void SpectraChannelStreamsTheJpegOfItsWebSession()
        {
            var spectra = new Guid("A84548CA-5F3F-4E85-BDF0-B20F7E251A56");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Pelco Spectra IV IP", registry.DevTypes[spectra].DevTypeBrandName + " " + registry.DevTypes[spectra].DevTypeModelName);
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var web = OmnyCamera(jpeg, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "spectra", DevTypeId = spectra, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", UseAlternativeStream = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamB);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
                try
                {
                    Assert.IsType<MjpegVideoStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    Gardalor.Frames.RawFrame frame;
                    lock (frames) frame = frames[0].Frame;
                    Assert.Equal(jpeg, frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray());
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests)
                {
                    Assert.Equal(new[] { "POST /||", "POST /content/login.php|PHPSESSID=5f2c9a|username=admin&password=secret" }, requests.Take(2));
                    Assert.StartsWith("GET /jpeg|mjpeg_opts=0; vidfmt=mjpeg; PHPSESSID=5f2c9a", requests[2]);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // The Spectra's PTZ (PtzDriverIp) logs in to the web interface once, then posts each command to its PTZ script under
        // that session: a pan left as the camera's fixed left move, a stop as ptzstop, a zoom start once until
        // the stop (lensstop).
        [Fact]
        public void SpectraPtzPostsItsCommandsUnderTheWebSession()
        {
            var requests = new List<string>();
            var web = OmnyCamera(new byte[0], requests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "spectra-ptz", DevTypeId = new Guid("A84548CA-5F3F-4E85-BDF0-B20F7E251A56"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret", IsPTZ = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var ptz = ((CameraStreamProvider)cameraService).GetPtzController();
                Assert.IsType<PtzDriverIp>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousMove(-50, 0);
                ptz.ContiniousMove(0, 0);
                ptz.ContiniousZoomIn(30);
                ptz.ContiniousZoomIn(60);
                ptz.Stop();
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "POST /||", "POST /content/login.php|PHPSESSID=5f2c9a|username=admin&password=secret",
                        "POST /content/ptz/inc.ptz.php|PHPSESSID=5f2c9a|action=ptzmove&xaxis=-12000&yaxis=0",
                        "POST /content/ptz/inc.ptz.php|PHPSESSID=5f2c9a|action=ptzstop",
                        "POST /content/ptz/inc.ptz.php|PHPSESSID=5f2c9a|action=lenszoom&zoom=2",
                        "POST /content/ptz/inc.ptz.php|PHPSESSID=5f2c9a|action=lensstop",
                    }, requests);
            }
            finally
            {
                web.Stop();
            }
        }

        // The Omny web interface on loopback: "/" sets the PHP session, "/jpeg" gives the picture, other paths an empty
        // page; each request is kept as "METHOD path|Cookie header|body".
        private static TcpListener OmnyCamera(byte[] jpeg, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            stream.ReadTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
                            var length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                            var content = new StringBuilder();
                            for (int read = 0; read < length; read++)
                                content.Append((char)stream.ReadByte());
                            var path = lines[0].Split(' ')[1];
                            lock (requests)
                                requests.Add(lines[0].Split(' ')[0] + " " + path + "|" + lines.Where(l => l.StartsWith("Cookie:")).Select(l => l.Substring(7).Trim()).FirstOrDefault() + "|" + content);
                            var body = path == "/jpeg" ? jpeg : new byte[0];
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + (path == "/" ? "Set-Cookie: PHPSESSID=5f2c9a; path=/\r\n" : "") +
                                "Content-Type: " + (path == "/jpeg" ? "image/jpeg" : "text/html") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Write(body, 0, body.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static readonly Guid Pelco = new Guid("EE64574C-CB30-4BCC-993B-7014AE3EB09D");

        // A stand-in camera's HTTP API: notes "path|Cookie|body" of each request (one a connection); /auth/validate sets
        // the session cookie.
        private static TcpListener Camera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)s.ReadByte());
                            var body = new byte[int.Parse(Regex.Match(head.ToString(), @"Content-Length: (\d+)").Groups[1].Value)];
                            for (int n = 0; n < body.Length; ) n += s.Read(body, n, body.Length - n);
                            string path = head.ToString().Split(' ')[1];
                            lock (requests) requests.Add(path + "|" + Regex.Match(head.ToString(), @"Cookie: (.*)\r").Groups[1].Value + "|" + Encoding.UTF8.GetString(body));
                            string extra = path == "/auth/validate" ? "Set-Cookie: session=42\r\n" : "";
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n" + extra + "Content-Length: 0\r\nConnection: close\r\n\r\n");
                            s.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The type's PTZ driver logs in at its setup (the form post whose Set-Cookie it keeps), then a pan right at full
        // speed posts SetVelocity with the pan table's top step and the cookie; Stop posts the same element with 0.
        [Fact]
        public void PelcoPtzCameraLogsInThenPansWithTheCookieAndStops()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = Pelco, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "pw" }.ExtractConnectionParameters();
                var service = (CameraService)PluginFactory.GetDeviceRegistry().DevTypes[Pelco].GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) });
                IPtzController ptz = service.PtzController;
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().HomePositionSupports);
                ptz.ContiniousMove(100, 0);
                ptz.Stop();
                Assert.Equal(3, requests.Count);
                Assert.Equal("/auth/validate||username=admin&password=pw", requests[0]);
                Assert.StartsWith("/control/PositioningControl-1|session=42|", requests[1]);
                Assert.Contains("<ns1:SetVelocity><velocity><rotation><x>9000</x></rotation></velocity></ns1:SetVelocity>", requests[1]);
                Assert.Contains("<x>0</x>", requests[2]);
                Assert.StartsWith("/control/PositioningControl-1|session=42|", requests[2]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
