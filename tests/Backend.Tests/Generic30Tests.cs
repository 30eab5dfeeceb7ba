using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class Generic30Tests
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
            var camera = DevicePluginChannelTests.RtspCamera(MideDorPartPZTests.H264Sdp, MideDorPartPZTests.H264KeyFrame, requests);
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            try
            {
                var frames = MideDorPartPZTests.Stream(new SecChannel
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
    }
}
