using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The NOVIcam plug-in (006 NoviCamPlugin.cs, 832E1BEF-...) and the NoviCam drivers, against stand-in cameras on
    // 127.0.0.1. The plug-in loaded by the server's plug-in host; a channel of its "Pro xxxx" type made through the
    // registry as the server makes it, against PsiaPluginTests' stand-ins (the web camera of
    // DigitalOutputsControllerTests, the RTSP camera of DevicePluginChannelTests). The IP-series channel (34EBCA38-...)
    // made through the registry starts its MdStream slot, NoviCAM_DetectionSubStream: the camera's RTSP stream of
    // DevicePluginChannelTests' stand-in camera, as AksiliumPluginTests starts its Caldabex sister. The archive source
    // in the camera's time zone, the DVRIP-Web login's password key, and the stream ids request on its
    // frame-provider base (NetworkDeviceBase).
    [Collection("LogFacade.LogManager")]
    public class NoviCamPluginTests
    {
        // A stand-in camera on 127.0.0.1 answering each request by its path (one request a connection).
        private static TcpListener Camera(Func<string, string> answerFor, List<string> requests)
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
                            var request = new byte[4096];
                            int read = stream.Read(request, 0, request.Length);
                            string text = Encoding.ASCII.GetString(request, 0, read);
                            lock (requests) requests.Add(text);
                            string body = answerFor(text);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/json\r\nConnection: close\r\nContent-Length: " +
                                body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // TimeZoneArchiveSource (the archive provider of the NoviCam plug-in) with ArchiveHelper: the UTC window is asked
        // for in the camera's zone ("TimeZone": -300 is UTC-3) and the records found come back in UTC.
        [Fact]
        public void TimeZoneArchiveSourceListsTheCamerasRecordsInUtc()
        {
            var requests = new List<string>();
            var camera = Camera(request => request.Contains("/TimePrivate")
                ? "{\"Response\":{\"Data\":{\"TimeZone\":\t-300}}}"
                : "{\"Response\":{\"Data\":{\"RecordInfo\":[{\"Begin\":{\"Year\":2024,\"Month\":5,\"MonthDay\":1,\"Hour\":9,\"Minute\":10,\"Second\":0}," +
                  "\"End\":{\"Year\":2024,\"Month\":5,\"MonthDay\":1,\"Hour\":9,\"Minute\":20,\"Second\":30}}]}}}", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var fragments = new TimeZoneArchiveSource(conParams).GetArchiveFragments(
                    new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc), new DateTime(2024, 5, 1, 13, 0, 0, DateTimeKind.Utc));
                Assert.Single(fragments);
                Assert.Equal(new DateTime(2024, 5, 1, 12, 10, 0), fragments[0].StartTime);
                Assert.Equal(new DateTime(2024, 5, 1, 12, 20, 30), fragments[0].EndTime);
                lock (requests)
                {
                    Assert.StartsWith("GET /LAPI/V1.0/System/TimePrivate ", requests[0]);
                    Assert.Contains("Begin=2024/05/01%2009:00:00&End=2024/05/01%2010:00:00", requests[1].Split(new[] { "\r\n" }, StringSplitOptions.None)[0]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void DvripLoginPasswordIsTheEightCharacterMd5Key()
        {
            // The DVRIP-Web login (MideDor.6's Login, "EncryptType": "MD5") sends the password as eight characters made from
            // the MD5 of the password, two bytes a character; an empty password gives the well-known "tlJwpbo6".
            Assert.Equal("tlJwpbo6", AlphanumericKeyGenerator.ConvertHexToAlphanumericKey(""));
        }

        private static readonly Guid ProXxxx = new Guid("D2EE4A92-9974-4835-BD6A-009A9703C59C");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The plug-in's four types (the HiSilicon one through AkTechnologyPlugin's registration), the Pro Nxxxx type's
        // camera archive, and the Pro xxxx channel's main stream: the RTSP path and port from the camera's ISAPI streaming
        // channel list, the key frame handed to the server.
        [Fact]
        public void PluginHostRegistersTheNoviCamTypesWhoseProChannelStreamsTheCamerasH264()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "NOVIcam IP-series", "NOVIcam Pro Nxxxx", "NOVIcam Pro xxxx", "NOVIcam BASIC 3x, 5x (HiSilicon)" },
                new[] { "34EBCA38-B096-4539-91B6-EC05B9FB5733", "8811E4C3-D76D-414C-AA92-19D0BD72AD3E", "D2EE4A92-9974-4835-BD6A-009A9703C59C", "4DA82E61-383C-451A-8F25-F14FA4D63DBA" }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
            Assert.Equal(DeviceStorageType.OnDevice, registry.DevTypes[new Guid("8811E4C3-D76D-414C-AA92-19D0BD72AD3E")].StorageType);
            Assert.True(new HashSet<VideoStreamFormats> { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.Mjpeg }
                .SetEquals(registry.RtfrReferences[ProXxxx].Keys));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<StreamingChannelList xmlns=\"http://www.isapi.org/ver20/XMLSchema\"><StreamingChannel><id>101</id>" +
                "<Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "novicam", DevTypeId = ProXxxx, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<SoundSubStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/ISAPI/Streaming/channels/101 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // A camera's HTTP page on loopback that answers one request with the JSON body given.
        private static TcpListener HttpPage(string body, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var request = new byte[4096];
                        int read = stream.Read(request, 0, request.Length);
                        lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read));
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/json\r\nContent-Length: " +
                            body.Length + "\r\n\r\n" + body);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // AsyncStreamIdsRequest.cs (MetadataProviderBase = the capability providers' base NetworkDeviceBase): the
        // capabilities asked asynchronously are the stream ids of the camera's LAPI encoder list.
        [Fact]
        public void AsyncStreamIdsRequestGivesTheStreamIdsOfTheCamerasEncoderList()
        {
            var requests = new List<string>();
            var camera = HttpPage("{\"Response\":{\"Data\":{\"VideoEncoderCfg\":[{\"StreamID\":0,\"VideoStreamCfg\":{\"EncodeFmt\":6}},{\"StreamID\":5,\"VideoStreamCfg\":{\"EncodeFmt\":3}}]}}}", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                NetworkDeviceBase provider = new AsyncStreamIdsRequest(conParams);
                IAsyncResult pending = provider.BeginGetCapabilities(null, null);
                Assert.True(pending.AsyncWaitHandle.WaitOne(10000), "no answer");
                DeviceCapabilities capabilities = provider.EndGetCapabilities(pending);
                Assert.Equal("0,5", string.Join(",", capabilities.StreamNames));
                lock (requests) Assert.StartsWith("GET /LAPI/V1.0/Channel/0/Media/VideoEncode ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        private static readonly Guid IpSeries = new Guid("34EBCA38-B096-4539-91B6-EC05B9FB5733");

        [Fact]
        public void NoviCamIpSeriesDetectionStreamStartsUnderMdStream()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "novicam", DevTypeId = IpSeries, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                cameraService.StartStream(ChannelStreamTypes.MdStream);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MdStream);
                try
                {
                    Assert.IsType<MideDor.DevCon.NoviCAM.Models.Detection.NoviCAM_DetectionSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("PLAY")); }, 10000), string.Join("|", requests.ToArray()));
                    lock (requests)
                    {
                        Assert.Contains("/tcp_live/ch0_0 ", requests.First(r => r.StartsWith("DESCRIBE")));
                        Assert.Contains(requests, r => r.StartsWith("SETUP"));
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
