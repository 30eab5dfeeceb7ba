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
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev24r (session 18): the D-Link HTTP streams (DLinkFrameProvider on DLinkStreamBase:
    // the camera's profile list from /config/stream_info.cgi read by CameraConfigClient, the profile of the stream's
    // format opened with HttpStreamClient and cut by HttpMultipartParser) against a stand-in D-Link camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24rTests
    {
        private static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        // The camera: the `config` page answers `text` once; the `video` request line gets JPEG parts until the client
        // hangs up; anything else gets 404.
        private static TcpListener Camera(List<string> requests, string config, string text, string video)
        {
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                {
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = stream.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    byte[] answer;
                                    if (line == "GET " + config + " HTTP/1.1")
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
                                    else if (line == video)
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
                                    else
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                                    stream.Write(answer, 0, answer.Length);
                                    while (line == video)
                                    {
                                        stream.Write(part, 0, part.Length);
                                        Thread.Sleep(20);
                                    }
                                }
                            }
                            catch (Exception) { } // the stream hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // As the camera server starts a channel of `typeName` (the plug-in host gives the drivers their memory manager and
        // log): its first pictures, and the camera's first two requests.
        private static string[] Play(string typeName, StreamTypes streamType, string config, string text, string video)
        {
            var requests = new List<string>();
            var camera = Camera(requests, config, text, video);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24r-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams,
                    new SubStreamParameters(streamType) { StreamFormat = VideoStreamFormats.MJPEG });
                var frames = new List<RawMJPEGFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((RawMJPEGFrame)args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (frames)
                {
                    var data = frames[1].UndecodedRefData;
                    Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) return requests.Take(2).ToArray();
            }
            finally
            {
                camera.Stop();
            }
        }

        // An MJPEG alternative stream of a D-Link camera: the second profile, named MJPEG, is taken from the camera's list
        // (its relative path given a leading slash) and its multipart stream comes out picture by picture.
        [Fact]
        public void DLinkFrameProviderOpensTheProfileOfItsFormatAndDeliversItsPictures()
        {
            Assert.Equal(new[] { "GET /config/stream_info.cgi HTTP/1.1", "GET /video1.mjpg HTTP/1.1" },
                Play("DLinkFrameProvider", StreamTypes.Alternative, "/config/stream_info.cgi",
                    "vprofilenum=2\nvprofile1=H.264\nvprofileurl1=video1.sdp\nvprofile2=MJPEG\nvprofileurl2=video1.mjpg\n", "GET /video1.mjpg HTTP/1.1"));
        }

        // IpCamStream: a main stream asks /ipcam/stream.cgi for profile 1 with the sound off.
        [Fact]
        public void IpCamStreamAsksProfileOneForTheMainStream()
        {
            Assert.Equal("GET /ipcam/stream.cgi?nowprofileid=1&audiostream=0 HTTP/1.1",
                Play("IpCamStream", StreamTypes.Main, "/config/stream_info.cgi", "vprofile1=MJPEG\nvprofileurl1=video1.mjpg\n",
                    "GET /ipcam/stream.cgi?nowprofileid=1&audiostream=0 HTTP/1.1")[1]);
        }

        // CameraStreamSource: the MJPEG main stream's path is the camera's network_http_s0_accessname.
        [Fact]
        public void CameraStreamSourceOpensTheHttpAccessNameOfTheMainStream()
        {
            Assert.Equal(new[] { "GET /cgi-bin/admin/getparam.cgi?videoin&network HTTP/1.1", "GET /video.mjpg HTTP/1.1" },
                Play("CameraStreamSource", StreamTypes.Main, "/cgi-bin/admin/getparam.cgi?videoin&network",
                    "network_http_s0_accessname='video.mjpg'\nnetwork_rtsp_s0_accessname='live.sdp'\n", "GET /video.mjpg HTTP/1.1"));
        }
    }
}
