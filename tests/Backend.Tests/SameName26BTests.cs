using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Same-name part cmp26b (issues 29-31, session 26): out files declaring a class under a built class's name. The one
    // that came in with a job: MotionAlarmStream.cs, the older Samsung cameras' motion monitor, renamed
    // MotionAlarmStream2 (the built MotionAlarmStream is Sony's alarmdata poll), on 003's ConnectionProviderBase.
    [Collection("LogFacade.LogManager")]
    public class SameName26BTests
    {
        // The SNP-3120 type of the Samsung plug-in gets MotionAlarmStream2 for its motion stream; it reads
        // /cgi-bin/control.cgi?msubmenu=motion&action=monitor and turns the camera's "motion:H" line into motion over the
        // whole frame (on every such line) and the next other line into its end (once).
        [Fact]
        public void SamsungMotionMonitorLinesBecomeMotionAndItsEnd()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            new Thread(() =>
            {
                try
                {
                    using (var c = listener.AcceptTcpClient())
                    using (var s = c.GetStream())
                    {
                        var head = new List<byte>();
                        while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                        {
                            int b = s.ReadByte();
                            if (b < 0) break;
                            head.Add((byte)b);
                        }
                        lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()));
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\n" +
                            "motion:L\r\nmotion:H\r\nmotion:H\r\nmotion:L\r\nmotion:L\r\nmotion:H\r\nmotion:H\r\n"); // the parser holds the last line until more comes
                        s.Write(reply, 0, reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "cmp26b-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var subParams = new SubStreamParameters(StreamTypes.Main);
            var service = (CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(CameraPlugin.Snp3120Guid)]
                .GetCameraService(conParams, new[] { subParams });
            Assert.Equal(typeof(MotionAlarmStream2), service.StreamClasses[ChannelStreamTypes.MdStream]);
            var stream = new MotionAlarmStream2(conParams, subParams);
            var events = new List<object>();
            stream.EventReceived += (sender, e) =>
            {
                if (e.Event is Gardalor.IpDevices.Events.MotionDetectedDeviceEvent || e.Event is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent)
                    lock (events) events.Add(e.Event);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 4; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
            lock (requests) Assert.StartsWith("GET /cgi-bin/control.cgi?msubmenu=motion&action=monitor HTTP/1.1\r\n", requests[0]);
            lock (events)
            {
                // the first "motion:L" (no motion yet) and the second one (its end already sent) raise nothing
                Assert.Equal(new[] { "MotionDetectedDeviceEvent", "MotionDetectedDeviceEvent", "NoMotionDetectedDeviceEvent", "MotionDetectedDeviceEvent" },
                    events.GetRange(0, 4).ConvertAll(e => e.GetType().Name).ToArray());
                Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), ((Gardalor.IpDevices.Events.MotionDetectedDeviceEvent)events[0]).Rects[0]);
            }
        }
    }
}
