using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part cmp26a (issues 29-31, session 26): out files under a built class's name, compared; the ones doing other work
    // came in renamed. Here the Dynacolor EVC plug-in's event stream (CameraStreamProvider.cs, in as
    // CameraStreamProvider11, on OnvifLiveStream with its own ONVIF client options) against Dev24vTests' stand-in ONVIF
    // camera on 127.0.0.1 (port 0).
    [Collection("LogFacade.LogManager")]
    public class SameName26ATests
    {
        private static readonly Guid EvcDn = new Guid("E8A69892-EA34-4D82-A318-0D6DDE964813");

        // The EVC-DN type's Additional1 stream, made as its camera service names it: it asks the camera's ONVIF service
        // on the channel's port 80 entry even when that entry is not marked external (the address gives no port, so
        // the plain OnvifLiveStream would ask 127.0.0.1:80), subscribes at the events service and pulls at the
        // subscription (moved to that port) without the base's PT14S timeout.
        [Fact]
        public void DynacolorEventStreamPullsThroughTheChannelsOnvifPortEntry()
        {
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, Dev24vTests.MotionAnswers, 0);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), DevTypeId = EvcDn, Ip = "127.0.0.1", Login = "admin", Password = "admin",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 80, new ExternalNetworkPortInfo(port, false) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var conParams = chDef.ExtractConnectionParameters();
                var service = (CameraService)PluginFactory.GetDeviceRegistry().DevTypes[EvcDn].GetCameraService(conParams, new[] { chDef.MainStreamSettings });
                Type eventStream = service.StreamProviderTypes[ChannelStreamTypes.Additional1];
                Assert.Equal(typeof(CameraStreamProvider11), eventStream);

                IpDevicesCommon.SystemStarted = true;
                var driver = (CameraStreamBase)Activator.CreateInstance(eventStream, conParams, chDef.MainStreamSettings);
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("PullMessages ")); }, 15000),
                        string.Join("|", requests.Select(r => r.Split(' ')[0])));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests)
                {
                    Assert.Contains(requests, r => r.StartsWith("CreatePullPointSubscription "));
                    Assert.DoesNotContain("PT14S", requests.First(r => r.StartsWith("PullMessages ")));
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // ArchiveFragmentProvider.cs, in as ArchiveFragmentProvider18 (the archive provider on the 003 base over the built
        // ArchiveFragmentReader2): the recorder's fragment list through /cgi-bin/system?...V2_QUERYLS with the channel's
        // login, the next page asked from the count already read while the reply says MOREDATA.
        [Fact]
        public void ArchiveProviderPagesTheRecordersFragmentList()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => path.EndsWith(",0")
                ? "<Item StartUTC=\"1700000000\" StopUTC=\"1700000600\"/>\n<Item StartUTC=\"1700000700\" StopUTC=\"1700001300\"/>\nMOREDATA"
                : "<Item StartUTC=\"1700001400\" StopUTC=\"1700002000\"/>", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false,
                    false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var day = new DateTime(2023, 11, 14, 0, 0, 0, DateTimeKind.Utc);
                var fragments = new ArchiveFragmentProvider18(conParams).GetArchiveFragments(day, day.AddDays(1));

                Assert.Equal(new[] { 1700000000L, 1700000700L, 1700001400L }, fragments.Select(f => (long)(f.StartTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds));
                Assert.Equal(new DateTime(2023, 11, 14, 22, 46, 40, DateTimeKind.Utc), fragments[2].EndTime);
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.StartsWith("GET /cgi-bin/system?USER=admin&PWD=secret&V2_QUERYLS=1699920000,1700006400,RECORDING,0 ", requests[0]);
                    Assert.Contains(",RECORDING,2 ", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
