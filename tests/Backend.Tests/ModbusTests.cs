using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Basic.Device.Storage.SD;
using Basic.Parsing.ContentLevel.Wav;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")]
    public class ModbusTests
    {
        // A Modbus TCP unit on loopback with eight coils from address 16: it answers read coils (1), write single
        // coil (5) and read discrete inputs (2, the second input closed) as the protocol says, and an illegal data
        // address (exception 2) for a coil past the eighth.
        private static Thread ModbusUnit(TcpListener listener, List<byte[]> requests)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var coils = new bool[8];
                        while (true)
                        {
                            var header = new byte[7];
                            for (int got = 0; got < 7; )
                            {
                                int n = stream.Read(header, got, 7 - got);
                                if (n <= 0) return;
                                got += n;
                            }
                            var pdu = new byte[((header[4] << 8) | header[5]) - 1];
                            for (int got = 0; got < pdu.Length; got += stream.Read(pdu, got, pdu.Length - got)) { }
                            var request = new byte[7 + pdu.Length];
                            Buffer.BlockCopy(header, 0, request, 0, 7);
                            Buffer.BlockCopy(pdu, 0, request, 7, pdu.Length);
                            lock (requests) requests.Add(request);
                            int address = ((pdu[1] << 8) | pdu[2]) - 16;
                            byte[] answer;
                            if (pdu[0] == 5 && address >= 0 && address < 8)
                            {
                                coils[address] = pdu[3] == 0xFF;
                                answer = pdu;
                            }
                            else if (pdu[0] == 2)
                            {
                                answer = new byte[] { 2, 1, 0x02 }; // of the inputs asked for, the second is closed
                            }
                            else if (pdu[0] == 1)
                            {
                                int bits = 0;
                                for (int i = 0; i < ((pdu[3] << 8) | pdu[4]); i++)
                                    if (coils[address + i]) bits |= 1 << i;
                                answer = new byte[] { 1, 1, (byte)bits };
                            }
                            else
                            {
                                answer = new byte[] { (byte)(pdu[0] | 0x80), 2 };
                            }
                            var reply = new byte[7 + answer.Length];
                            Buffer.BlockCopy(header, 0, reply, 0, 4);
                            reply[5] = (byte)(answer.Length + 1);
                            reply[6] = header[6];
                            Buffer.BlockCopy(answer, 0, reply, 7, answer.Length);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the connection was closed or the listener stopped
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        [Fact]
        public void ModbusOutputsControllerSwitchesACoilReadsTheCoilsBackAndReportsTheUnitsException()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<byte[]>();
            var unit = ModbusUnit(listener, requests);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "", "", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo> { { 502, new ExternalNetworkPortInfo(port, false) } },
                null, null, null, false, false, false);
            var info = new ModbusDeviceInfo(1, 8, 0, 4, 16);
            var connection = new ModbusTcpConnection(conParams, info, new StandardTcpClientFactory(), new BytesMemoryManager(1 << 20, 4096));
            try
            {
                connection.Connect();
                var outputs = new ModbusDigitalOutputsController(connection, conParams, info);

                outputs.SetOutput(2, 1);
                var states = outputs.GetOutputsStates();

                Assert.Equal(new[] { 0, 0, 1, 0 }, states.ConvertAll(p => p.Value));
                Assert.Equal(new[] { 0, 1, 2, 3 }, states.ConvertAll(p => p.Index));
                // write coil 18 on, then read 4 coils from 16; each with its transaction id, protocol 0 and length 6
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 6, 1, 5, 0, 18, 0xFF, 0 }, requests[0]);
                Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 6, 1, 1, 0, 16, 0, 4 }, requests[1]);

                var refused = Assert.Throws<ModbusException>(() => outputs.SetOutput(9, 1));
                Assert.Contains("недоступен", refused.Message);
            }
            finally
            {
                connection.Dispose();
                listener.Stop();
                unit.Join(5000);
            }
            Assert.False(unit.IsAlive);
        }

        // An I/O module's alarm channel: the server's plug-in sets the stream going, and the module's unit number
        // and port counts are known.
        private class IoModuleAlarmStream : Basic.Protocols.Modbus.ModbusAlarmInputSubStream
        {
            public IoModuleAlarmStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
            {
            }

            protected override ModbusDeviceInfo GetModbusDeviceInfomation() => new ModbusDeviceInfo(1, 4, 0, 4, 16);
        }

        [Fact]
        public void ModbusAlarmStreamPollsTheUnitsInputsReportsTheClosedOneAndSendsItsPlaceholderPicture()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "modbus-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<byte[]>();
            var unit = ModbusUnit(listener, requests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "", "", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo> { { 502, new ExternalNetworkPortInfo(((IPEndPoint)listener.LocalEndpoint).Port, false) } },
                null, null, null, false, false, false);
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            var stream = new IoModuleAlarmStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var inputs = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            var frames = new List<Gardalor.Frames.RawFrame>();
            stream.EventReceived += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (inputs) inputs.Add(input);
            };
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.SwitchToFastRetry();
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 3; }, 20000));
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 5000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
                unit.Join(5000);
            }

            lock (requests)
                Assert.All(requests, r => Assert.Equal(new byte[] { 0, 6, 1, 2, 0, 0, 0, 4 }, r.Skip(4).ToArray())); // read 4 inputs from 0
            lock (inputs) // the first poll gives every input's level; the same levels polled again give nothing
                Assert.Equal(new[] { "1=0", "2=1", "3=0", "4=0" }, inputs.Select(i => i.InputNumber + "=" + i.Level).OrderBy(t => t));
            lock (frames)
            {
                var picture = frames[0].UndecodedRefData;
                Assert.Equal(FrameKinds.MockMjpegPayload, picture.Buffer.Skip(picture.Offset).Take(picture.Length).ToArray());
            }
        }

        [Fact]
        public void ReadOfSixteenPortsGivesPortsZeroToSevenTheFirstDataByte()
        {
            // unit 1, read coils, two data bytes: port 0 on in the first, port 15 on in the second
            using (var response = new BytesMemoryManager(1 << 20, 4096).CreateReferencedBytesFrom(new byte[] { 1, 1, 2, 0x01, 0x80 }))
            {
                var ports = ModbusTcpConnection.ParseDigitalPorts(response, 16);

                Assert.Equal(Enumerable.Range(0, 16), ports.Select(p => p.Index));
                Assert.Equal(new[] { 0, 15 }, ports.Where(p => p.Value == 1).Select(p => p.Index));
            }
        }

        [Fact]
        public void UnitsExceptionReplyGivesItsBytesBackToTheMemoryManager()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var unit = ModbusUnit(listener, new List<byte[]>());
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "", "", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo> { { 502, new ExternalNetworkPortInfo(((IPEndPoint)listener.LocalEndpoint).Port, false) } },
                null, null, null, false, false, false);
            var info = new ModbusDeviceInfo(1, 8, 0, 4, 16);
            var memory = new BytesMemoryManager(1 << 20, 4096);
            var connection = new ModbusTcpConnection(conParams, info, new StandardTcpClientFactory(), memory);
            try
            {
                connection.Connect();

                Assert.Throws<ModbusException>(() => new ModbusDigitalOutputsController(connection, conParams, info).SetOutput(9, 1));
                Assert.Equal(0L, memory.BytesInUse);
            }
            finally
            {
                connection.Dispose();
                listener.Stop();
                unit.Join(5000);
            }
        }
    }
}
