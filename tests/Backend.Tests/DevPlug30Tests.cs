using System;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug30, session 21): the PSIA/ISAPI device client of the ISAPI registrar's archive
    // (006 PsiaDeviceClient.cs), against DevAF3Tests' stand-in camera on 127.0.0.1.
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
    }
}
