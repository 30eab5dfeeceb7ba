using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Basic.Device.Analysts.Tampering;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug78, session 23): the Milesight camera's built-in analysts (the closure of the out
    // MilesightPlugin.cs, 006 MideDor.2.cs and its analysts): the analysts' sub-stream polls a stand-in camera's alarm
    // statuses on 127.0.0.1 and reports the analysts the channel enabled; the person and face analysts' stream likewise.
    [Collection("LogFacade.LogManager")]
    public class DevPlug78Tests
    {
        private const string AlarmStatus = "/cgi-bin/operator/operator.cgi?action=get.all.alarmstatus&format=inf";

        // Only the enabled tampering analyst is polled: its status turning on is reported once as the camera's tampering,
        // the audio status beside it (its analyst not enabled) is not.
        [Fact]
        public void AnalystSubStreamReportsTheEnabledAnalystsAlarmOnce()
        {
            var requests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { AlarmStatus, "tamper_alarm_status=1\r\naudio_alarm_status=1\r\n" }
            }, requests);
            try
            {
                PluginFactory.GetDeviceRegistry(); // the plug-in host: the streams' log manager and memory
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                conParams.EnabledCameraBuiltInAnalystsSettings = new[] { new CameraBuiltInAnalystSettings { Id = AnalystGuids.TamperingAnalystId } };
                var driver = new CameraBuiltInAnalystSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<RawEvent>();
                driver.EventReceived += (sender, args) => { lock (events) events.Add(args.Event); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 2; }, 10000), string.Join("|", requests));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (events)
                {
                    var tampering = Assert.Single(events.OfType<CameraBuiltInTamperingEvent>());
                    Assert.Equal((int)TamperingType.Tampering, tampering.TamperingType);
                    Assert.Empty(events.OfType<Basic.Device.Analysts.AudioDetection.CameraBuiltInAudioDetectionEvent>());
                }
                lock (requests) Assert.Equal("GET " + AlarmStatus, requests[0]);
            }
            finally
            {
                web.Stop();
            }
        }

        // The person and face analysts' stream: face detection off in the camera's configuration, it only polls the alarm
        // statuses and reports the person detected once, never asking for the face's place.
        [Fact]
        public void BuiltInAnalystStreamReportsThePersonAndSkipsFacesTheCameraHasOff()
        {
            var requests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/operator/operator.cgi?action=get.face.configuration", "face_enable = '0'\r\n" },
                { AlarmStatus, "human_alarm_status=1\r\n" }
            }, requests);
            try
            {
                PluginFactory.GetDeviceRegistry();
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new BuiltInAnalystStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<RawEvent>();
                driver.EventReceived += (sender, args) => { lock (events) events.Add(args.Event); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 3; }, 10000), string.Join("|", requests));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (events) Assert.Single(events.OfType<Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInPersonDetectionEvent>());
                lock (requests)
                {
                    Assert.Equal("GET /cgi-bin/operator/operator.cgi?action=get.face.configuration", requests[0]);
                    Assert.All(requests.Skip(1), r => Assert.Equal("GET " + AlarmStatus, r));
                }
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
