using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The GNS plug-in (GnsPlugin) loaded by the server's plug-in host: its types registered, and a C1201L channel made
    // through the registry as the server makes it, its main stream (the VDG HTTP stream VideoFormatStreamProvider)
    // against a stand-in web camera on 127.0.0.1; the C series' finder and keyed verificators on a reply; the B series'
    // UDP device finder (on 003's UdpDeviceFinderBase) against a stand-in camera on 127.0.0.1, on the finder's own
    // port, fixed by its code.
    [Collection("LogFacade.LogManager")]
    public class GnsPluginTests
    {
        private static readonly Guid C1201L = new Guid("DA10F5BC-91C7-43D8-AE6D-2771B75BA9F3");

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // The host registers the four GNS types; a C1201L channel's H.264 main stream reads the camera's
        // /GetStream.cgi?Video=0 and hands on the video packet as an H.264 key frame.
        [Fact]
        public void GnsC1201LChannelStreamsTheCamerasVdgStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "A series", "B series", "C1201L", "C3203LE" },
                registry.DevTypes.Values.Where(t => t.DevTypeBrandName == "GNS").Select(t => t.DevTypeModelName).OrderBy(n => n).ToArray());

            var requests = new List<string>();
            var packet = new byte[20 + AnnexB.Length];
            new byte[] { 51, 50, 57, 55 }.CopyTo(packet, 0);
            packet[5] = 1;
            packet[12] = (byte)((AnnexB.Length & 0x7F) << 1);
            AnnexB.CopyTo(packet, 20);
            var camera = StandInCameras.HttpCamera(path => packet, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "gns", DevTypeId = C1201L, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<VideoFormatStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests) Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The C1201L and C3203LE kits share the C-series finder, which keeps a reply's text under the key their keyed
        // verificators read: a C3203LE reply is claimed by the C3203LE's verificator and passed over by the C1201L's.
        [Fact]
        public void GnsCSeriesReplyIsClaimedOnlyByTheKitOfTheModelItNames()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var c1201L = types[C1201L].GetDiscoveryKit().Tools[0];
            var c3203Le = types[new Guid("8B9181F8-F395-468A-B363-3DB9483D0C2B")].GetDiscoveryKit().Tools[0];
            var finder = Assert.IsType<MideDor.DevCon.GNS.Discovery.GnsDeviceFinder>(c1201L.Key);
            var parse = finder.GetType().GetMethod("ParseResponse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var reply = new object[] { new IPEndPoint(IPAddress.Loopback, 30003), System.Text.Encoding.ASCII.GetBytes("name=GNS-C3203LE;ver=2.1") };
            var device = (Gardalor.IpDevices.Discovery.DeviceInformation)parse.Invoke(finder, reply);

            Assert.Equal("GNS", device.BrandName);
            Assert.Equal(Gardalor.IpDevices.Discovery.VerificationType.Skip, c1201L.Value.IdentifyDevice(device));
            Assert.Equal(Gardalor.IpDevices.Discovery.VerificationType.Allowed, c3203Le.Value.IdentifyDevice(device));
            Assert.Null(parse.Invoke(finder, new object[] { reply[0], System.Text.Encoding.ASCII.GetBytes("GNS-B12") }));
        }

        // GNS B-series finder (UdpDeviceDiscovery): sends nothing, listens on UDP 30003 for the cameras' announcements;
        // an announcement of another series is dropped, a B-series one is found with its model.
        [Fact]
        public void GnsFinderFindsOnlyBSeriesAnnouncements()
        {
            using (var camera = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var target = new IPEndPoint(IPAddress.Loopback, 30003);
                var found = ActiPluginTests.Search(ActiPluginTests.Finder("GnsBSeriesDeviceFinder"), () =>
                {
                    var stop = DateTime.UtcNow.AddSeconds(10);
                    new Thread(() =>
                    {
                        try
                        {
                            while (DateTime.UtcNow < stop)
                            {
                                foreach (var text in new[] { "model=GNS-C12", "model=GNS - B12 fw 1.0" })
                                {
                                    byte[] b = Encoding.ASCII.GetBytes(text);
                                    camera.Send(b, b.Length, target);
                                }
                                Thread.Sleep(200);
                            }
                        }
                        catch (Exception) { } // the test closed the camera
                    }) { IsBackground = true }.Start();
                });
                lock (found)
                    foreach (var device in found)
                    {
                        Assert.Equal("GNS", device.BrandName);
                        Assert.Equal("GNS - B12", device.ModelName);
                        Assert.Equal("127.0.0.1", device.IpAddress);
                    }
            }
        }
    }
}
