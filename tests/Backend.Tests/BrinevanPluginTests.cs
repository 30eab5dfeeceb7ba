using System;
using System.Collections.Concurrent;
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
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The BRINEVAN plug-in (006 MacroscopPlugin24.cs) loaded by the server's plug-in host; its ABR type's MJPEG main
    // stream (MjpegCameraSource, the VDG HTTP stream) from DeviceStreamsTests' web camera on 127.0.0.1: the codec asked
    // of /GetMultimedia.cgi, then the VDG packets of /GetStream.cgi. Also the Brinevan family's GPIO outputs and inputs
    // helper, against a stand-in camera's CGI pages on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class BrinevanPluginTests
    {
        // A camera's CGI pages on loopback: each GET is answered with what the page function gives for its path and query.
        internal sealed class CgiCamera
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

        internal static ConnectionParameters Camera(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "brinevan-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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

        private static readonly Guid Abr = new Guid("2D21B065-BB0C-4BFF-8096-25FEB89D5093");

        // One VDG packet (as VdgStreamTests): the 20-byte header (sync "3297", the channel id at 5, the payload length from
        // byte 12) and the payload.
        private static byte[] VdgPacket(byte channel, byte[] payload)
        {
            var packet = new byte[20 + payload.Length];
            new byte[] { 51, 50, 57, 55 }.CopyTo(packet, 0);
            packet[5] = channel;
            packet[12] = (byte)((payload.Length & 0x7F) << 1);
            packet[13] = (byte)(payload.Length >> 7);
            packet[14] = (byte)(payload.Length >> 15);
            payload.CopyTo(packet, 20);
            return packet;
        }

        [Fact]
        public void BrinevanAbrChannelStreamsThePicturesOfTheCamerasVdgStream()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("BRINEVAN ABR", types[Abr].DevTypeBrandName + " " + types[Abr].DevTypeModelName);
            Assert.Equal("ABC-i(2xx,4xx,6xx)(P,VP,VRP)", types[new Guid("D5D62EBA-A314-4FD0-A9C4-B29AE7D0F356")].DevTypeModelName);
            Assert.Equal("ABC-i(31x,41x,61x)(FR,FP,VP,VRP)", types[new Guid("EBE511C5-31FD-48D9-BD0D-00A0EF22A9E2")].DevTypeModelName);

            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 1, 2, 3, 0xFF, 0xD9 };
            var stream = VdgPacket(1, new byte[] { 7 }).Concat(VdgPacket(4, jpeg)).ToArray();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/GetMultimedia.cgi") ? Encoding.ASCII.GetBytes("Mode=MJPEG<br>") : stream, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "abr", DevTypeId = Abr, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MjpegCameraSource>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                Gardalor.Frames.RawFrame first;
                lock (frames) first = frames[0].Frame;
                var data = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(first).UndecodedRefData;
                Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /GetMultimedia.cgi?CH=0 ", requests[0]);
                    Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[1]);
                }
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
            var helper = DLinkPluginTests.InputsHelper<string>("MideDor.DevCon.Brinevan.IO.Brinevan_IOHelper", signals);
            helper.ProcessAlarmInData("Input1Trig = 0\r\ninput2trig=1\r\n");
            Assert.Equal(new[] { "0=0", "1=1" }, signals);
        }
    }
}
