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
    // Issues 29-31 (part analyst28, session 28): the LTV plug-in's NVR-E series registered again through the first
    // commit's own registrar (006 NvrTypeRegistration.cs, in), loaded by the server's plug-in host, against the web
    // camera of MideDorPartHTests on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join28AnalystTests
    {
        // Its live video goes to the recorder's RTSP sub-stream, and its archive list comes from the device's time zone,
        // then SearchByTime on the channel, the fragment's start and its seconds element (not the RNE's attribute).
        [Fact]
        public void NvrESeriesListsTheArchiveItsTimeSearchFinds()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10);
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => line.StartsWith("GET /GetDateAndTime ")
                ? "<config xmlns=\"http://www.ipc.com/ver10\"><time><timeZone type=\"string\">GMT+00:00</timeZone></time></config>"
                : "<config xmlns=\"http://www.ipc.com/ver10\"><searchResult><item><starttime type=\"string\">" +
                  asked.ToString("yyyy-MM-dd HH:mm:ss") + "</starttime><seconds>600</seconds></item></searchResult></config>", webRequests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv-nvr-e", DevTypeId = new Guid("6AD9A618-FAF4-4E63-B55C-B03CDC1751DD"), ChannelNum = 2,
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var service = (Gardalor.IpDevices.Registration.CameraService)cameraService;
                Assert.Equal(typeof(NvrLiveSubStream), service.StreamClasses[ChannelStreamTypes.VideoLive]);

                var fragments = service.ArchiveProvider.GetArchiveFragments(asked.AddHours(-1), asked.AddHours(1));
                lock (webRequests) Assert.True(fragments.Count == 1, string.Join("|", webRequests));
                var fragment = fragments[0];
                Assert.Equal(asked, fragment.StartTime);
                Assert.Equal(asked.AddSeconds(600), fragment.EndTime);
                lock (webRequests)
                    Assert.Contains("<starttime type=\"string\">" + asked.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"),
                        webRequests.First(r => r.StartsWith("POST /SearchByTime/2 ")));
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
