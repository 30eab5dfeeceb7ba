using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The TrueIP TI-6000WD: its intercom client (TrueIpIntercomClient, internal) against a stand-in call station on
    // 127.0.0.1 (the station registers, the client answers with the packet ResponseMessageFactory builds from its
    // template, and the station's alarm reaches the client's AlarmReceived), and the TrueIP (Belravio) plug-in (006
    // BelravioPlugin.cs) loaded by the server's plug-in host, registering its type and discovery kit.
    [Collection("LogFacade.LogManager")]
    public class TrueIpPluginTests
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

        // A call: after Register and System, the station's Call.Invite starts the call (CallStarted) and is answered
        // with the audio ends (the client's audio socket, the station's audio port); Answer sends the acknowledge and,
        // the station's ACK taken, closing the client ends the call with a Bye.
        [Fact]
        public void StationsInviteStartsTheCallAndClosingAfterTheAckSendsBye()
        {
            using (var station = new Station())
            {
                station.Send(Register, RegisterRequest, 1,
                    "<message><device-id>0001</device-id><ip-address>127.0.0.1</ip-address></message>");
                station.ProcessOne();
                station.Receive();
                station.Send(1, 11, 2, "<message><to><device-id>VTS0001</device-id><host>127.0.0.1</host></to>" +
                    "<display-name>120000</display-name></message>");
                station.ProcessOne();
                Assert.Equal(12, station.Receive()[11]); // the System response

                var started = 0;
                ClientType.GetEvent("CallStarted").AddEventHandler(station.Client, (EventHandler)((s, e) => started++));
                station.Send(8, 1, 3, "<message><audio-send><bitrate>64</bitrate></audio-send><audio-receive>" +
                    "<bitrate>64</bitrate><port>7078</port></audio-receive></message>", sender: 42);
                station.ProcessOne();
                Assert.Equal(1, started);
                var invite = station.Receive();
                Assert.Equal(2, invite[11]);
                Assert.Equal(180, (invite[28] << 8) | invite[29]); // InviteResponse
                var body = XDocument.Parse(Encoding.ASCII.GetString(invite, 32, invite.Length - 32));
                Assert.Equal("7078", body.Descendants("audio-receive").Elements("port").Single().Value);
                Assert.NotEqual("0", body.Descendants("audio-send").Elements("port").Single().Value);

                ClientType.GetMethod("Answer").Invoke(station.Client, null);
                var ack = station.Receive();
                Assert.Equal(8, ack[10]);
                Assert.Equal(200, (ack[28] << 8) | ack[29]); // Other
                Assert.Equal(42, ack[19]); // the apartment (the invite's sender id)
                Assert.EndsWith("42", XDocument.Parse(Encoding.ASCII.GetString(ack, 32, ack.Length - 32))
                    .Descendants("call-id").Single().Value);

                station.Send(8, 3, 4, "<message/>"); // the station's ACK: the call is up
                station.ProcessOne();
                ((IDisposable)station.Client).Dispose();
                Assert.Equal(10, station.Receive()[11]); // Bye
            }
        }

        private sealed class Station : IDisposable
        {
            private readonly UdpClient _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            public readonly object Client;
            private readonly int _clientPort;
            public readonly System.Collections.Generic.List<XDocument> Alarms = new System.Collections.Generic.List<XDocument>();

            public Station()
            {
                _socket.Client.ReceiveTimeout = 5000;
                // The client listens on the port its settings give (0 here: the system's choice, read back).
                Client = Activator.CreateInstance(ClientType, 0, "127.0.0.1", null, (Action<RawFrame>)(f => { }), false);
                var alarmEvent = ClientType.GetEvent("AlarmReceived");
                alarmEvent.AddEventHandler(Client, Delegate.CreateDelegate(alarmEvent.EventHandlerType, this,
                    typeof(Station).GetMethod("OnAlarm", BindingFlags.NonPublic | BindingFlags.Instance)));
                ClientType.GetMethod("Start").Invoke(Client, null);
                var transport = ClientType.GetField("_udpTransport", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Client);
                var udp = (UdpClient)transport.GetType().GetField("_udpClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(transport);
                _clientPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            }

            public int Port => ((IPEndPoint)_socket.Client.LocalEndPoint).Port;

            private void OnAlarm(object sender, EventArgs e)
            {
                Alarms.Add((XDocument)e.GetType().GetProperty("Content").GetValue(e));
            }

            public void Send(byte method, byte action, byte sequence, string xml, byte sender = 0)
            {
                var body = xml == null ? new byte[0] : Encoding.UTF8.GetBytes(xml);
                var packet = new byte[32 + body.Length];
                packet[0] = 238; packet[3] = 40;
                packet[6] = (byte)(body.Length >> 8); packet[7] = (byte)body.Length;
                packet[10] = method; packet[11] = action; packet[19] = sender; packet[23] = sequence;
                Buffer.BlockCopy(body, 0, packet, 32, body.Length);
                _socket.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, _clientPort));
            }

            // The client's polling step: it returns false until the datagram is there, then handles it.
            public void ProcessOne()
            {
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (!(bool)ClientType.GetMethod("ProcessPendingMessage").Invoke(Client, null))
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
                ((IDisposable)Client).Dispose();
                _socket.Close();
            }
        }

        private static readonly Guid TrueIpTi6000 = new Guid(BelravioPlugin.TrueIpModelGuid);

        // TrueIP TI-6000WD (BelravioPlugin): registered through the Belravio Melnonex-clone registration (CameraRegistration,
        // as the Bolid plug-in registers its type); its kit's Belravio multicast finder
        // (DHDiscovery3) comes with the plug-in's filter, which allows a device whose DHDiscover reply names Apla (or
        // Alpa) as its vendor and skips any other.
        [Fact]
        public void TrueIpKitAllowsADeviceWhoseDiscoveryReplyNamesTheAplaVendor()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[TrueIpTi6000];
            Assert.Equal("TrueIP TI-6000WD", type.DevTypeBrandName + " " + type.DevTypeModelName);
            var kit = type.GetDiscoveryKit();
            var filter = kit.Tools.First(t => t.Key is DHDiscovery3).Value;
            Func<string, DeviceInformation> found = reply => new DeviceInformation
            {
                IpAddress = "127.0.0.1", AdditionalParameters = { { DHDiscovery3.DiscoveryResponseKey, reply } }
            };

            Assert.Equal("admin", kit.AuthInformation.UserName);
            Assert.Equal(VerificationType.Allowed, filter.IdentifyDevice(found("{ \"params\" : { \"deviceInfo\" : { \"Vendor\" : \"ALPA\" } } }")));
            Assert.Equal(VerificationType.Skip, filter.IdentifyDevice(found("{ \"params\" : { \"deviceInfo\" : { \"Vendor\" : \"Other\" } } }")));
        }
    }
}
