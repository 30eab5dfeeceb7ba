using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO;
using Xunit;

namespace Backend.Tests
{
    // The BELRAVIO plug-in (006 CameraDevicePlugin.cs, D77FDBF1-...) loaded by the server's plug-in host with its five
    // types; a CI-Dv2 channel's main stream played through BersanMjpegStreamProvider from a stand-in RTSP camera on
    // 127.0.0.1 (the driver's port 37777 pointed at it), and the ERD board's inputs read over SNMPv1 from a stand-in
    // agent on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class BelravioPluginTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void PluginHostRegistersTheBelravioTypesWhoseCiDv2ChannelStreamsTheMainSubtype()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "CI-H Series", "DVR-Dxx", "CI-D(B,P,S,W)xx Series", "CI-D(B,P,S,W,D)xx v2.103", "ERD" },
                new[] { CameraDevicePlugin.CiHSeriesTypeId, CameraDevicePlugin.DvrDxxTypeId, CameraDevicePlugin.CiDSeriesTypeId, CameraDevicePlugin.CiDv2TypeId, CameraDevicePlugin.ErdTypeId }
                    .Select(id => registry.DevTypes[new Guid(id)]).Where(t => t.DevTypeBrandName == "BELRAVIO").Select(t => t.DevTypeModelName));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "belravio", DevTypeId = new Guid(CameraDevicePlugin.CiDv2TypeId), Ip = "127.0.0.1:" + rtspPort,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 37777, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<BersanMjpegStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
            lock (rtspRequests)
                Assert.Contains(":" + rtspPort + "/cam/realmonitor?channel=1&subtype=0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // BelravioErdAlarmSubStream: one SNMPv1 GetNext per input object of the ERD profile; the agent answers 2 (active) for
        // the second object (...40418.2.2.3.3) and 1 for the others, so the board's second input is reported on.
        [Fact]
        public void ErdAlarmStreamReportsTheInputTheSnmpAgentAnswersActive()
        {
            PluginFactory.GetDeviceRegistry();
            var agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var requests = new List<byte[]>();
            var serving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        byte[] request = agent.Receive(ref from);
                        lock (requests) requests.Add(request);
                        byte[] answer = Answer(request, request[request.Length - 3] == 3 ? 2 : 1);
                        agent.Send(answer, answer.Length, from);
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            serving.Start();
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)agent.Client.LocalEndPoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = new BelravioErdAlarmSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            driver.EventReceived += (sender, args) =>
            {
                var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (ev != null && ev.Level == 1) lock (events) events.Add(ev);
            };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000));
                lock (events) Assert.Equal(2, events[0].InputNumber);
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                agent.Close();
            }
            lock (requests)
                Assert.Equal("30-2A-02-01-00-04-06-70-75-62-6C-69-63-A1-1D-02-01-01-02-01-00-02-01-00-30-12-30-10-06-0C-2B-06-01-04-01-82-BB-62-02-02-03-01-05-00", BitConverter.ToString(requests[0]));
        }

        // The request turned into the agent's GetResponse: its NULL value replaced by the integer, the enclosing lengths grown.
        private static byte[] Answer(byte[] request, int value)
        {
            var answer = new List<byte>(request);
            answer.RemoveRange(answer.Count - 2, 2);
            answer.AddRange(new byte[] { 2, 1, (byte)value });
            int pos = 2;
            pos += 2 + answer[pos + 1];
            pos += 2 + answer[pos + 1];
            int pdu = pos;
            answer[pdu] = 0xA2;
            pos += 2;
            for (int i = 0; i < 3; i++)
                pos += 2 + answer[pos + 1];
            foreach (int at in new[] { 1, pdu + 1, pos + 1, pos + 3 })
                answer[at]++;
            return answer.ToArray();
        }
    }
}
