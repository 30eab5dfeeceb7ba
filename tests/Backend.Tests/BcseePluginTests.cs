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
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The BCSEE camera plug-in (one of 006's top-level files), loaded by the server's plug-in host: a PTZ channel of
    // its type made through the registry, its PTZ controller posting to a stand-in camera's web forms on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class BcseePluginTests
    {
        // PTZ over the camera's web forms: a PTZ channel of the BCSEE type gets the plug-in's FormPtzController from its
        // camera service, which posts each command's code (a move right 2, zoom in 13, stop 0) to /form/PTZSet and a
        // preset's number to /form/presetSet on the channel's address.
        [Fact]
        public void BcseeChannelsPtzPostsTheCamerasFormCommands()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var posts = new List<string>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = DevicePluginChannelTests.ReadRequest(stream);
                            var body = new byte[int.Parse(Regex.Match(head, @"Content-Length: (\d+)", RegexOptions.IgnoreCase).Groups[1].Value)];
                            for (int read = 0; read < body.Length; )
                                read += stream.Read(body, read, body.Length - read);
                            lock (posts) posts.Add(head.Split(' ')[0] + " " + head.Split(' ')[1] + " " + Encoding.ASCII.GetString(body));
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            try
            {
                var cameraService = DevicePluginChannelTests.Channel(new Guid("70D55B5C-EF96-4B78-AC49-961F27D02F13"), VideoStreamFormats.H264,
                    new Dictionary<int, int>(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, true);
                var ptz = cameraService.GetPtzController();
                Assert.Equal("FormPtzController", ptz.GetType().Name);
                ptz.ContiniousMove(5, 0);
                ptz.ContiniousZoomIn(3);
                ptz.Stop();
                ptz.SetPresetPosition(3);
                lock (posts)
                {
                    Assert.Equal(4, posts.Count);
                    Assert.Matches(@"^POST /form/PTZSet command=2&panSpeed=\d&tiltSpeed=\d&focusSpeed=0&zoomSpeed=0$", posts[0]);
                    Assert.Equal("POST /form/PTZSet command=13&panSpeed=0&tiltSpeed=0&focusSpeed=0&zoomSpeed=0", posts[1]);
                    Assert.Equal("POST /form/PTZSet command=0&panSpeed=0&tiltSpeed=0&focusSpeed=0&zoomSpeed=0", posts[2]);
                    Assert.Equal("POST /form/presetSet flag=4&existFlag=1&presetNum=3", posts[3]);
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
