using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.Analysts.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug30, session 21): drivers of the ISAPI registrar's closure (006 CameraRegistrar.2.cs,
    // still out): the PSIA/ISAPI device client of its archive (PsiaDeviceClient.cs) and the ITC plate detector of its
    // plate analyst (PlateRecognitionProvider.cs with UzisProtocol.cs's AlertParser), against stand-in cameras on 127.0.0.1.
    public class DevPlug30Tests
    {
        [Fact]
        public void PsiaDeviceClientSearchesAnOldFirmwareInItsTimeZoneAndKeepsTheFragmentsPlaybackPath()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line =>
                line.StartsWith("GET /PSIA/System/deviceInfo ") ? "<DeviceInfo><firmwareVersion>V5.3.0</firmwareVersion></DeviceInfo>"
                : line.StartsWith("GET /PSIA/System/time/timeZone ") ? "<TimeZone>CST-8:00:00</TimeZone>"
                : "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>OK</responseStatusStrg><matchList><searchMatchItem>" +
                  "<timeSpan><startTime>2026-12-01T10:00:00Z</startTime><endTime>2026-12-01T10:30:00Z</endTime></timeSpan>" +
                  "<mediaSegmentDescriptor><playbackURI>rtsp://127.0.0.1/PSIA/Streaming/tracks/101?starttime=20261201T100000Z&amp;" +
                  "endtime=20261201T103000Z</playbackURI></mediaSegmentDescriptor></searchMatchItem></matchList></CMSearchResult>"))
            {
                var client = new PsiaDeviceClient(camera.Connection());
                var track = new ServiceEndpoint2("101", "127.0.0.1", "/PSIA/Streaming/tracks/101", 554);

                var fragments = client.SearchArchiveFragments(track,
                    new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc));

                // Firmware before 5.4 keeps its times in its own zone (CST-8 = UTC+8): asked and answered in it.
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 12, 1, 2, 0, 0, DateTimeKind.Utc), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 12, 1, 2, 30, 0, DateTimeKind.Utc), fragment.EndTime);
                Assert.Equal("/PSIA/Streaming/tracks/101?starttime=20261201T100000Z&endtime=20261201T103000Z",
                    fragment.GetMediaPath(fragment.StartTime, fragment.EndTime));
                lock (camera.Requests)
                {
                    string search = Assert.Single(camera.Requests, r => r.StartsWith("POST /PSIA/ContentMgmt/search HTTP/1.1"));
                    Assert.Contains("<trackID>101</trackID>", search);
                    Assert.Contains("<startTime>2026-12-01T08:00:00Z</startTime>", search);
                    Assert.Contains("<endTime>2026-12-02T08:00:00Z</endTime>", search);
                }
            }
        }
    
        [Fact]
        public void IsapiPlateDetectorRaisesTheUploadedAlertsPlateWithItsPictureInTheCamerasTimeZone()
        {
            byte[] picture = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            string alert = "<EventNotificationAlert version=\"2.0\"><eventType>ANPR</eventType><ANPR><licensePlate>A123BC77</licensePlate>" +
                           "<line>2</line><confidenceLevel>97</confidenceLevel><illegalInfo><illegalCode>0</illegalCode></illegalInfo><detectDir>1</detectDir>" +
                           "<vehicleType>vehicle</vehicleType><alarmDataType>0</alarmDataType>" +
                           "<vehicleInfo><color>white</color><speed>54</speed></vehicleInfo></ANPR><absTime>20261201103000123</absTime></EventNotificationAlert>";
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var camera = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new List<byte>();
                            while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Add((byte)b);
                            }
                            string request = Encoding.ASCII.GetString(head.ToArray());
                            lock (requests) requests.Add(request);
                            var reply = new List<byte>();
                            if (request.StartsWith("GET /ISAPI/System/time "))
                            {
                                string time = "<Time><timeMode>NTP</timeMode><timeZone>CST-3:00:00</timeZone></Time>";
                                reply.AddRange(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + time.Length + "\r\nConnection: close\r\n\r\n" + time));
                            }
                            else
                            {
                                // The picture upload: the camera's multipart answer, the picture before its alert, then the end.
                                reply.AddRange(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/form-data; boundary=MIME_boundary\r\n\r\n" +
                                    "--MIME_boundary\r\nContent-Type: image/jpeg\r\n\r\n"));
                                reply.AddRange(picture);
                                reply.AddRange(Encoding.ASCII.GetBytes("\r\n--MIME_boundary\r\nContent-Type: application/xml\r\n\r\n" + alert + "\r\n"));
                            }
                            stream.Write(reply.ToArray(), 0, reply.Count);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true };
            camera.Start();
            try
            {
                var connection = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                // The plate's colour, type and violation texts are translated as the server's host sets it up (BasicPlugin).
                typeof(LocalizationHelper).GetMethod("Initialize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .Invoke(null, new object[] { Localization.LocalizationManager.Instance });
                // The detector is internal to the library: reached through its type.
                Type type = typeof(PsiaDeviceClient).Assembly.GetType("PlateRecognitionProvider", true);
                object detector = Activator.CreateInstance(type, connection, new NetworkCredential("admin", "secret"));
                var plates = new List<RawEvent>();
                type.GetEvent("PlateFound").AddEventHandler(detector, new Action<RawEvent>(plates.Add));

                Assert.True((bool)type.GetMethod("Initialize").Invoke(detector, null));
                type.GetMethod("ProcessPlates").Invoke(detector, new object[] { CancellationToken.None });
                type.GetMethod("Stop").Invoke(detector, null);

                var plate = Assert.IsType<CameraBuiltInPlateRecognitionEvent>(Assert.Single(plates));
                Assert.Equal("A123BC77", plate.PlateText);
                Assert.Equal("Upward", plate.Direction);
                Assert.Equal(2, plate.LaneNumber);
                Assert.Equal(54, plate.Speed);
                Assert.Equal(97, plate.RecognitionConfidenceLevel);
                Assert.Equal(picture, plate.PlateImage);
                // The camera's absTime is its own time (CST-3 = UTC+3).
                Assert.Equal(new DateTime(2026, 12, 1, 7, 30, 0, 123, DateTimeKind.Utc), plate.EventTime);
                lock (requests)
                    Assert.StartsWith("PUT /ISAPI/ITC/uploadPic HTTP/1.1", requests.Last());
            }
            finally
            {
                listener.Stop();
                Assert.True(camera.Join(10000));
            }
        }
    }
}
