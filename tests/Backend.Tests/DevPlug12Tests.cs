using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.Frames;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31, 24 (part devPlug12, session 19): the TI-6000WD intercom client (TrueIpIntercomClient, internal)
    // against a stand-in call station on 127.0.0.1: the station registers, the client answers with the packet
    // ResponseMessageFactory builds from its template, and the station's alarm reaches the client's AlarmReceived.
    [Collection("LogFacade.LogManager")] // the client logs through the server's logger
    public class DevPlug12Tests
    {
        private const byte Register = 2, Alarm = 4; // TI_6000WD_MethodType
        private const byte RegisterRequest = 1, KeepAliveRequest = 3; // TI_6000WD_RegisterAction

        private static readonly Type ClientType = typeof(PluginFactory).Assembly.GetType("TrueIpIntercomClient", true);

        [Fact]
        public void StationRegistersAndItsAlarmReachesTheClient()
        {
            using (var station = new Station())
            {
                station.Send(Register, RegisterRequest, 7,
                    "<message><device-id>0001</device-id><ip-address>127.0.0.1</ip-address></message>");
                station.ProcessOne();
                var reply = station.Receive();
                Assert.Equal(new byte[] { 238, 0, 0, 40 }, reply.Take(4).ToArray());
                Assert.Equal(Register, reply[10]);
                Assert.Equal(2, reply[11]); // the register response (VtsToVtoRegisterResponse)
                Assert.Equal(7, reply[23]); // the request's sequence number
                var body = XDocument.Parse(Encoding.ASCII.GetString(reply, 32, reply.Length - 32));
                Assert.Equal("127.0.0.1", body.Descendants("ip-address").Single().Value);
                Assert.Equal(station.Port.ToString(), body.Descendants("port").Single().Value);
                Assert.Equal("7", body.Descendants("cseq").Single().Value);
                Assert.Equal(reply.Length - 32, (reply[6] << 8) | reply[7]);

                station.Send(Alarm, 1, 8, "<message><alarm-type>door</alarm-type></message>");
                station.ProcessOne();
                Assert.Equal("door", station.Alarms.Single().Descendants("alarm-type").Single().Value);
            }
        }

        // Until the station registers, its keep-alives get no answer and its alarms are dropped; after it, a
        // keep-alive is answered with a bare header (action 4, no body).
        [Fact]
        public void BeforeRegistrationKeepAlivesAndAlarmsAreIgnored()
        {
            using (var station = new Station())
            {
                station.Send(Register, KeepAliveRequest, 1, null);
                station.ProcessOne();
                station.Send(Alarm, 1, 2, "<message><alarm-type>door</alarm-type></message>");
                station.ProcessOne();
                Assert.Empty(station.Alarms);

                station.Send(Register, RegisterRequest, 3,
                    "<message><device-id>0001</device-id><ip-address>127.0.0.1</ip-address></message>");
                station.ProcessOne();
                Assert.Equal(2, station.Receive()[11]); // the first answer is the register response

                station.Send(Register, KeepAliveRequest, 4, null);
                station.ProcessOne();
                var keepAlive = station.Receive();
                Assert.Equal(32, keepAlive.Length);
                Assert.Equal(4, keepAlive[11]);
            }
        }

        private sealed class Station : IDisposable
        {
            private readonly UdpClient _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            private readonly object _client;
            private readonly int _clientPort;
            public readonly System.Collections.Generic.List<XDocument> Alarms = new System.Collections.Generic.List<XDocument>();

            public Station()
            {
                _socket.Client.ReceiveTimeout = 5000;
                // The client listens on the port its settings give (0 here: the system's choice, read back).
                _client = Activator.CreateInstance(ClientType, 0, "127.0.0.1", null, (Action<RawFrame>)(f => { }), false);
                var alarmEvent = ClientType.GetEvent("AlarmReceived");
                alarmEvent.AddEventHandler(_client, Delegate.CreateDelegate(alarmEvent.EventHandlerType, this,
                    typeof(Station).GetMethod("OnAlarm", BindingFlags.NonPublic | BindingFlags.Instance)));
                ClientType.GetMethod("Start").Invoke(_client, null);
                var transport = ClientType.GetField("_udpTransport", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_client);
                var udp = (UdpClient)transport.GetType().GetField("_udpClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(transport);
                _clientPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            }

            public int Port => ((IPEndPoint)_socket.Client.LocalEndPoint).Port;

            private void OnAlarm(object sender, EventArgs e)
            {
                Alarms.Add((XDocument)e.GetType().GetProperty("Content").GetValue(e));
            }

            public void Send(byte method, byte action, byte sequence, string xml)
            {
                var body = xml == null ? new byte[0] : Encoding.UTF8.GetBytes(xml);
                var packet = new byte[32 + body.Length];
                packet[0] = 238; packet[3] = 40;
                packet[6] = (byte)(body.Length >> 8); packet[7] = (byte)body.Length;
                packet[10] = method; packet[11] = action; packet[23] = sequence;
                Buffer.BlockCopy(body, 0, packet, 32, body.Length);
                _socket.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, _clientPort));
            }

            // The client's polling step: it returns false until the datagram is there, then handles it.
            public void ProcessOne()
            {
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (!(bool)ClientType.GetMethod("ProcessPendingMessage").Invoke(_client, null))
                {
                    Assert.True(DateTime.UtcNow < deadline, "the client got no datagram");
                    Thread.Sleep(5);
                }
            }

            public byte[] Receive()
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                return _socket.Receive(ref from);
            }

            public void Dispose()
            {
                ((IDisposable)_client).Dispose();
                _socket.Close();
            }
        }
    }
}
