using System;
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
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 4 (issue 31, with 24), part devPZ2 (session 15): the LAPI camera's PTZ preset controller and its stream
    // configurator, the DRS camera's RTSP port resolver (006_MideDor/src, P-R), each against a stand-in camera web server
    // on 127.0.0.1.
    public class DevPZ2Tests
    {
        private static ConnectionParameters Camera(TcpListener http)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false, null, null, null, null, false, false, false);
        }

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // The camera's web server on loopback: answers each request with the text given for its path (404 for another
        // path), one request a connection, with the given extra header lines; the request line, headers and body are kept.
        private static TcpListener HttpCamera(Dictionary<string, string> pages, List<string> requests, string extraHeaders = "")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = ReadRequest(stream);
                            if (request == null)
                                continue;
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
                            string path = request.Split(' ')[1];
                            string body;
                            string status = pages.TryGetValue(path, out body) ? "200 OK" : "404 Not Found";
                            body = body ?? "";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: " +
                                body.Length + "\r\n" + extraHeaders + "Connection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void PresetController_ReadsTheCamerasPresetListAndSendsTheChosenPresetsId()
        {
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/LAPI/PTZ/PresetList", "{\"Response\":{\"StatusString\":\"Succeed\",\"Data\":{\"PresetNum\":2,\"Presets\":[{\"ID\":3,\"Name\":\"Door\"},{\"ID\":7,\"Name\":\"Gate\"}]}}}" },
                { "/LAPI/V1.0/PTZ/GoPreset", "{\"Response\":{\"StatusString\":\"Succeed\"}}" },
            }, requests);
            try
            {
                var controller = new PtzPresetController(Camera(http));

                Assert.Equal(new[] { "Door", "Gate" }, controller.GetPresets());
                controller.GotoPreset(1);

                lock (requests)
                {
                    // the older API answered, so the list is read from it (once to probe, once for the list)
                    Assert.Equal(3, requests.Count);
                    Assert.StartsWith("GET /LAPI/PTZ/PresetList ", requests[0]);
                    Assert.StartsWith("GET /LAPI/PTZ/PresetList ", requests[1]);
                    Assert.StartsWith("PUT /LAPI/V1.0/PTZ/GoPreset ", requests[2]);
                    Assert.EndsWith("{\"ID\":7}", requests[2]); // the second entry's camera id, not its index
                }
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void PresetController_WithoutAnAnsweringPresetApi_RefusesToGoToAPreset()
        {
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/LAPI/PTZ/PresetList", "{\"Response\":{\"StatusString\":\"Failed\"}}" },
                { "/LAPI/V1.0/Channels/0/PTZ/Presets", "{\"Response\":{\"StatusString\":\"NotSupport\"}}" },
            }, requests);
            try
            {
                var controller = new PtzPresetController(Camera(http));

                Assert.Throws<NotSupportedException>(() => controller.GetPresets());
                Assert.Throws<InvalidOperationException>(() => controller.GotoPreset(0));
                lock (requests) Assert.Equal(2, requests.Count);
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void StreamConfigurator_AsksTheCameraForTheProfilesRtspPathAndPort()
        {
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/LAPI/V1.0/Channel/0/Media/LivingStream/2", "{\"Response\":{\"Data\": \"rtsp://192.168.0.9:554/media/video2/sub\"}}" },
                { "/LAPI/V1.0/NetWork/Port", "{\"Response\":{\"Data\":{\"HttpPort\":80,\"RtspPort\" : 8554}}}" },
            }, requests);
            try
            {
                var conParams = Camera(http);
                var configurator = new RtspStreamConfigurator(conParams,
                    new SubStreamParameters(StreamTypes.Extra) { IsUsingCamProfileSetting = true });

                Assert.Equal("/media/video2/sub", configurator.GetRtspMediaPath()); // the extra stream is profile 2
                Assert.Equal(8554, configurator.GetRtspPort());

                // a camera that does not answer the profile gives the default path of the stream
                var main = new RtspStreamConfigurator(conParams, new SubStreamParameters(StreamTypes.Main) { IsUsingCamProfileSetting = true });
                Assert.Equal("/media/video1", main.GetRtspMediaPath());
                lock (requests) Assert.StartsWith("GET /LAPI/V1.0/Channel/0/Media/LivingStream/1 ", requests.Last());
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void DrsPortResolver_LogsInAndReadsThePortOfTheStreamsFormatWithTheSessionCookie()
        {
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/cgi/drsLogin", "<config><rtspPort>8554</rtspPort><rtspPort2>8555</rtspPort2></config>" },
            }, requests, "Set-cookie: session=4711;\r\n");
            try
            {
                var conParams = Camera(http);

                Assert.Equal(8554, RtspPortResolver3.GetRtspPort(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }));
                Assert.Equal(8555, RtspPortResolver3.GetRtspPort(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.JPEG }));
                Assert.Equal(554, RtspPortResolver3.GetRtspPort(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }));

                lock (requests)
                {
                    Assert.Equal(6, requests.Count);
                    Assert.StartsWith("POST /cgi/drsLogin ", requests[0]);
                    Assert.EndsWith("action=login&username=admin&password=secret", requests[0]);
                    Assert.StartsWith("POST /cgi/drsLogin ", requests[1]);
                    Assert.Contains("Cookie: session=4711; viewsize=0; stream_id=h264\r\n", requests[1]);
                    Assert.EndsWith("action=drsConfig&config_action=GetStreamingConfig", requests[1]);
                }
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void DrsPortResolver_RefusesWrongCredentials()
        {
            var http = HttpCamera(new Dictionary<string, string> { { "/cgi/drsLogin", "error: not auth" } }, new List<string>(),
                "Set-cookie: session=0;\r\n");
            try
            {
                Assert.Throws<Gardalor.IpDevices.Exceptions.UnauthorizedException>(() => RtspPortResolver3.GetRtspPort(Camera(http),
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }));
            }
            finally
            {
                http.Stop();
            }
        }
    }
}
