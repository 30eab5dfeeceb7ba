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
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The ICP DAS I/O module plug-in (006 IcpDasPlugin) and its drivers against stand-in modules on 127.0.0.1: the
    // module's web pages (I/O counts and unit number) and its Modbus TCP server, polled by a channel's alarm stream.
    public class IcpDasPluginTests
    {
        [Fact]
        public void IcpDasModuleReadsItsIoCountsAndUnitNumberFromTheModulePages()
        {
            // An ICP DAS module's web pages on loopback: the I/O counts on javahmi.htm, the unit number on modset.htm.
            var pages = new Dictionary<string, string>
            {
                { "/cgi_get?page=javahmi.htm", "<script>var dich : 8; DOCH=4;</script>" },
                { "/modset.htm", "<script>AO[271] = 5;</script>" },
            };
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = new Thread(() =>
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
                            var path = Encoding.ASCII.GetString(buffer, 0, read).Split(' ')[1];
                            string body;
                            var answer = pages.TryGetValue(path, out body)
                                ? "HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\n\r\n" + body
                                : "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            });
            server.Start();
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);

                var info = ModbusDeviceInfoReader.GetModbusDeviceInformation(conParams);

                Assert.Equal(new ModbusDeviceInfo(5, 8, 0, 4, 0), info);
            }
            finally
            {
                listener.Stop();
                server.Join();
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
            var pages = StandInCameras.HttpCamera((line, body) => line.StartsWith("GET /cgi_get?page=javahmi.htm ")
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

        // The remote I/O module's port counts (ModbusTcpCommunicationHelper.cs, IoPortCountReader, as the ICP DAS I/O
        // device reads them): DICH/DOCH of the module's HMI page; a page without them is a parsing failure.
        [Fact]
        public void IoPortCountReaderReadsTheCountsOfTheHmiPage()
        {
            var requests = new List<string>();
            var camera = DLinkPluginTests.HttpCamera(index => index == 0 ? "var DICH=8;\r\nvar DOCH=4;\r\n" : "<html></html>", requests);
            try
            {
                var counts = IoPortCountReader.GetInputsAndOutputsCount(DLinkPluginTests.CameraParams(camera));
                Assert.Equal(8, counts.InputPortsCount);
                Assert.Equal(4, counts.OutputsCount);
                Assert.Throws<Basic.Exceptions.ParsingException>(() => IoPortCountReader.GetInputsAndOutputsCount(DLinkPluginTests.CameraParams(camera)));
                lock (requests) Assert.StartsWith("GET /cgi_get?page=javahmi.htm HTTP", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
