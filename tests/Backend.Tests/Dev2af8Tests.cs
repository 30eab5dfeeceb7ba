using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Dev2af8Tests
    {
        // A camera's CGI pages on loopback: each GET is answered with what the page function gives for its path and query.
        private sealed class CgiCamera
        {
            public readonly int Port;
            public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

            public CgiCamera(Func<string, string> page)
            {
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = _listener.AcceptTcpClient();
                            new Thread(() => Serve(client, page)) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception)
                    {
                        // the listener was stopped
                    }
                }) { IsBackground = true }.Start();
            }

            private void Serve(TcpClient client, Func<string, string> page)
            {
                try
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        stream.ReadTimeout = 10000;
                        var header = new StringBuilder();
                        var buffer = new byte[4096];
                        while (!header.ToString().Contains("\r\n\r\n"))
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            if (n <= 0)
                                return;
                            header.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        }
                        string target = header.ToString().Split(' ')[1];
                        Requests.Enqueue(target);
                        string body = page(target);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " +
                            body.Length + "\r\nConnection: close\r\n\r\n" + body);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception)
                {
                    // the client went away
                }
            }

            public void Stop()
            {
                _listener.Stop();
            }
        }

        private static ConnectionParameters Camera(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev2af-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, true, false, // the channel processes its I/O
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        [Fact]
        public void GpioOutputIsSwitchedAndReadThroughTheCamerasGpioPages()
        {
            // The camera's output 1 is on; the channel's output controller (as the Brinevan-family plug-ins set it) reads it
            // from /GetGPIO.cgi and switches it with /SetGPIO.cgi.
            var camera = new CgiCamera(target => target.StartsWith("/GetGPIO.cgi") ? "Input1=0\r\nOutput1=1\r\n" : "OK");
            try
            {
                var conParams = Camera(camera.Port);
                var service = new CameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Primary) });
                service.DigitalOutputsController = new DigitalOutputController5(conParams);
                var outputs = service.GetDigitalOutputsController();

                var states = outputs.GetOutputsStates();
                Assert.Equal(1, states.Count);
                Assert.Equal(1, states[0].Value);

                outputs.SetOutput(0, 0);
                Assert.Contains("/SetGPIO.cgi?Out1STA=0", camera.Requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void BewardOutputsAreCountedThenReadWhateverTheSpacingOfTheReply()
        {
            // The camera has two outputs; its state reply spaces the values out over lines ("output1 = 1").
            var camera = new CgiCamera(target =>
                target.StartsWith("/cgi-bin/admin/param.cgi") ? "NbrOfInputs = 1\r\nNbrOfOutputs = 2\r\n" :
                target.StartsWith("/cgi-bin/io/output.cgi?check=") ? "output1 = 1\r\noutput2 : 0\r\n" : "OK");
            try
            {
                var io = new BewardDigitalIo(Camera(camera.Port));
                io.Reinitialization();

                var states = io.GetOutputsStates();
                Assert.Contains("/cgi-bin/io/output.cgi?check=1,2", camera.Requests);
                Assert.Equal(new[] { 1, 0 }, states.Select(p => p.Value).ToArray());

                io.SetOutput(1, 1);
                Assert.Contains("/cgi-bin/io/output.cgi?action=2:%5C", camera.Requests); // output 2 on (a backslash), URL-escaped
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
