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
    // ArchiveFragmentSource.cs, renamed OnvifArchiveFragmentSource) on its device client ArchiveWatcher, its capability
    // probe (OnvifCapabilityProbe) and its stream names provider on the profile T client, against Dev24vTests' stand-in ONVIF camera (127.0.0.1, port 0).
    [Collection("LogFacade.LogManager")]
    public class Dev24zTests
    {
        private const string Search = "http://www.onvif.org/ver10/search/wsdl";

        private const string Media = "http://www.onvif.org/ver10/media/wsdl";

        private static string Encoder(string token, string encoding, int width, int height) =>
            "<Configurations token=\"" + token + "\"><tt:Name>" + token + "</tt:Name><tt:UseCount>1</tt:UseCount><tt:Encoding>" + encoding + "</tt:Encoding>"
            + "<tt:Resolution><tt:Width>" + width + "</tt:Width><tt:Height>" + height + "</tt:Height></tt:Resolution><tt:Quality>5</tt:Quality></Configurations>";

        private static string Resolution(int width, int height) =>
            "<tt:ResolutionsAvailable><tt:Width>" + width + "</tt:Width><tt:Height>" + height + "</tt:Height></tt:ResolutionsAvailable>";

        private static string Range(string name, int min, int max) => "<tt:" + name + "><tt:Min>" + min + "</tt:Min><tt:Max>" + max + "</tt:Max></tt:" + name + ">";

        // The probe the plug-in registers for a channel's added capabilities: the H.264 encoder of profile p1 has its
        // options read with p1, the JPEG encoder no profile holds is first added to the last profile; each encoder takes
        // only the options of the codec its token names (both answers carry JPEG and H.264 options); two configurations of
        // one video source make one channel; an audio source and a PTZ configuration give sound and PTZ.
        [Fact]
        public void OnvifCapabilityProbeReadsEachEncodersOptionsOfTheCodecItsTokenNames()
        {
            var answers = new Dictionary<string, string>(Dev24vTests.Answers)
            {
                ["GetCapabilities"] = "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr>"
                    + "</tt:Media><tt:PTZ><tt:XAddr>{0}/onvif/ptz</tt:XAddr></tt:PTZ></Capabilities></GetCapabilitiesResponse>",
                ["GetProfiles"] = "<GetProfilesResponse xmlns=\"" + Media + "\"><Profiles token=\"p1\"><tt:Name>main</tt:Name>"
                    + Encoder("H264_1", "H264", 1920, 1080).Replace("Configurations", "tt:VideoEncoderConfiguration") + "</Profiles></GetProfilesResponse>",
                ["GetVideoEncoderConfigurations"] = "<GetVideoEncoderConfigurationsResponse xmlns=\"" + Media + "\">" + Encoder("H264_1", "H264", 1920, 1080)
                    + Encoder("JPEG_1", "JPEG", 640, 480) + "</GetVideoEncoderConfigurationsResponse>",
                ["AddVideoEncoderConfiguration"] = "<AddVideoEncoderConfigurationResponse xmlns=\"" + Media + "\"/>",
                ["GetVideoEncoderConfigurationOptions"] = "<GetVideoEncoderConfigurationOptionsResponse xmlns=\"" + Media + "\"><Options><tt:QualityRange><tt:Min>1</tt:Min>"
                    + "<tt:Max>10</tt:Max></tt:QualityRange><tt:JPEG>" + Resolution(640, 480) + Range("FrameRateRange", 1, 15) + "</tt:JPEG><tt:H264>" + Resolution(1920, 1080)
                    + Resolution(1280, 720) + Range("GovLengthRange", 1, 100) + Range("FrameRateRange", 1, 30) + "</tt:H264></Options></GetVideoEncoderConfigurationOptionsResponse>",
                ["GetVideoSourceConfigurations"] = "<GetVideoSourceConfigurationsResponse xmlns=\"" + Media + "\"><Configurations token=\"vsc1\"><tt:Name>a</tt:Name>"
                    + "<tt:UseCount>1</tt:UseCount><tt:SourceToken>vs1</tt:SourceToken></Configurations><Configurations token=\"vsc2\"><tt:Name>b</tt:Name><tt:UseCount>1</tt:UseCount>"
                    + "<tt:SourceToken>vs1</tt:SourceToken></Configurations></GetVideoSourceConfigurationsResponse>",
                ["GetAudioSourceConfigurations"] = "<GetAudioSourceConfigurationsResponse xmlns=\"" + Media + "\"><Configurations token=\"asc1\"><tt:Name>a</tt:Name>"
                    + "<tt:UseCount>1</tt:UseCount><tt:SourceToken>as1</tt:SourceToken></Configurations></GetAudioSourceConfigurationsResponse>",
                ["GetConfigurations"] = "<GetConfigurationsResponse xmlns=\"http://www.onvif.org/ver20/ptz/wsdl\"><PTZConfiguration token=\"ptz1\"><tt:Name>ptz</tt:Name>"
                    + "</PTZConfiguration></GetConfigurationsResponse>",
            };
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, answers, 0);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var probe = typeof(Gardalor.IpDevices.Registration.CameraService).Assembly.GetType("OnvifCapabilityProbe", true).GetMethod("Get");

                var caps = (OnvifDeviceCapabilities)probe.Invoke(null, new object[] { conParams });

                Func<OnvifVideoConfiguration, string> text = c => string.Join(";", c.VideoEncoderResolutionsMap.Select(e => e.Key + "=" + string.Join(",",
                    e.Value.Select(r => r.Wdith + "x" + r.Height)))) + " fps " + c.FrameRateRange?.Min + "-" + c.FrameRateRange?.Max + " gov " + c.GovLengthRange?.Min + "-" + c.GovLengthRange?.Max;
                Assert.Equal("H264_1=1920x1080,1280x720 fps 1-30 gov 1-100", text(caps.H264Configuration));
                Assert.Equal("JPEG_1=640x480 fps 1-15 gov -", text(caps.MjpegConfiguration));
                Assert.Null(caps.Mpeg4Configuration);
                Assert.Equal(1, caps.ChannelsCount);
                Assert.True(caps.AlternativeStreamInMultiChannelMode && caps.SupportsAudio && caps.SupportPtz);
                var add = Assert.Single(requests, r => r.StartsWith("AddVideoEncoderConfiguration "));
                Assert.Contains(">p1<", add);
                Assert.Contains(">JPEG_1<", add);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The plug-in's stream names provider (DeviceCapabilitiesProvider.2.cs), asked with no stream type, asks the H.265
        // main stream's profiles over the profile T client (OnvifProfileConfigurator, chosen by the static selector of
        // OnvifClientFactory.cs): the camera's clock, capabilities and services (the Media2 address), then the Media2
        // profiles, whose names are the streams'.
        [Fact]
        public void OnvifH265StreamNamesAreTheCamerasMedia2ProfileNames()
        {
            var answers = new Dictionary<string, string>(Dev24vTests.Answers)
            {
                ["GetServices"] = "<GetServicesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Service><Namespace>http://www.onvif.org/ver20/media/wsdl"
                    + "</Namespace><XAddr>{0}/onvif/media2</XAddr></Service></GetServicesResponse>",
                ["GetProfiles"] = "<GetProfilesResponse xmlns=\"http://www.onvif.org/ver20/media/wsdl\"><Profiles token=\"m1\"><Name>main265</Name></Profiles>"
                    + "<Profiles token=\"m2\"><Name>sub265</Name></Profiles></GetProfilesResponse>",
            };
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, answers, 0);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false,
                    false, false, new Dictionary<int, ExternalNetworkPortInfo> { [80] = new ExternalNetworkPortInfo(port, true) }, null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H265 } };
                var provider = (NetworkDeviceBase)Activator.CreateInstance(typeof(NetworkDeviceBase).Assembly.GetType("DeviceCapabilitiesProvider", true), conParams, subParams);

                var capabilities = provider.EndGetCapabilities(provider.BeginGetCapabilities(null, null));

                Assert.Equal(new[] { "main265", "sub265" }, capabilities.StreamNames);
                Assert.Equal(new[] { "GetSystemDateAndTime", "GetCapabilities", "GetServices", "GetProfiles" }, requests.Select(r => r.Split(' ')[0]));
                Assert.Contains("<GetProfiles xmlns=\"http://www.onvif.org/ver20/media/wsdl\"", requests[3]);
            }
            finally
            {
                camera.Stop();
            }
        }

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
