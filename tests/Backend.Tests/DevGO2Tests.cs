using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using System.Xml.Linq;
using Basic.Device.Analysts.InformationStrings;
using Basic.Device.Analysts.TrackingMetadata;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Gardalor.Frames.Video;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 30, 24), part devGO2 (session 15): the 006 drivers' other H.264 assemblers (G-O), on the built
    // SliceHeaderParser and ByteSearch, each fed a stand-in camera's RTP payloads (each behind the 4-byte start code the
    // drivers put in front): SPS, PPS, an IDR slice in two FU-A fragments (the second with the RTP marker), then a P
    // slice as a single NAL unit.
    [Collection("LogFacade.LogManager")]
    public class DevGO2Tests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0xC0, 0x1E, 0x97, 0x40, 0xA0, 0xFC, 0x80 }; // log2_max_frame_num 8
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };

        private delegate void Feed(byte[] data, int offset, int length, bool marker, Guid id, ref long position);

        private static byte[] Packet(params byte[] payload)
        {
            return new byte[] { 0, 0, 0, 1 }.Concat(payload).ToArray();
        }

        private static byte[] Bytes(RawH264Frame frame)
        {
            return frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray();
        }

        private static void StartHost()
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "backend-tests-log"), "Cameras")));
        }

        // The camera's stream through one assembler; its frames are checked: a key frame carrying SPS and PPS in front of
        // the joined IDR slice, then the P slice as it came.
        private static void AssertCameraStream(Feed feed, List<RawH264Frame> frames)
        {
            long position = 0;
            feed(Packet(Sps), 0, Sps.Length + 4, false, Guid.Empty, ref position);
            feed(Packet(Pps), 0, Pps.Length + 4, false, Guid.Empty, ref position);
            // IDR slice (slice_type 7) in two FU-A fragments (indicator 0x7C, headers start 0x85 / end 0x45).
            feed(Packet(0x7C, 0x85, 0x88, 0x81, 0xFF), 0, 9, false, Guid.Empty, ref position);
            feed(Packet(0x7C, 0x45, 0xFF, 0xFC), 0, 8, true, Guid.Empty, ref position);
            // P slice (slice_type 5).
            feed(Packet(0x41, 0x9A, 0x07, 0xFF, 0xFF, 0xF0), 0, 10, true, Guid.Empty, ref position);

            Assert.Equal(2, frames.Count);
            Assert.Equal(H264_FrameTypes.I, frames[0].FrameType);
            var init = Packet(Sps).Concat(Packet(Pps)).ToArray();
            Assert.Equal(init.Concat(Packet(0x65, 0x88, 0x81, 0xFF, 0xFF, 0xFC)).ToArray(), Bytes(frames[0]));
            Assert.Equal(H264_FrameTypes.P, frames[1].FrameType);
            Assert.Equal(Packet(0x41, 0x9A, 0x07, 0xFF, 0xFF, 0xF0), Bytes(frames[1]));
        }

        [Fact]
        public void H264AssemblerJoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264Assembler();
            assembler.FrameReady = frames.Add;
            AssertCameraStream(assembler._Run_Decoding, frames);
        }

        [Fact]
        public void H264Depacketizer2JoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var depacketizer = new H264Depacketizer2();
            depacketizer.FrameReady = frames.Add;
            AssertCameraStream(depacketizer.ProcessNalUnit, frames);
        }

        [Fact]
        public void H264Depacketizer5JoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var depacketizer = new H264Depacketizer5();
            depacketizer.FrameReceived = frames.Add;
            AssertCameraStream(depacketizer.ProcessNalUnit, frames);
        }

        [Fact]
        public void H264FrameAssembler5JoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264FrameAssembler5();
            assembler.FrameReceived = frames.Add;
            AssertCameraStream(assembler.ProcessNalUnit, frames);
        }

        [Fact]
        public void H264FrameAssembler8JoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264FrameAssembler8();
            assembler.FrameReady = frames.Add;
            AssertCameraStream(assembler.ProcessNalUnit, frames);
        }

        [Fact]
        public void H264FrameExtractorJoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var extractor = new H264FrameExtractor();
            extractor.FrameReceived = frames.Add;
            AssertCameraStream(extractor.ParseNalUnit, frames);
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

        // The IP card's web server on loopback: the login form gives the session cookie, every other post is answered
        // with an empty page; one request a connection, each request kept with its body.
        private static TcpListener IpCard(List<string> requests)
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
                            string request = ReadRequest(stream);
                            if (request == null)
                                continue;
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
                            var cookie = request.StartsWith("POST /cgi-bin/checkLogin.cgi ") ? "Set-Cookie: sessionId=4711; path=/\r\n" : "";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + cookie + "Content-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void IpCardDigitalOutputsLogsInAndSwitchesTheOutputWithTheSessionCookie()
        {
            var requests = new List<string>();
            var card = IpCard(requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)card.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
                var outputs = new IpCardDigitalOutputs(conParams);

                outputs.Reinitialization();
                outputs.SetOutput(1, 1);

                Assert.Equal(2, requests.Count);
                Assert.StartsWith("POST /cgi-bin/checkLogin.cgi HTTP/1.1", requests[0]);
                Assert.Matches(@"\r\n\r\nusername=admin&password=secret&localDate=\d{4}-\d{2}-\d{2}$", requests[0]);
                Assert.StartsWith("POST /cgi-bin/liveview/changeLiveDO.cgi HTTP/1.1", requests[1]);
                Assert.Contains("\r\nCookie: loginUser=admin; sessionId=4711\r\n", requests[1]);
                // The card's type is one more than the state.
                Assert.EndsWith("\r\n\r\ntype=2", requests[1]);
            }
            finally
            {
                card.Stop();
            }
        }
    }
}
