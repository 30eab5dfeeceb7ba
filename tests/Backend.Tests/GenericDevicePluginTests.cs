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
    // The generic device plug-ins of 006 (RTSP/RTP by address, HTTP (MJPEG) device), registered by the server's plug-in
    // host, and their drivers against stand-in cameras on 127.0.0.1, a channel of each type started as the server's
    // channel starts it.
    public class GenericDevicePluginTests
    {
        // A channel of the generic RTSP/RTP type (006 RtspRtpPlugin, registered by the server's plug-in host) streams
        // through AddressRtspFrameProvider from the address the user entered (host:port/path, options after '%'): it
        // asks for that path on that port and delivers the camera's H.264; with no options RTSP over HTTP goes first
        // (the stand-in closes it) and RTSP over TCP follows, with --rt RTSP over TCP goes first.
        [Theory]
        [InlineData("")]
        [InlineData("%--rt")]
        public void RtspRtpChannelAsksForTheAddressesPathAndStreamsItsH264(string options)
        {
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(DevicePluginChannelTests.H264Sdp, DevicePluginChannelTests.H264KeyFrame, requests);
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            try
            {
                var frames = DevicePluginChannelTests.DriverStream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("3C3CB287-3365-452c-ACF3-9758CECABF4B"),
                    Ip = "127.0.0.1:" + port + "/some/path" + options, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                }, ChannelStreamTypes.Primary, typeof(AddressRtspFrameProvider), requests);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + port + "/some/path RTSP/1.0", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // HTTP/MJPEG: the "HTTP (MJPEG) device" type (MacroscopPlugin28) reads the page its channel's address names, and
        // its pictures (content type image/...) come to the server as the main stream's JPEG frames.
        [Fact]
        public void HttpMjpegDeviceChannelStreamsThePicturesOfThePageItsAddressNames()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = StandInCameras.MjpegCamera(jpeg, requests);
            try
            {
                var frames = DevicePluginChannelTests.Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("47B2C08D-6D65-4302-A882-58D18720701D"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port + "/video/live.mjpg", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                }, typeof(MjpegStream6), () => { lock (requests) return string.Join("|", requests); });
                lock (frames)
                {
                    var data = frames[0].Frame.UndecodedRefData;
                    Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /video/live.mjpg ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
