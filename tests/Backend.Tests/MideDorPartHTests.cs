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
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class MideDorPartHTests
    {
        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log, and
        // the channel's RTSP port (554 on the device) is set to the port the stand-in camera listens on.
        private static CameraStreamBase CreateStream(Type type, int channel, int rtspPort, SubStreamParameters subParams)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-h2-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", channel, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } }, null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(type, conParams, subParams);
        }

        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // A camera's RTSP server on loopback: answers with the given SDP and, after PLAY, sends the given RTP
        // payloads interleaved on channel 0 (the last one of each round with the marker) until the driver hangs up.
        private static TcpListener RtspCamera(string sdp, byte[][] frame, List<string> requests)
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
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += (ushort)frame.Length)
                            {
                                bytes = frame.SelectMany((payload, i) => Rtp((ushort)(seq + i), i == frame.Length - 1, payload)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Starts the driver as the channel does, waits for its first frame and stops it; the test ends only when the
        // driver's worker has ended.
        private static Gardalor.Frames.RawFrame FirstFrame(CameraStreamBase driver)
        {
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames) return frames[0];
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
            }
        }

        [Fact]
        public void IpeyeVideoStreamAsksForTheMpeg4PathAndCutsThePsiaFooterOffTheKeyFrame()
        {
            // The VOL header comes in the SDP's config; the I-VOP's last packet ends with the 16-byte PSIA footer
            // ("M<+\x1A" and 12 more bytes).
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };
            var footer = new byte[] { 0x4D, (byte)'<', (byte)'+', 0x1A, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            var requests = new List<string>();
            var camera = RtspCamera(sdp, new[] { vop.Concat(footer).ToArray() }, requests);
            try
            {
                var driver = CreateStream(typeof(MideDor.IpeyeVideoStream), 1, ((IPEndPoint)camera.LocalEndpoint).Port,
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4 });
                var frame = Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(FirstFrame(driver));

                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4 ", requests.First(r => r.StartsWith("DESCRIBE")));
                // The key frame is the header block (sequence, visual object, the SDP's VOL) and the VOP without the footer.
                var data = frame.UndecodedRefData;
                var bytes = new byte[data.Length];
                Buffer.BlockCopy(data.Buffer, data.Offset, bytes, 0, data.Length);
                Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 1, 0, 0, 1, 0xB5, 9, 0, 0, 1, 0x20, 0x00, 0x86, 0xC4 }.Concat(vop), bytes);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void MelnonexRealTimeStreamAsksForTheChannelsSecondarySubtypeAndPushesTheH264KeyFrame()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var sps = new byte[] { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            var pps = new byte[] { 0x68, 0xCE, 0x38, 0x80 };
            var idr = new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = RtspCamera(sdp, new[] { sps, pps, idr }, requests);
            try
            {
                var driver = CreateStream(typeof(MideDor.MelnonexRealTimeStream), 3, ((IPEndPoint)camera.LocalEndpoint).Port,
                    new SubStreamParameters(StreamTypes.Low) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(FirstFrame(driver));

                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam/realmonitor\?channel=3&subtype=1 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
            // A camera's digital-input helper as an alarm stream holds it: the helper reports each input whose state
        // changed to the stream's callback.
        private static Basic.Device.Alarm.DigitalInputs.IDigitalInputsHelper<T> InputsHelper<T>(string typeName, List<string> signals)
        {
            Action<int, int> signal = (input, level) => signals.Add(input + "=" + level);
            return (Basic.Device.Alarm.DigitalInputs.IDigitalInputsHelper<T>)Activator.CreateInstance(
                typeof(CameraStreamBase).Assembly.GetType(typeName, true), signal);
        }

        [Fact]
        public void DLinkNipcaInputsHelperNumbersTheInputsFromZeroAndSkipsAStateOtherThanOnOrOff()
        {
            var signals = new List<string>();
            var helper = InputsHelper<string>("MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Alarm.DLink_NIPCA_IOHelper", signals);
            helper.ProcessAlarmInData("input1=on\r\ninput2=off\r\ninput3=unknown\r\n");
            helper.ProcessAlarmInData("input1=on\r\ninput2=on\r\n");
            // The reply is read right to left, so the last input comes first.
            Assert.Equal(new[] { "1=0", "0=1", "1=1" }, signals);
        }

        [Fact]
        public void ActiInputsHelperReadsEachDiAndItsLevel()
        {
            var signals = new List<string>();
            var helper = InputsHelper<string>("MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.IO.ACTi_InputsHelper", signals);
            helper.ProcessAlarmInData("DI=1;level=0\r\nDI=2;level=1\r\n");
            Assert.Equal(new[] { "0=0", "1=1" }, signals);
        }

        [Fact]
        public void OmnyInputsHelperReadsThePortAndStateOfTheInnerAlarmEvent()
        {
            var signals = new List<string>();
            var helper = InputsHelper<byte[]>("MideDor.DevCon.OMNY.OmnyCam.IO.DigitalInputs.OMNY_DigitalInputsHelper", signals);
            helper.ProcessAlarmInData(Encoding.UTF8.GetBytes("event: inner/alarm/inport/2/1\r\n"));
            Assert.Equal(new[] { "2=1" }, signals);
        }

        [Fact]
        public void PsiaInputsHelperCountsOnlyTheInputPortsOfTheIoPortStatus()
        {
            var signals = new List<string>();
            var helper = InputsHelper<string>("CameraStreaming.PsiaDigitalInputsHelper", signals);
            helper.ProcessAlarmInData("<IOPortStatus version=\"1.0\" xmlns=\"urn:psialliance-org\">" +
                "<IOPort><id>1</id><ioPortType>output</ioPortType><ioState>active</ioState></IOPort>" +
                "<IOPort><id>2</id><ioPortType>input</ioPortType><ioState>inactive</ioState></IOPort>" +
                "<IOPort><id>3</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPort></IOPortStatus>");
            Assert.Equal(new[] { "0=0", "1=1" }, signals);
        }

        [Fact]
        public void CallevelInputsHelperPrefersTheNewApiReplyAndTakesAnUnnumberedAlarmAsInputOne()
        {
            var signals = new List<string>();
            var helper = InputsHelper<string>("MideDor.DevCon.CALLEVEL.Cameras.T_Series.IO.Callevel_TSeries_InputsHelper", signals);
            helper.ProcessAlarmInData("alarm_status=on\r\n");
            helper.ProcessAlarmInData("alarm3_status=on {\"alarm_in.2.info.status\":[\"on\"]}");
            Assert.Equal(new[] { "0=1", "1=1" }, signals);
        }

        [Fact]
        public void GarvolixInputsHelperReleasesEveryActivatedInputWhenTheCameraHasNoAlarmInfo()
        {
            var signals = new List<string>();
            var helper = InputsHelper<string>("MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs.GARVOLIX_IPC43WDN_IOHelper", signals);
            helper.ProcessAlarmInData("alarmFlag=true alarmType=alarmIO sourceID=1\nalarmFlag=true alarmType=alarmIO sourceID=2");
            helper.ProcessAlarmInData("Not Find AlarmInfo");
            Assert.Equal(new[] { "0=1", "1=1", "0=0", "1=0" }, signals);
        }
            // A camera's web server on 127.0.0.1: reads each request with its body (one a connection) and answers with the
        // body that answer gives for the request line and body.
        internal static TcpListener HttpCamera(Func<string, string, string> answer, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        try
                        {
                            using (client)
                            using (var stream = client.GetStream())
                            {
                                var head = ReadRequest(stream);
                                var length = Regex.Match(head, @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                                var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                                for (int read = 0; read < body.Length;)
                                    read += stream.Read(body, read, body.Length - read);
                                string text = Encoding.UTF8.GetString(body);
                                lock (requests) requests.Add(head + text);
                                string reply = answer(head.Split('\r')[0], text);
                                var bytes = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + Encoding.UTF8.GetByteCount(reply) + "\r\nConnection: close\r\n\r\n" + reply);
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (Exception) { } // the client dropped its connection (a stream stopped mid-request): serve the next one
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A camera's output controller as the channel creates it for the camera at the given address.
        private static global::DigitalOutputsControllerBase OutputController(string typeName, TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-h2-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            return (global::DigitalOutputsControllerBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams);
        }

        [Fact]
        public void PsiaOutputControllerTriggersTheListedOutputAndReadsTheOutputStates()
        {
            var requests = new List<string>();
            var camera = HttpCamera((line, body) =>
            {
                if (line.StartsWith("GET /PSIA/System/IO/outputs "))
                    return "<IOPorts version=\"1.0\" xmlns=\"urn:psialliance-org\"><IOPort><id>7</id></IOPort><IOPort><id>9</id></IOPort></IOPorts>";
                if (line.StartsWith("GET /PSIA/System/IO/status "))
                    return "<IOPortStatusList xmlns=\"urn:psialliance-org\">" +
                        "<IOPortStatus><id>1</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPortStatus>" +
                        "<IOPortStatus><id>7</id><ioPortType>output</ioPortType><ioState>inactive</ioState></IOPortStatus>" +
                        "<IOPortStatus><id>9</id><ioPortType>output</ioPortType><ioState>active</ioState></IOPortStatus></IOPortStatusList>";
                return "<ResponseStatus><statusCode>1</statusCode></ResponseStatus>";
            }, requests);
            try
            {
                var controller = OutputController("CameraStreaming.PsiaOutputController", camera);
                controller.Reinitialization();
                controller.SetOutput(1, 1);
                var states = controller.GetOutputsStates();

                lock (requests)
                {
                    var trigger = Assert.Single(requests, r => r.StartsWith("PUT "));
                    Assert.StartsWith("PUT /PSIA/System/IO/outputs/9/trigger ", trigger);
                    Assert.Contains("<outputState>high</outputState><pulseDuration>15000</pulseDuration>", trigger);
                }
                // The states are numbered among the outputs only.
                Assert.Equal(new[] { "0=0", "1=1" }, states.Select(p => p.Index + "=" + p.Value));
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void CameraAlarmOutputControllerLogsInAndSwitchesTheOutputUnderItsSession()
        {
            var requests = new List<string>();
            var camera = HttpCamera((line, body) => line.StartsWith("POST /goform/WEB_UsrLoginProc ")
                ? "<script>var vID = \"4711\";</script>" : "nRet=0", requests);
            try
            {
                OutputController("CameraStreaming.CameraAlarmOutputController", camera).SetOutput(1, 1);

                lock (requests)
                {
                    Assert.Contains("UserName=admin&Password=secret", requests[0]);
                    Assert.StartsWith("POST /asppage/common/Ajax_getAlarm_Request.asp ", requests[1]);
                    // The device numbers its outputs from one.
                    Assert.EndsWith("AlarmOutFlag=1&AlarmOutId=2&AlarmOutDeviceType=1&ID=4711", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void CameraAlarmOutputControllerFailsWhenTheCameraRefusesTheSwitch()
        {
            var camera = HttpCamera((line, body) => line.StartsWith("POST /goform/WEB_UsrLoginProc ")
                ? "var vID = \"12\";" : "nRet=-1", new List<string>());
            try
            {
                var controller = OutputController("CameraStreaming.CameraAlarmOutputController", camera);
                var error = Assert.ThrowsAny<ApplicationException>(() => controller.SetOutput(0, 0));
                Assert.Equal("DigitalOutputsControllerException", error.GetType().Name);
                Assert.Contains("nRet=-1", error.Message);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void CgiOutputControllerClosesOutputO0ForStateOne()
        {
            var requests = new List<string>();
            var camera = HttpCamera((line, body) => "OK", requests);
            try
            {
                OutputController("CameraStreaming.CgiOutputController", camera).SetOutput(3, 1);

                lock (requests) Assert.StartsWith("GET /asp/config.cgi?action=update&Output.O0.Active=closed ", Assert.Single(requests));
            }
            finally
            {
                camera.Stop();
            }
        }
            // An ICP DAS module's Modbus TCP server on loopback: answers read discrete inputs (function 2) with the given
        // input byte and records each request.
        private static TcpListener ModbusModule(byte inputs, List<byte[]> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                        while (true)
                        {
                            var header = new byte[7];
                            for (int got = 0; got < 7;)
                            {
                                int n = stream.Read(header, got, 7 - got);
                                if (n <= 0) return;
                                got += n;
                            }
                            var pdu = new byte[((header[4] << 8) | header[5]) - 1];
                            for (int got = 0; got < pdu.Length; got += stream.Read(pdu, got, pdu.Length - got)) { }
                            lock (requests) requests.Add(header.Concat(pdu).ToArray());
                            var answer = pdu[0] == 2 ? new byte[] { 2, 1, inputs } : new byte[] { (byte)(pdu[0] | 0x80), 1 };
                            var reply = header.Take(4).Concat(new byte[] { 0, (byte)(answer.Length + 1), header[6] }).Concat(answer).ToArray();
                            stream.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { } // the stream hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A channel of the ICP DAS type (006 IcpDasPlugin, registered by the server's plug-in host) runs the type's alarm
        // stream for the server's main stream: it polls the module's inputs over Modbus on the channel's saved port.
        [Fact]
        public void IcpDasAlarmStreamPollsTheModulesInputsOverModbusAndRaisesTheClosedOnes()
        {
            // The module's pages give 8 inputs, 4 outputs and unit 5; of its inputs the first and third are closed.
            var pages = HttpCamera((line, body) => line.StartsWith("GET /cgi_get?page=javahmi.htm ")
                ? "<script>var dich : 8; DOCH=4;</script>" : "<script>AO[271] = 5;</script>", new List<string>());
            var modbusRequests = new List<byte[]>();
            var module = ModbusModule(0x05, modbusRequests);
            var chDef = new Gardalor.Config.SecChannel
            {
                Id = Guid.NewGuid(), Name = "io", DevTypeId = new Guid("50CB6C82-F761-4377-B628-591A88CC41F5"),
                Ip = "127.0.0.1:" + ((IPEndPoint)pages.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main),
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 502, new ExternalNetworkPortInfo(((IPEndPoint)module.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (events) events.Add(input);
            };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MideDor.DevCon.ICP_DAS.IO.ICPAlarmSubStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 8; }, 10000));
                lock (events)
                    Assert.Equal(new[] { "1=1", "2=0", "3=1", "4=0", "5=0", "6=0", "7=0", "8=0" },
                        events.Take(8).Select(e => e.InputNumber + "=" + e.Level).OrderBy(x => int.Parse(x.Split('=')[0])));
                // Read discrete inputs of unit 5: from address 0, eight of them.
                lock (modbusRequests) Assert.Equal(new byte[] { 0, 6, 5, 2, 0, 0, 0, 8 }, modbusRequests[0].Skip(4).ToArray());
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                pages.Stop();
                module.Stop();
            }
        }
            // Starts an analyst stream as the channel does and collects its events of type T until the first one came.
        private static T FirstEvent<T>(string typeName) where T : class
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-h2-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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
            [Fact]
        public void PtzControlDriverZoomsAndStopsTurnsAutofocusOffForAFocusMoveAndGoesToPresetsNumberedFromOne()
        {
            var requests = new List<string>();
            var camera = HttpCamera((line, body) => "OK", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, true, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var ptz = new CameraStreaming.PtzControlDriver(conParams);
                ptz.Reinitialization();
                ptz.ContiniousZoomIn(30);
                ptz.ContiniousFocusNear(20);
                ptz.Stop();
                ptz.SetPresetPosition(0);

                lock (requests)
                    Assert.Equal(new[]
                    {
                        "GET /cgi-bin/com/ptz.cgi?continuouszoommove=30 ",
                        "GET /cgi-bin/com/ptz.cgi?autofocus=off ",
                        "GET /cgi-bin/com/ptz.cgi?continuousfocusmove=-20 ",
                        "GET /cgi-bin/com/ptz.cgi?continuouszoommove=0 ",
                        "GET /cgi-bin/com/ptz.cgi?continuousfocusmove=0 ",
                        "GET /cgi-bin/com/ptz.cgi?gotoserverpresetno=1 ",
                    }, requests.Select(r => r.Substring(0, r.IndexOf("HTTP/1.1", StringComparison.Ordinal))));
            }
            finally
            {
                camera.Stop();
            }
        }
            [Fact]
        public void BrinevanInputsHelperReadsEachInputTrigger()
        {
            var signals = new List<string>();
            var helper = InputsHelper<string>("MideDor.DevCon.Brinevan.IO.Brinevan_IOHelper", signals);
            helper.ProcessAlarmInData("Input1Trig = 0\r\ninput2trig=1\r\n");
            Assert.Equal(new[] { "0=0", "1=1" }, signals);
        }

        [Fact]
        public void TantosInputsHelperTakesOnlyTheDiStatusKeys()
        {
            var signals = new List<string>();
            var helper = InputsHelper<Dictionary<string, string>>("MideDor.DevCon.Tantos.Models.TSiC211F.IO.Tantos_TSiC211F_IOBaseHelper", signals);
            helper.ProcessAlarmInData(new Dictionary<string, string> { { "do1.status", "1" }, { "di2.status", "1" }, { "di1.status", "0" } });
            Assert.Equal(new[] { "1=1", "0=0" }, signals);
        }

        // The older helpers keep a state for each of the camera's inputs and report only a change of it.
        private static Basic.Device.Alarm.DigitalInputs.IDigitalInputsHelper<string> OldInputsHelper(string typeName, int inputs, List<string> signals)
        {
            Action<int, int> signal = (input, level) => signals.Add(input + "=" + level);
            return (Basic.Device.Alarm.DigitalInputs.IDigitalInputsHelper<string>)Activator.CreateInstance(
                typeof(CameraStreamBase).Assembly.GetType(typeName, true), signal, inputs);
        }

        [Fact]
        public void QborInputsHelperReportsTheInputClosedUnlessItIsOpen()
        {
            var signals = new List<string>();
            var helper = OldInputsHelper("MideDor.DevCon.QBOR.Models.IO.QBOR_OD2025HD_IOHelper", 1, signals);
            helper.ProcessAlarmInData("Input.I0.Active=openOutput.O0.Active=open");
            helper.ProcessAlarmInData("Input.I0.Active=closedOutput.O0.Active=open");
            helper.ProcessAlarmInData("Input.I0.Active=openOutput.O0.Active=open");
            Assert.Equal(new[] { "0=1", "0=0" }, signals);
        }

        [Fact]
        public void BersanInputsHelperReportsTheStateOfTheInputTheOnvifMessageNames()
        {
            var signals = new List<string>();
            var helper = OldInputsHelper("MideDor.DevCon.Bersan.Models.BSI_S530.IO.BSI_S530_IOHelper", 2, signals);
            helper.ProcessAlarmInData("<tt:Data><tt:SimpleItem Name=\"InputNumber\" Value=\"1\"/><tt:SimpleItem Name=\"State\" Value=\"true\"/></tt:Data>");
            Assert.Equal(new[] { "1=1" }, signals);
        }
    }
}
