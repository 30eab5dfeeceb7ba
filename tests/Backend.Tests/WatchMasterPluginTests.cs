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
    // The DRS WatchMaster camera's RTSP port resolver (RtspPortResolver3, 006_MideDor/src) against a stand-in camera web
    // server on 127.0.0.1 (UniviewPluginTests' HttpCamera).
    public class WatchMasterPluginTests
    {
        [Fact]
        public void DrsPortResolver_LogsInAndReadsThePortOfTheStreamsFormatWithTheSessionCookie()
        {
            var requests = new List<string>();
            var http = UniviewPluginTests.HttpCamera(new Dictionary<string, string>
            {
                { "/cgi/drsLogin", "<config><rtspPort>8554</rtspPort><rtspPort2>8555</rtspPort2></config>" },
            }, requests, "Set-cookie: session=4711;\r\n");
            try
            {
                var conParams = UniviewPluginTests.HttpCameraParams(http);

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
            var http = UniviewPluginTests.HttpCamera(new Dictionary<string, string> { { "/cgi/drsLogin", "error: not auth" } }, new List<string>(),
                "Set-cookie: session=0;\r\n");
            try
            {
                Assert.Throws<Gardalor.IpDevices.Exceptions.UnauthorizedException>(() => RtspPortResolver3.GetRtspPort(UniviewPluginTests.HttpCameraParams(http),
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }));
            }
            finally
            {
                http.Stop();
            }
        }
    }
}
