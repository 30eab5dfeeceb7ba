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
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // The OMNY plug-in (MacroscopPlugin22, its own plug-in id) loaded by the server's plug-in host. An OMNY channel
    // made through the server's registry: its camera service (003 CameraStreamProvider) makes the driver of the archive
    // slot the server starts (PrimaryArchive, the one ArchiveMask hands the archive controller's play parameters), as
    // the driver's (ConnectionParameters, ArchiveSubStreamParameters) constructor asks. The device's time zone and
    // archive search over HTTP against stand-in cameras on 127.0.0.1; an OMNY PRO channel's inputs stream made through
    // the registry as the server makes it, OmnyDetectionSubStream reading a stand-in camera's Omny control port on
    // 127.0.0.1 (its key 8000 mapped to the stand-in's port) through OMNY_DigitalInputsHelper.
    [Collection("LogFacade.LogManager")]
    public class OmnyPluginTests
    {
        // OMNY's archive (with its ArchiveFragmentProvider7 fragments) is Gardalor.IpDevices.ArchivePlaybackStream3, not
        // the global live HTTP class of that name.
        [Fact]
        public void OmnyMakesTheFragmentArchiveDriverOnTheArchiveSlot()
        {
            Assert.IsType<Gardalor.IpDevices.ArchivePlaybackStream3>(SamsungPluginTests.MakeArchiveDriver("94575DB0-19EE-468B-B2D0-7CCE6B8988B9"));
        }

        [Fact]
        public void DeviceTimeZoneProviderReadsTheOmnyDevicesUtcOffsetWithBasicCredentials()
        {
            // The device writes its offset with the sign turned round: GMT-3 is UTC+3.
            var requests = new List<string>();
            Thread camera;
            var listener = HanwhaPluginTests.HttpCameraOnThread(path => "<systime><tz>GMT-3:30</tz></systime>", requests, out camera);
            try
            {
                var provider = Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("Gardalor.IpDevices.DeviceTimeZoneProvider", true),
                    DeviceStreamsTests.CameraAt("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), new CgiWebClient());
                var zone = (TimeZoneInfo)provider.GetType().GetMethod("GetTimeZone").Invoke(provider, null);
                Assert.Equal(new TimeSpan(3, 30, 0), zone.BaseUtcOffset);
                lock (requests)
                {
                    var request = Assert.Single(requests);
                    Assert.StartsWith("GET /action/get?subject=systime ", request);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), request);
                }
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void OmnyInputsHelperReadsThePortAndStateOfTheInnerAlarmEvent()
        {
            var signals = new List<string>();
            var helper = DLinkPluginTests.InputsHelper<byte[]>("MideDor.DevCon.OMNY.OmnyCam.IO.DigitalInputs.OMNY_DigitalInputsHelper", signals);
            helper.ProcessAlarmInData(Encoding.UTF8.GetBytes("event: inner/alarm/inport/2/1\r\n"));
            Assert.Equal(new[] { "2=1" }, signals);
        }

        private static ConnectionParameters Camera(string address)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-h-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        /// <summary>
        /// A stand-in HTTP camera on 127.0.0.1: reads each request with its body (one a connection) and answers
        /// with the body that <paramref name="answer"/> gives for the request line and body.
        /// </summary>
        private static TcpListener HttpCamera(Func<string, string, string> answer, List<string> requests, out Thread camera)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            camera = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            int length = 0;
                            foreach (var line in head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                    length = int.Parse(line.Substring(15).Trim());
                            var body = new byte[length];
                            for (int read = 0; read < length;)
                                read += stream.Read(body, read, length - read);
                            string request = head + Encoding.UTF8.GetString(body);
                            lock (requests) requests.Add(request);
                            string reply = answer(head.ToString().Split('\r')[0], Encoding.UTF8.GetString(body));
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n" + reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();
            return listener;
        }

        [Fact]
        public void OmnyArchiveSearchAsksEachDeviceDayAndGivesItsRecordingsInUtc()
        {
            // The device is at UTC+3 (it writes GMT-3); the asked range is 2 March 00:30 to 3 March 03:00 device time.
            var requests = new List<string>();
            Thread camera;
            var listener = HttpCamera((line, body) =>
            {
                if (line.StartsWith("GET /action/get?subject=systime "))
                    return "<systime><tz>GMT-3</tz></systime>";
                if (body.Contains("<date>20260302</date>"))
                    return "<response><recsearch><recorddesc><begin>3600</begin><end>7200</end></recorddesc></recsearch></response>";
                return ""; // nothing recorded on 3 March: an empty reply
            }, requests, out camera);
            try
            {
                var provider = new ArchiveFragmentProvider7(Camera("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
                var fragments = provider.GetArchiveFragments(new DateTime(2026, 3, 1, 21, 30, 0, DateTimeKind.Utc),
                    new DateTime(2026, 3, 3, 0, 0, 0, DateTimeKind.Utc));

                // 01:00-02:00 device time on 2 March is 22:00-23:00 UTC on 1 March; the empty day adds nothing.
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 3, 1, 22, 0, 0), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 3, 1, 23, 0, 0), fragment.EndTime);
                lock (requests)
                {
                    var searches = requests.FindAll(r => r.StartsWith("POST /action/stream?subject=recsearch "));
                    Assert.Equal(2, searches.Count);
                    Assert.Contains("<date>20260302</date>", searches[0]);
                    Assert.Contains("<date>20260303</date>", searches[1]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), searches[0]);
                }
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void OmnyProInputsStreamRaisesTheInputTheControlPortReports()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Contains(registry.Plugins, p => p is MacroscopPlugin22);
            Assert.Equal("OMNY PRO|OMNY BASE|OMNY NVR|OMNY PRO v1", string.Join("|", new[]
            {
                MacroscopPlugin22.c_OmnyProString, MacroscopPlugin22.BaseDeviceTypeGuid, MacroscopPlugin22.NvrDeviceTypeGuid,
                MacroscopPlugin22.ProV1DeviceTypeGuid
            }.Select(id => registry.DevTypes[new Guid(id)].DevTypeModelName)));
            var pro = new Guid(MacroscopPlugin22.c_OmnyProString);

            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            var accepted = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    var client = camera.AcceptTcpClient();
                    lock (accepted) accepted.Add(client);
                    var stream = client.GetStream();
                    var raised = Encoding.ASCII.GetBytes("INNER:ALARM:INPORT:1:1\r\n");
                    stream.Write(raised, 0, raised.Length);
                    Thread.Sleep(200);
                    var dropped = Encoding.ASCII.GetBytes("INNER:ALARM:INPORT:1:0\r\n");
                    stream.Write(dropped, 0, dropped.Length);
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "omny-pro", DevTypeId = pro, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>
                    {
                        { CommonPortNames.OmnyServicePort, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) }
                    }
                });
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (events) events.Add(input);
                };
                cameraService.StartStream(ChannelStreamTypes.IO);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
                try
                {
                    Assert.IsType<MideDor.DevCon.OMNY.OmnyCam.Detection.OmnyDetectionSubStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 0); }, 10000));
                    lock (events) Assert.Equal("2=1,2=0", string.Join(",", events.Select(e => e.InputNumber + "=" + e.Level)));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                camera.Stop();
                lock (accepted) accepted.ForEach(c => c.Close());
            }
        }
    }
}
