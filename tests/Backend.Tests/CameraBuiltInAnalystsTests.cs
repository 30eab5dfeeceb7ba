using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Basic.Device.Analysts.AccessControl;
using Basic.Device.Analysts.FlameDetection;
using Basic.Device.Analysts.InformationStrings;
using Basic.Device.Analysts.QueueMonitoring;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.ThermalAlarm;
using Basic.Device.Analysts.TrackingMetadata;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // Cameras' built-in analytics:
    // - 003's BasicPlugin, loaded by the server's plug-in host, registers all the camera built-in analytics' events;
    // - a camera analyst switched on in the channel's settings (CameraBuiltInAnalystSettingsJson, as 065's
    //   SecChannelSettingsAdapter writes it) comes into the channel's ConnectionParameters
    //   (SecChannel.ExtractConnectionParameters) and runs while the channel processes events:
    //   RealTimeCameraChannel.StartEventsProcessing starts it on the camera service
    //   (CameraStreamProvider.StartCameraBuiltInAnalyst), its event comes out with the service's stream events, and
    //   StopEventsProcessing stops it (the Melnonex IPC Firmware 2.800+ type against PanasonicPluginTests' stand-in
    //   camera on 127.0.0.1);
    // - the analyst streams and event simulators of 006_MideDor/src, made as the camera server makes a device's stream;
    // - the events read off a camera's ONVIF metadata stream (the metadata stream handler and the events' parser);
    // - the thermal camera's face capture entry (006_MideDor/src/FaceCapture.cs, FaceCaptureRecord.cs), read from the
    //   JSON the camera sends, where the flags come as text.
    [Collection("LogFacade.LogManager")]
    public class CameraBuiltInAnalystsTests
    {
        private static ConnectionParameters Params()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devGO-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:1", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // Runs the simulator's channel stream until `count` camera built-in analyst events came, then stops it.
        private static List<RawEvent> Events(string typeName, int count)
        {
            IpDevicesCommon.SystemStarted = true;
            var stream = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true),
                Params(), new SubStreamParameters(StreamTypes.Main));
            var events = new List<RawEvent>();
            stream.EventReceived += (sender, e) =>
            {
                if (e.Event.GetType().Namespace.StartsWith("Basic.Device.Analysts")) // not the stream's connection events
                    lock (events) events.Add(e.Event);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= count; }, 20000));
                lock (events) return events.Take(count).ToList();
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
            }
        }

        // LeftObjectEventSimulator: a left object, then its removal.
        [Fact]
        public void LeftObjectEventSimulatorReportsLeftThenRemoved()
        {
            var events = Events("LeftObjectEventSimulator", 2);
            Assert.IsType<Basic.Device.Analysts.LeftAndRemovedObjects.CameraBuiltInLeftObjectDetectionEvent>(events[0]);
            Assert.IsType<Basic.Device.Analysts.LeftAndRemovedObjects.CameraBuiltInRemovedObjectDetectionEvent>(events[1]);
        }

        // LineCrossingEventSimulator: line 1, vertical at x 250 (250..750), is crossed, then released 3 s later.
        [Fact]
        public void LineCrossingEventSimulatorCrossesAndReleasesLineOne()
        {
            var events = Events("LineCrossingEventSimulator", 2).Cast<Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent>().ToList();
            Assert.Equal(new[] { 1, 1 }, events.Select(e => e.LineId).ToArray());
            Assert.Equal(new[] { true, false }, events.Select(e => e.IsActive).ToArray());
            Assert.Equal(250, events[0].Point1PositionX);
        }

        // ObjectDetectionEventSimulator: a face, a person, a plate, then the vehicles car, truck, bus, other, motorcycle.
        [Fact]
        public void ObjectDetectionEventSimulatorReportsEachObjectInTurn()
        {
            var events = Events("ObjectDetectionEventSimulator", 8);
            Assert.IsType<Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInFaceDetectionEvent>(events[0]);
            Assert.IsType<Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInPersonDetectionEvent>(events[1]);
            Assert.IsType<Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInPlateDetectionEvent>(events[2]);
            var V = typeof(Basic.Device.Analysts.ObjectDetection.ObjectDetectionVehicleType);
            Assert.Equal(new[] { "Car", "Truck", "Bus", "Other", "Motorcycle" }, events.Skip(3)
                .Select(e => Enum.GetName(V, ((Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInVehicleDetectionEvent)e).VehicleDetectionType)).ToArray());
        }

        [Fact]
        public void BasicPluginLoadedByTheServerRegistersTheCameraBuiltInAnalyticsEvents()
        {
            var types = PluginFactory.GetDeviceRegistry().ExternalEventTypes;
            Assert.Contains(typeof(CameraBuiltInQueueEvent), types);
            Assert.Contains(typeof(CameraBuiltInFlameDetectionEvent), types);
            Assert.Contains(typeof(CameraBuiltInAccessControlEvent), types);
            Assert.Contains(typeof(Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent), types);
            Assert.True(EventCatalog.GetReadOnlyECD().EventDescriptions.ContainsKey(typeof(CameraBuiltInQueueEvent).GUID));
        }

        private static readonly Guid IpcFirmware2800 = new Guid("3ABD8929-CD0E-4FF2-A40C-AC1A2153B28A");

        [Fact]
        public void EnabledCameraAnalystOfTheChannelRunsWhileTheChannelProcessesEvents()
        {
            var thermal = new TemperatureReceivingAnalystDescription().Id;
            var other = Guid.NewGuid();
            const string hotSpot = "Code=HotSpotWarning;action=Start;index=0;data={\"AlarmCondition\":\"Above\",\"HotSpotValue\":45.5,\"Point\":[4096,2048],\"TemperatureUnit\":\"Centigrade\"}\r\n";
            var requests = new List<string>();
            var camera = PanasonicPluginTests.Camera(requests, "-", "", "/cgi-bin/eventManager.cgi?action=attach&codes=[All]", new[] { "text/plain", hotSpot });
            var chDef = new SecChannel
            {
                Name = "cam", DevTypeId = IpcFirmware2800, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "admin",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                CameraBuiltInAnalystSettingsJson = JsonConvert.SerializeObject(new CameraBuiltInAnalystSettingsHolder
                {
                    CameraBuiltInAnalystsSettings = new List<CameraBuiltInAnalystSettings>
                    {
                        new ThermalMeasurementSettings { Id = thermal, IsAnalystEnabled = true, CameraMaxFaceTemperatureDegreesCelsiusSetting = 38 },
                        new CameraBuiltInAnalystSettings { Id = other, IsAnalystEnabled = false }
                    }
                }, Formatting.Indented, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })
            };
            var conParams = chDef.ExtractConnectionParameters();
            Assert.True(conParams.IsCameraBuiltInAnalystEnabled(thermal));
            Assert.False(conParams.IsCameraBuiltInAnalystEnabled(other));

            IpDevicesCommon.SystemStarted = true;
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var alarms = new List<CameraBuiltInThermalAlarmEvent>();
            service.NewRawEvent += (sender, e) => { lock (alarms) if (e.Event is CameraBuiltInThermalAlarmEvent alarm) alarms.Add(alarm); };
            var channel = new RealTimeCameraChannel(true) { CameraService = service, ChDef = chDef, ChannelId = chDef.Id };
            channel.StartEventsProcessing();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (alarms) return alarms.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                channel.StopEventsProcessing();
                channel.Dispose();
                camera.Stop();
            }
            lock (alarms) Assert.Equal(45.5, alarms[0].Temperature);
            lock (requests) Assert.StartsWith("GET /cgi-bin/eventManager.cgi?action=attach&codes=", requests[0]);
        }

        // AudioDetectionEventSimulator: a running channel stream of it reports scream, glass break, gunshot, explosion and
        // crash in turn as the camera's built-in audio detector would.
        [Fact]
        public void AudioDetectionEventSimulatorReportsEachSoundInTurn()
        {
            IpDevicesCommon.SystemStarted = true;
            var stream = (CameraStreamBase)DynacolorPluginTests.Create("AudioDetectionEventSimulator", DynacolorPluginTests.Params(1), new SubStreamParameters(StreamTypes.Main));
            var kinds = new List<int>();
            stream.EventReceived += (sender, e) =>
            {
                var ev = e.Event as Basic.Device.Analysts.AudioDetection.CameraBuiltInAudioDetectionEvent;
                if (ev != null)
                    lock (kinds) kinds.Add(ev.AudioDetectionType);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (kinds) return kinds.Count >= 5; }, 15000));
                var A = typeof(Basic.Device.Analysts.AudioDetection.AudioDetectionType);
                lock (kinds)
                    Assert.Equal(new[] { "Scream", "GlassBreak", "Gunshot", "Explosion", "Crash" },
                        kinds.Take(5).Select(k => Enum.GetName(A, k)).ToArray());
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
            }
        }

        [Fact]
        public void CounterEventParserListsEveryCounterSeenWithItsLatestValue()
        {
            // A camera's metadata stream as the metadata handler hands it on (the tt:/wsnt: prefixes taken off).
            Func<string, XElement> metadata = messages => XElement.Parse(
                ("<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:Event>" + messages + "</tt:Event></tt:MetadataStream>")
                .Replace("tt:", string.Empty).Replace("wsnt:", string.Empty));
            Func<string, string, string> message = (topic, value) =>
                "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">" + topic +
                "</wsnt:Topic><wsnt:Message><tt:Message UtcTime=\"2026-12-16T06:00:00Z\"><tt:Source><tt:SimpleItem Name=\"Rule\" Value=\"R1\"/>" +
                "</tt:Source><tt:Data><tt:SimpleItem Name=\"Count\" Value=\"" + value + "\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>";
            var parser = new CounterEventParser();

            var first = parser.CreateCounterEvent(metadata(message("tns1:RuleEngine/Counter/LineIn", "3") +
                message("tns1:RuleEngine/Counter/LineOut", "5") + message("tns1:VideoSource/MotionAlarm", "1")));
            var second = parser.CreateCounterEvent(metadata(message("tns1:RuleEngine/Counter/LineIn", "4")));

            Assert.Equal(new[] { "LineIn: 3", "LineOut: 5" }, first.DisplayingStings);
            Assert.Equal(new[] { "LineIn: 4", "LineOut: 5" }, second.DisplayingStings);
        }

        // A camera's ONVIF metadata stream as it comes off the wire in two pieces: an object, and a counter rule's
        // notification (topic ".../ObjectCounter", value 5).
        private const string MetadataHead =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
            "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\">" +
            "<tt:VideoAnalytics><tt:Frame UtcTime=\"2024-05-06T07:08:09.100Z\">" +
            "<tt:Object ObjectId=\"17\"><tt:Appearance><tt:Shape><tt:BoundingBox left=\"10\" top=\"20\" right=\"110\" bottom=\"220\"/>" +
            "<tt:CenterOfGravity x=\"60\" y=\"120\"/></tt:Shape></tt:Appearance></tt:Object>" +
            "</tt:Frame></tt:VideoAnalytics>";

        private const string MetadataTail =
            "<tt:Event>" +
            "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">RuleEngine/ObjectCounter</wsnt:Topic>" +
            "<wsnt:Message><tt:Message UtcTime=\"2024-05-06T07:08:09.100Z\" PropertyOperation=\"Changed\">" +
            "<tt:Data><tt:SimpleItem Name=\"Count\" Value=\"5\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>" +
            "</tt:Event></tt:MetadataStream>";

        [Fact]
        public void MetadataStreamHandlerRaisesTheObjectsAndTheCountersOfADocumentOnceItsEndHasCome()
        {
            // The channel has the camera's object counter (information strings) analyst enabled.
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false)
            {
                EnabledCameraBuiltInAnalystsSettings = new[] { new CameraBuiltInAnalystSettings { Id = AnalystGuids.AnalystId12 } }
            };
            var handler = new MetadataStreamHandler(conParams);
            var events = new List<RawEvent>();
            handler.AnalystEventReceived += events.Add;

            handler.OnDataReceived(MetadataHead);
            Assert.Empty(events);
            handler.OnDataReceived(MetadataTail);

            Assert.Equal(2, events.Count);
            var obj = Assert.IsType<CameraBuiltInTrackingMetadataEvent>(events[0]);
            var counters = Assert.IsType<CameraBuiltInUpdatingInformationStringsEvent>(events[1]);
            Assert.Equal(new[] { "ObjectCounter: 5" }, counters.DisplayingStings);
        }

        // A camera's ONVIF metadata stream: an object, a tracking alarm on it, a tampering alarm, a flame alarm that is
        // over (Value false), and a tampering topic whose analyst the channel does not have enabled is not asked for.
        private const string MetadataStream =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
            "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\">" +
            "<tt:VideoAnalytics><tt:Frame UtcTime=\"2024-05-06T07:08:09.100Z\">" +
            "<tt:Object ObjectId=\"17\"><tt:Appearance><tt:Shape><tt:BoundingBox left=\"10\" top=\"20\" right=\"110\" bottom=\"220\"/>" +
            "<tt:CenterOfGravity x=\"60\" y=\"120\"/></tt:Shape></tt:Appearance></tt:Object>" +
            "</tt:Frame></tt:VideoAnalytics>" +
            "<tt:Event>" +
            "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">CrossingLine</wsnt:Topic>" +
            "<wsnt:Message><tt:Message UtcTime=\"2024-05-06T07:08:09.100Z\" PropertyOperation=\"Changed\">" +
            "<tt:Key><tt:SimpleItem Name=\"ObjectId\" Value=\"17\"/></tt:Key>" +
            "<tt:Data><tt:SimpleItem Name=\"State\" Value=\"true\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>" +
            "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">SignalTooBlurry</wsnt:Topic>" +
            "<wsnt:Message><tt:Message UtcTime=\"2024-05-06T07:08:09.100Z\" PropertyOperation=\"Changed\">" +
            "<tt:Data><tt:SimpleItem Name=\"State\" Value=\"True\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>" +
            "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">FlameDetected</wsnt:Topic>" +
            "<wsnt:Message><tt:Message UtcTime=\"2024-05-06T07:08:09.100Z\" PropertyOperation=\"Changed\">" +
            "<tt:Data><tt:SimpleItem Name=\"State\" Value=\"false\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>" +
            "</tt:Event></tt:MetadataStream>";

        private static ConnectionParameters Channel(params Guid[] enabledAnalysts)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false)
            {
                EnabledCameraBuiltInAnalystsSettings = enabledAnalysts.Select(id => new CameraBuiltInAnalystSettings { Id = id }).ToArray()
            };
        }

        // As the metadata stream handler reads a document: the tt: and wsnt: prefixes taken off, the objects parsed
        // first and handed to the events' parser.
        private static List<RawEvent> ParseAsTheStreamDoes(ConnectionParameters conParams)
        {
            var metadataXml = XElement.Parse(MetadataStream.Replace("tt:", string.Empty).Replace("wsnt:", string.Empty));
            var objects = CameraMetadataParser.ParseObjects(metadataXml);
            return RawEventParser.ParseEvents(conParams, metadataXml, objects);
        }

        [Fact]
        public void RawEventParserRaisesTheEnabledAnalystsAlarmsOfTheMetadataStreamWithTheirObjects()
        {
            var events = ParseAsTheStreamDoes(Channel(AnalystGuids.TrackingMetadataAnalystId, AnalystGuids.TamperingAnalystId, AnalystGuids.AnalystId11));

            Assert.Equal(2, events.Count);
            var tracking = Assert.IsType<CameraBuiltInTrackingAlarmEvent>(events[0]);
            Assert.Equal(17, tracking.ObjectId);
            Assert.Equal((int)TrackingEventType.CrossingLine, tracking.EventType);
            Assert.Equal("CrossingLine", tracking.SourceName);
            var tampering = Assert.IsType<CameraBuiltInTamperingEvent>(events[1]);
            Assert.Equal((int)TamperingType.DefocusDetection, tampering.TamperingType);

            // Without the tracking analyst enabled for the channel only the tampering alarm is raised.
            Assert.IsType<CameraBuiltInTamperingEvent>(Assert.Single(ParseAsTheStreamDoes(Channel(AnalystGuids.TamperingAnalystId))));
        }

        // Starts an analyst stream as the channel does and collects its events of type T until the first one came.
        private static T FirstEvent<T>(string typeName) where T : class
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "camera-built-in-analysts-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:80", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<T>();
            stream.EventReceived += (sender, e) =>
            {
                var found = e.Event as T;
                if (found != null)
                    lock (events) events.Add(found);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 4000));
                lock (events) return events[0];
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
            }
        }

        [Fact]
        public void SmokeAndFogAnalystReportsSmokeAndFog()
        {
            Assert.NotNull(FirstEvent<Basic.Device.Analysts.SmokeAndFogDetection.CameraBuiltInSmokeAndFogDetectionEvent>("MideDor.SmokeAndFogAnalyst"));
        }

        [Fact]
        public void ThermalAlarmAnalystReportsATemperatureOf35To40DegreesInAZoneInsideTheFrame()
        {
            var alarm = FirstEvent<Basic.Device.Analysts.ThermalAlarm.CameraBuiltInThermalAlarmEvent>("MideDor.ThermalAlarmAnalyst");
            Assert.InRange(alarm.Temperature, 35.0, 40.0);
            Assert.InRange(alarm.AlarmZoneLeft, 0.0, 1.0);
            Assert.InRange(alarm.AlarmZoneTop, 0.0, 1.0);
            Assert.True(alarm.AlarmZoneLeft + alarm.AlarmZoneWidth <= 1.0 + 1e-9);
            Assert.True(alarm.AlarmZoneTop + alarm.AlarmZoneHeight <= 1.0 + 1e-9);
        }

        // The camera server creates a device's stream from the type its plug-in registers, with the connection and
        // sub-stream parameters.
        private static CameraStreamBase CreateStream(string typeName)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-j-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:80", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, new SubStreamParameters(StreamTypes.Main));
        }

        [Fact]
        public void TemperatureMatrixAnalystSendsFiveByFiveGridsOfTemperaturesBetween34And39Degrees()
        {
            var stream = CreateStream("MideDor.TemperatureMatrixAnalyst");
            var grids = new List<TemperatureMeasurementDeviceEvent>();
            stream.EventReceived += (sender, e) =>
            {
                var grid = e.Event as TemperatureMeasurementDeviceEvent;
                if (grid != null)
                    lock (grids) grids.Add(grid);
            };
            try
            {
                stream.StartSessionInternal();
                // One grid each 100 ms.
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (DateTime.UtcNow < deadline)
                {
                    lock (grids)
                        if (grids.Count >= 3)
                            break;
                    Thread.Sleep(50);
                }
            }
            finally
            {
                // The live stop runs on a task of its own: the test ends only when the worker has ended.
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
            }

            lock (grids)
            {
                Assert.True(grids.Count >= 3);
                // Each grid is a new array, so one already sent is never changed by the next.
                Assert.NotSame(grids[0].Temperatures, grids[1].Temperatures);
                foreach (var grid in grids)
                {
                    Assert.Equal(5, grid.Temperatures.GetLength(0));
                    Assert.Equal(5, grid.Temperatures.GetLength(1));
                    foreach (float t in grid.Temperatures)
                        Assert.InRange(t, 34.0f, 38.9f + 0.0001f);
                }
            }
        }

        [Fact]
        public void FaceCapture_ReadsTheCamerasTextFlagsAndTemperatures()
        {
            const string json = "{\"uid\":\"7\",\"faces\":[{\"faceId\":3,\"captureEndMark\":\"true\"," +
                "\"faceSnapThermometryEnabled\":\"true\",\"currTemperature\":38.2,\"isAbnomalTemperature\":\"false\"," +
                "\"thermometryUnit\":\"celsius\",\"alarmTemperature\":37.5}]}";

            object capture = JsonConvert.DeserializeObject(json, TwoNPluginTests.T("FaceCapture"));
            var faces = (Array)TwoNPluginTests.T("FaceCapture").GetProperty("Faces").GetValue(capture);
            object face = faces.GetValue(0);
            Type record = TwoNPluginTests.T("FaceCaptureRecord");

            Assert.Equal(3L, record.GetProperty("FaceId").GetValue(face));
            Assert.True((bool)record.GetProperty("CaptureEndMark").GetValue(face));
            Assert.True((bool)record.GetProperty("FaceSnapThermometryEnabled").GetValue(face));
            Assert.False((bool)record.GetProperty("IsAbnomalTemperature").GetValue(face));
            Assert.Equal(38.2, (double)record.GetProperty("CurrTemperature").GetValue(face), 3);
            Assert.Equal(37.5, (double)record.GetProperty("AlarmTemperature").GetValue(face), 3);
        }
    }
}
