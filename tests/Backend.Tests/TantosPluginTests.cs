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
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Tantos plug-in (TantosPlugin) loaded by the server's plug-in host; its TSi-(Be,De,Vn,Dn) type's stream
    // (TantosRealTimeStream, on the built RtspFrameProvider) made through the registry as the server makes it, against
    // DevicePluginChannelTests' stand-in RTSP camera on 127.0.0.1; the multi type's inputs stream
    // (GARVOLIX_IPC43WDN_AlarmSubStream) against a stand-in web camera; the TSi-(Be,De,Vn,Dn) motion stream
    // (TantosBeDeVnDnAlarmSubStream) and its event subscription against a stand-in of the camera's /tdkcgi; the sound
    // uplink, the inputs helper and the TSi-SDW's PTZ (through the channel the plug-in makes from the server's registry),
    // each against a stand-in on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class TantosPluginTests
    {
        private static readonly Guid BeDeVnDn = new Guid("74F64962-2552-4FC4-A98D-597D667BAA04");

        private static readonly Guid Multi = new Guid("22168566-7B5C-4341-A54F-62128DB55DDD");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the six Tantos types; a TSi-(Be,De,Vn,Dn) main channel plays "/mode=real&idc=1&ids=2" on the
        // RTSP port its address names and hands on the key frame.
        [Fact]
        public void TantosChannelPlaysTheRealModePathOfItsStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(6, registry.DevTypes.Values.Count(t => t.DevTypeBrandName == "Tantos"));
            Assert.Equal("TSi - (Be,De,Vn,Dn)", registry.DevTypes[BeDeVnDn].DevTypeModelName);

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "tantos", DevTypeId = BeDeVnDn, Ip = "127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<TantosRealTimeStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (rtspRequests) Assert.Contains("/mode=real&idc=1&ids=2 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        // The multi type's inputs stream polls the camera's alarm info: an "alarmFlag=true ... sourceID=2" entry raises
        // input 2, a later "Not Find AlarmInfo" lets it fall.
        [Fact]
        public void TantosMultiInputsStreamRaisesAndDropsTheInputTheCameraReports()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => { lock (requests) return requests.Count < 2 ? "alarmFlag=true alarmType=alarmIO sourceID=2\r\n" : "Not Find AlarmInfo\r\n"; }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "tantos-io", DevTypeId = Multi, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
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
                    Assert.IsType<MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs.GARVOLIX_IPC43WDN_AlarmSubStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 0); }, 10000), string.Join("|", requests.ToArray()));
                    lock (events) Assert.Equal("2=1,2=0", string.Join(",", events.Select(e => e.InputNumber + "=" + e.Level)));
                    lock (requests) Assert.StartsWith("GET /cgi-bin/alarm.cgi?action=getAlarmInfo ", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // The TSi-(Be,De,Vn,Dn) motion stream subscribes over /tdkcgi and polls: a message list holding a message is
        // motion, the empty list that follows ends it; on stop it logs out.
        [Fact]
        public void TantosMotionStreamReportsTheMessagesOfItsSubscription()
        {
            var bodies = new List<string>();
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = camera.AcceptTcpClient())
                        using (var st = c.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = st.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)st.ReadByte());
                            string text = body.ToString();
                            int polls;
                            lock (bodies) { bodies.Add(text); polls = bodies.Count(x => x.Contains("get.event.message")); }
                            string page = "<envelope><body><error>0</error></body></envelope>";
                            if (text.Contains("get.event.subscribe"))
                                page = "<envelope><body><content><id>7</id></content></body></envelope>";
                            else if (text.Contains("get.event.message"))
                                page = "<envelope><body><error>0</error><content><messagelist>" + (polls == 1 ? "<message>md</message>" : "") + "</messagelist></content></body></envelope>";
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
                            st.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the camera
            }) { IsBackground = true }.Start();
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "tantos-md", DevTypeId = BeDeVnDn, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsCamMDEnabled = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var events = new List<object>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    if (e.Event is Gardalor.IpDevices.Events.MotionDetectedDeviceEvent || e.Event is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent)
                        lock (events) events.Add(e.Event);
                };
                cameraService.StartStream(ChannelStreamTypes.MdStream);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MdStream);
                try
                {
                    Assert.IsType<MideDor.DevCon.Tantos.Models.TSiBeDeVnDn.Alarm.TantosBeDeVnDnAlarmSubStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000), string.Join("|", bodies));
                    lock (events)
                    {
                        Assert.IsType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>(events[0]);
                        Assert.IsType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>(events[1]);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
                Assert.True(SpinWait.SpinUntil(() => { lock (bodies) return bodies.Any(x => x.Contains("get.system.logout")); }, 10000));
                lock (bodies)
                {
                    Assert.Contains("get.event.subscribe", bodies[0]);
                    Assert.Contains("<command>get.event.message</command><content><id>7</id>", bodies[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // TantosEventSubscription (TantosMdSubscriber.cs): subscribes to the camera's events by an XML POST to /tdkcgi and
        // polls with its session id; when the camera has forgotten the session it subscribes again and the poll gives "",
        // the next poll (with the new id) gives the camera's message list.
        [Fact]
        public void TantosSubscriptionRenewsAForgottenSession()
        {
            var bodies = new List<string>();
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            new Thread(() =>
            {
                try
                {
                    int sessions = 0;
                    while (true)
                    {
                        using (var c = camera.AcceptTcpClient())
                        using (var st = c.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = st.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)st.ReadByte());
                            string text = body.ToString();
                            lock (bodies) bodies.Add(head.ToString().Split(' ')[0] + " " + head.ToString().Split(' ')[1] + " " + text);
                            string page = "<envelope><body><error>0</error></body></envelope>";
                            if (text.Contains("get.event.subscribe"))
                                page = "<envelope><body><content><id>" + (++sessions) + "</id></content></body></envelope>";
                            else if (text.Contains("<id>1</id>"))
                                page = "<envelope><body><content><messagelist><error>subscribe id is not exist</error></messagelist></content></body></envelope>";
                            else if (text.Contains("<id>2</id>"))
                                page = "<envelope><body><error>0</error><content><messagelist><message>motion</message></messagelist></content></body></envelope>";
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
                            st.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the camera
            }) { IsBackground = true }.Start();
            try
            {
                var parameters = new Gardalor.RealTimeFrameProviding.ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, true, false,
                    new Dictionary<int, Gardalor.RealTimeFrameProviding.ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var type = typeof(UdpDeviceFinderBase).Assembly.GetType("TantosEventSubscription", true);
                object subscription = Activator.CreateInstance(type, new CgiWebClient(true), parameters);
                type.GetMethod("Subscribe").Invoke(subscription, null);
                var poll = type.GetMethod("GetEventMessage");
                Assert.Equal("", poll.Invoke(subscription, null));
                Assert.Contains("<message>motion</message>", (string)poll.Invoke(subscription, null));
                lock (bodies)
                {
                    Assert.Equal(4, bodies.Count);
                    Assert.StartsWith("POST /tdkcgi ", bodies[0]);
                    Assert.Contains("<username>admin</username><password>secret</password>", bodies[0]);
                    Assert.Contains("<command>get.event.message</command><content><id>1</id>", bodies[1]);
                    Assert.Contains("get.event.subscribe", bodies[2]);
                    Assert.Contains("<id>2</id>", bodies[3]);
                }
            }
            finally { camera.Stop(); }
        }

        // The login and password go into the subscription's XML as text: a password with "&" and "<" is escaped, so the
        // camera reads the body as XML and finds the password as it was set.
        [Fact]
        public void TantosSubscriptionSendsAPasswordWithXmlCharactersAsText()
        {
            var bodies = new List<string>();
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            new Thread(() =>
            {
                try
                {
                    using (var c = camera.AcceptTcpClient())
                    using (var st = c.GetStream())
                    {
                        var head = new StringBuilder();
                        while (!head.ToString().Contains("\r\n\r\n"))
                        {
                            int b = st.ReadByte();
                            if (b < 0) break;
                            head.Append((char)b);
                        }
                        var length = Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                        var body = new StringBuilder();
                        for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)st.ReadByte());
                        lock (bodies) bodies.Add(body.ToString());
                        string page = "<envelope><body><content><id>1</id></content></body></envelope>";
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
                        st.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception) { } // the test stopped the camera
            }) { IsBackground = true }.Start();
            try
            {
                var parameters = new Gardalor.RealTimeFrameProviding.ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "a&b<c", false, false, true, false,
                    new Dictionary<int, Gardalor.RealTimeFrameProviding.ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var type = typeof(UdpDeviceFinderBase).Assembly.GetType("TantosEventSubscription", true);
                object subscription = Activator.CreateInstance(type, new CgiWebClient(true), parameters);
                type.GetMethod("Subscribe").Invoke(subscription, null);
                lock (bodies)
                {
                    Assert.Single(bodies);
                    var body = System.Xml.Linq.XDocument.Parse(bodies[0]);
                    Assert.Equal("a&b<c", body.Descendants("password").Single().Value);
                    Assert.Equal("admin", body.Descendants("username").Single().Value);
                }
            }
            finally { camera.Stop(); }
        }

        // BoundedResolutionProvider (the Tantos sound channel): the UDP audio uplink with pieces of 750 bytes.
        [Fact]
        public void BoundedResolutionProviderSendsTheSoundToTheCamerasAudioPortInPiecesOf750Bytes()
        {
            // The uplink sends to the camera's port 5432 (fixed by its protocol): the stand-in camera listens on a loopback
            // address of its own, so the port is free.
            var random = new Random();
            var address = new IPAddress(new byte[] { 127, (byte)random.Next(1, 255), (byte)random.Next(1, 255), (byte)random.Next(2, 255) });
            var camera = new UdpClient(new IPEndPoint(address, 5432));
            try
            {
                camera.Client.ReceiveTimeout = 10000;
                var uplink = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("BoundedResolutionProvider", true),
                    AvtechPluginTests.Camera(address.ToString(), new Dictionary<int, ExternalNetworkPortInfo>()), new SubStreamParameters(StreamTypes.Main));
                var connected = new ManualResetEventSlim();
                uplink.Connected += (sender, args) => connected.Set();
                byte[] sound = Enumerable.Range(0, 1600).Select(i => (byte)i).ToArray();
                try
                {
                    uplink.StartSessionInternal();
                    Assert.True(connected.Wait(20000));
                    using (var memory = new BytesMemoryManager(1 << 20, 4096))
                        uplink.SendSound(new RawG711UFrame(memory.CreateReferencedBytesFrom(sound, 0, sound.Length)));

                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(sound.Take(750).ToArray(), camera.Receive(ref from));
                    Assert.Equal(sound.Skip(750).Take(750).ToArray(), camera.Receive(ref from));
                }
                finally
                {
                    LiveStreamStop.Await(uplink.StopSessionInternal, uplink);
                }
            }
            finally
            {
                camera.Close();
            }
        }

        [Fact]
        public void TantosInputsHelperTakesOnlyTheDiStatusKeys()
        {
            var signals = new List<string>();
            var helper = DLinkPluginTests.InputsHelper<Dictionary<string, string>>("MideDor.DevCon.Tantos.Models.TSiC211F.IO.Tantos_TSiC211F_IOBaseHelper", signals);
            helper.ProcessAlarmInData(new Dictionary<string, string> { { "do1.status", "1" }, { "di2.status", "1" }, { "di1.status", "0" } });
            Assert.Equal(new[] { "1=1", "0=0" }, signals);
        }

        // The Tantos TSi-SDW211Z22: the vendor's setup.cgi PTZ (PtzCameraControl3, as its TSi-PTZ311F), a preset 1-based.
        [Fact]
        public void TantosSdwPtzGoesToAPresetThroughSetupCgi()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                var ptz = SigmaPluginTests.Channel(TantosPlugin.SdwModelGuid, camera, VideoStreamFormats.H264).GetPtzController();
                Assert.Equal("PtzCameraControl3", ptz.GetType().Name);
                ptz.SetPresetPosition(2);
                Assert.Equal(new[] { "GET /setup.cgi?ptzpreset=3" }, SigmaPluginTests.Lines(requests));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
