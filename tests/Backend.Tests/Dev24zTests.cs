using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Basic.Device.Storage.Archive;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part dev24z (issues 24, 29-31, session 20): the ONVIF plug-in's recording information provider (006's
    // ArchiveFragmentSource.cs, renamed OnvifArchiveFragmentSource) on its device client ArchiveWatcher, against
    // Dev24vTests' stand-in ONVIF camera (127.0.0.1, port 0) with a search and a replay service.
    [Collection("LogFacade.LogManager")]
    public class Dev24zTests
    {
        private const string Search = "http://www.onvif.org/ver10/search/wsdl";

        private static string Event(string time, string recording) =>
            "<tt:Result><tt:RecordingToken>rec1</tt:RecordingToken><tt:TrackToken>v1</tt:TrackToken><tt:Time>" + time + "</tt:Time>"
            + "<tt:Event><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">tns1:RecordingHistory/Recording/State</wsnt:Topic>"
            + "<wsnt:Message><tt:Message UtcTime=\"" + time + "\"><tt:Source><tt:SimpleItem Name=\"RecordingToken\" Value=\"rec1\"/></tt:Source>"
            + "<tt:Data><tt:SimpleItem Name=\"IsRecording\" Value=\"" + recording + "\"/></tt:Data></tt:Message></wsnt:Message></tt:Event></tt:Result>";

        // The recording's span (00:00-12:00) bounds the events' sessions: IsRecording true at 01:00, false at 01:30 and
        // true at 02:00 (never stopped) give 01:00-01:30 and 02:00-12:00, each played from the recording's replay URI
        // (asked once), its path and the URI's port.
        [Fact]
        public void OnvifArchiveFragmentsPairTheCamerasRecordingEventsAndPlayFromTheReplayUri()
        {
            var answers = new Dictionary<string, string>(Dev24vTests.Answers)
            {
                ["GetCapabilities"] = "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr>"
                    + "</tt:Media><tt:Extension><tt:Search><tt:XAddr>{0}/onvif/search</tt:XAddr><tt:MetadataSearch>false</tt:MetadataSearch></tt:Search>"
                    + "<tt:Replay><tt:XAddr>{0}/onvif/replay</tt:XAddr></tt:Replay></tt:Extension></Capabilities></GetCapabilitiesResponse>",
                ["FindRecordings"] = "<FindRecordingsResponse xmlns=\"" + Search + "\"><SearchToken>s1</SearchToken></FindRecordingsResponse>",
                ["GetRecordingSearchResults"] = "<GetRecordingSearchResultsResponse xmlns=\"" + Search + "\"><ResultList><tt:SearchState>Completed</tt:SearchState>"
                    + "<tt:RecordingInformation><tt:RecordingToken>rec1</tt:RecordingToken><tt:EarliestRecording>2024-05-06T00:00:00Z</tt:EarliestRecording>"
                    + "<tt:LatestRecording>2024-05-06T12:00:00Z</tt:LatestRecording></tt:RecordingInformation></ResultList></GetRecordingSearchResultsResponse>",
                ["FindEvents"] = "<FindEventsResponse xmlns=\"" + Search + "\"><SearchToken>s2</SearchToken></FindEventsResponse>",
                ["GetEventSearchResults"] = "<GetEventSearchResultsResponse xmlns=\"" + Search + "\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\"><ResultList>"
                    + "<tt:SearchState>Completed</tt:SearchState>" + Event("2024-05-06T01:30:00Z", "false") + Event("2024-05-06T01:00:00Z", "true")
                    + Event("2024-05-06T02:00:00Z", "true") + "</ResultList></GetEventSearchResultsResponse>",
                ["GetReplayUri"] = "<GetReplayUriResponse xmlns=\"http://www.onvif.org/ver10/replay/wsdl\"><Uri>rtsp://192.168.0.13:8554/onvif/replay/rec1</Uri></GetReplayUriResponse>",
            };
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, answers, 0);
            try
            {
                // The archive client takes the ONVIF port (key 80) as the channel's port setting gives it.
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false,
                    false, false, new Dictionary<int, ExternalNetworkPortInfo> { [80] = new ExternalNetworkPortInfo(port, true) }, null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 } };
                var source = (IArchiveProvider)Activator.CreateInstance(typeof(Gardalor.IpDevices.Registration.CameraService).Assembly.GetType("OnvifArchiveFragmentSource", true), conParams, subParams);

                var fragments = source.GetArchiveFragments(new DateTime(2024, 5, 6, 0, 0, 0, DateTimeKind.Utc), new DateTime(2024, 5, 7, 0, 0, 0, DateTimeKind.Utc));

                Assert.Equal(new[] { "01:00-01:30", "02:00-12:00" }, fragments.Select(f => f.StartTime.ToUniversalTime().ToString("HH:mm") + "-" + f.EndTime.ToUniversalTime().ToString("HH:mm")));
                Assert.All(fragments.Cast<ArchiveFragmentWithMediaPathAndPort>(), f => Assert.Equal("/onvif/replay/rec1 8554", f.MediaPath + " " + f.RtspPort));
                var replay = Assert.Single(requests, r => r.StartsWith("GetReplayUri "));
                Assert.Contains(">RTP-Unicast<", replay);
                Assert.Contains(">rec1<", replay);
                Assert.Contains(requests, r => r.StartsWith("FindEvents ") && r.Contains(">true</") && r.Contains("2024-05-06T00:00:00"));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
