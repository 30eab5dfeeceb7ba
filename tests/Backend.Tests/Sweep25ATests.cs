using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part sweep25a, session 25): the Beward BDR-xxV recorder's inputs stream, the first-commit
    // CameraStreaming.Bdr16vAlarmStream that BewardDevicePlugin registers as BDR16V_AlarmSubStream, made through the
    // registry as the server makes it and polling a stand-in recorder on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Sweep25ATests
    {
        private static readonly Guid BdrXxv = new Guid("077E690C-D854-4D5E-96CF-4C52D1111EA0");

        // The stand-in recorder: each request's head kept, the login answered with a session cookie.
        private static TcpListener Recorder(Func<string, string> answer, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            lock (requests) requests.Add(head.ToString());
                            string body = answer(head.ToString());
                            string cookie = head.ToString().StartsWith("POST /auth/login ") ? "Set-Cookie: session=5E55\r\n" : "";
                            var bytes = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\n" + cookie + "Content-Length: " + Encoding.UTF8.GetByteCount(body) +
                                "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Logged in, the stream reads the closed inputs from the recorder's config (alarmIn1 = 5: inputs 0 and 2), then polls
        // the state; the alarm mask 4 (input 2 set) comes out as the second closed input, event number 2, level 1.
        [Fact]
        public void BdrInputsStreamLogsInAndRaisesTheClosedInputTheStateSets()
        {
            var requests = new List<string>();
            var recorder = Recorder(head => head.StartsWith("GET /sysconfig.xml ")
                ? "<config><event><alarmIn1>5</alarmIn1><alarmIn2>0</alarmIn2><alarmIn3>0</alarmIn3><alarmIn4>0</alarmIn4></event></config>"
                : head.StartsWith("GET /information/sys_state_get ") ? "{\"Code\":\"0\",\"Msg\":\"\",\"Motion\":0,\"Alarm\":\"4\"}" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bdr", DevTypeId = BdrXxv, Ip = "127.0.0.1:" + ((IPEndPoint)recorder.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var events = new List<InputSignalLevelChangedDeviceEvent>();
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
            {
                var input = e.Event as InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (events) events.Add(input);
            };
            cameraService.StartStream(ChannelStreamTypes.IO);
            var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
            try
            {
                Assert.IsType<CameraStreaming.Bdr16vAlarmStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.InputNumber == 2); }, 10000), string.Join("|", requests.ToArray()));
                lock (events) Assert.Equal(1, events.First(e => e.InputNumber == 2).Level);
                lock (requests)
                {
                    Assert.StartsWith("POST /auth/login ", requests[0]);
                    Assert.StartsWith("GET /sysconfig.xml ", requests[1]);
                    Assert.Contains("Cookie: session=5E55", requests[1]);
                    Assert.StartsWith("GET /information/sys_state_get ", requests[2]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                recorder.Stop();
            }
        }
    }
}
