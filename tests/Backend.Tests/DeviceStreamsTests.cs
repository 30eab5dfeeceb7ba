using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class DeviceStreamsTests
    {
        // A camera's CGI page on loopback: every request with Digest credentials is answered with the given body and
        // counted.
        private static TcpListener CgiCamera(string body, List<string> requests)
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
                            var buffer = new byte[4096];
                            int read = stream.Read(buffer, 0, buffer.Length);
                            var request = Encoding.ASCII.GetString(buffer, 0, read);
                            // The camera asks for Digest authentication and answers only requests that carry it.
                            byte[] answer;
                            if (request.Contains("Authorization: Digest username=\"admin\""))
                            {
                                lock (requests)
                                    requests.Add(request.Split('\r')[0]);
                                answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            }
                            else
                            {
                                answer = Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"4d2a\", qop=\"auth\"\r\nContent-Length: 0\r\n\r\n");
                            }
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static ConnectionParameters Camera(TcpListener listener, bool isIOProcessingOn)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, isIOProcessingOn, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The camera server creates a device's stream from the type its plug-in registers, with the connection and
        // sub-stream parameters.
        private static CameraStreamBase CreateStream(string typeName, ConnectionParameters conParams, StreamTypes streamType)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "device-streams-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, new SubStreamParameters(streamType));
        }

        [Fact]
        public void InputStatusStreamPollsTheCameraWithDigestCredentialsAndReportsTheClosedInputOnce()
        {
            var requests = new List<string>();
            var listener = CgiCamera("Input.I0.Active=closed\r\nOutput.O0.Active=open\r\n", requests);
            var stream = CreateStream("CameraStreaming.DigitalInputStatusSubStream", Camera(listener, true), StreamTypes.Main);
            var inputs = new List<InputSignalLevelChangedDeviceEvent>();
            stream.EventReceived += (sender, e) =>
            {
                var input = e.Event as InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (inputs) inputs.Add(input);
            };
            try
            {
                stream.SwitchToFastRetry();
                stream.StartSessionInternal();
                // Several polls (one each 200 ms) of the same state.
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (DateTime.UtcNow < deadline)
                {
                    lock (requests)
                        if (requests.Count >= 4)
                            break;
                    Thread.Sleep(50);
                }
                Assert.True(stream.IsConnected);
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                listener.Stop();
            }

            lock (requests)
            {
                Assert.True(requests.Count >= 4);
                Assert.All(requests, r => Assert.StartsWith("GET /asp/config.cgi?action=list&group=Input.I0.Active,Output.O0.Active ", r));
            }
            lock (inputs)
            {
                var input = Assert.Single(inputs);
                Assert.Equal(1, input.InputNumber);
                Assert.Equal(1, input.Level);
            }
        }
    }
}
