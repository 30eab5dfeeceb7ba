using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudIntegration.PeerToPeer.SignalServerIntegration.Dto;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Client;
using Gardalor.ClientServer;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.CloudBroker;
using Gardalor.CloudIntegration.CloudGateway;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.CloudIntegration.PeerToPeer;
using Gardalor.CloudIntegration.Services;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration;
using Gardalor.MessengerBotIntegration.Responses;
using Gardalor.MessengerBotIntegrationDTO;
using MessengerBotIntegration;
using Xunit;

namespace Backend.Tests
{
    // The cloud's side of the server (047) against stand-ins on 127.0.0.1: the cloud gateway's REST requests
    // (CloudRequestExecutor); the server's link to the cloud's signal server (PeerToPeerManager over
    // SignalServerConnection and SystemInformationUpdater, against the running server and a cloud and signal server
    // stand-in); a peer link between a client (ServerPeerManager) and a server (PeerConnector) over the LiteNetLib
    // stand-in, each end finding its public end point through STUN; PeerServerService, the server's side of a client's
    // peer link, through which a request is answered by the running server's request manager through a network worker,
    // its answer coming back on the request's channel.
    public class CloudTests
    {
        [Fact]
        public void CloudRequestSendsAccountAndReadsOnlyOkAnswers()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            string authorization = null;
            var cloud = new HttpListener();
            cloud.Prefixes.Add(url);
            cloud.Start();
            var serving = Task.Run(() =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = cloud.GetContext();
                    var found = context.Request.Url.AbsolutePath.EndsWith("/signalserver");
                    if (found)
                        authorization = context.Request.Headers["Authorization"];
                    context.Response.StatusCode = found ? 200 : 404;
                    var body = Encoding.UTF8.GetBytes("{\"ServerUrl\":\"http://signal\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                var executor = new CloudRequestExecutor();
                var credentials = new CloudAccountCredentials("user@mail", "secret");
                var answer = executor.ExecuteRequestAsync<SignalServerInformation>(credentials, url + "api/v1/system/server/1/signalserver", HttpRequestMethod.GET, CancellationToken.None).Result;
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Equal("http://signal", answer.Data.ServerUrl);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user@mail:secret")), authorization);
                var missing = executor.ExecuteRequestAsync<SignalServerInformation>(credentials, url + "api/v1/other", HttpRequestMethod.GET, CancellationToken.None).Result;
                Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
                Assert.Null(missing.Data);
                Assert.True(serving.Wait(10000));
            }
            finally
            {
                cloud.Close();
            }
            // A cloud that does not answer reads as RequestTimeout.
            var unreachable = new CloudRequestExecutor().ExecuteRequestAsync(CloudAccountCredentials.EmptyCredentials, url + "api/v1/system/1", HttpRequestMethod.DELETE, CancellationToken.None).Result;
            Assert.Equal(HttpStatusCode.RequestTimeout, unreachable.StatusCode);
        }

        private sealed class CloudUrl : ICloudUrlProvider
        {
            public string Url;
            public string GetHostAddress() { return "127.0.0.1"; }
            public string GetBaseUrl() { return Url; }
        }

        private sealed class Peer : IPeerConnection
        {
            public event EventHandler<MessageReceivedEventArgs> MessageReceived { add { } remove { } }
            public event EventHandler<MessageDeliveredEventArgs> MessageDelivered { add { } remove { } }
            public event EventHandler<PeerDisconnectedEventArgs> PeerDisconnected { add { } remove { } }
            public event EventHandler PeerConnected { add { } remove { } }
            public IChannelPool ChannelPool => null;
            public IPEndPoint InternalEndPoint => new IPEndPoint(IPAddress.Parse("192.168.0.5"), 4001);
            public IPEndPoint ExternalEndPoint => new IPEndPoint(IPAddress.Parse("10.1.2.3"), 4002);
            public IPEndPoint RemoteEndPoint => null;
            public void Connect(IPEndPoint internalEndPoint, IPEndPoint externalEndPoint) { }
            public void Close(PeerCloseStatusCode statusCode) { }
            public void SendMessage(PeerMessageBase peerMessage) { }
        }

        // The server's peer side as the signal server connection sees it (PeerServerService's contract).
        private sealed class PeerServer : IMobileRegistry
        {
            public readonly List<string> Calls = new List<string>();
            public Task<IPeerConnection> ConnectPeerAsync(IPEndPoint clientInternalEndPoint, IPEndPoint clientExternalEndPoint, EncryptionInfo localEncryptionInfo, ServerConnectionDelayInfo delayInfo)
            {
                lock (Calls) Calls.Add("peer " + clientInternalEndPoint + " " + clientExternalEndPoint + " " + delayInfo.DelayServerConnectionMs);
                return Task.FromResult<IPeerConnection>(new Peer());
            }
            public void DisconnectAll(PeerCloseStatusCode closeStatusCode) { lock (Calls) Calls.Add("close " + closeStatusCode); }
        }

        internal static bool WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void WriteFrame(Stream stream, int opcode, byte[] payload)
        {
            var head = new List<byte> { (byte)(0x80 | opcode) };
            if (payload.Length < 126)
                head.Add((byte)payload.Length);
            else
            {
                head.Add(126);
                head.Add((byte)(payload.Length >> 8));
                head.Add((byte)payload.Length);
            }
            stream.Write(head.ToArray(), 0, head.Count);
            stream.Write(payload, 0, payload.Length);
        }

        private static void ReadExactly(Stream stream, byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
        }

        // One frame from the client (masked): its opcode and payload.
        private static Tuple<int, byte[]> ReadFrame(Stream stream)
        {
            var head = new byte[2];
            ReadExactly(stream, head);
            long length = head[1] & 0x7F;
            if (length == 126)
            {
                var ext = new byte[2];
                ReadExactly(stream, ext);
                length = (ext[0] << 8) | ext[1];
            }
            else if (length == 127)
            {
                var ext = new byte[8];
                ReadExactly(stream, ext);
                length = 0;
                foreach (var b in ext)
                    length = (length << 8) | b;
            }
            var mask = new byte[4];
            ReadExactly(stream, mask);
            var payload = new byte[length];
            ReadExactly(stream, payload);
            for (var i = 0; i < payload.Length; i++)
                payload[i] ^= mask[i % 4];
            return Tuple.Create(head[0] & 0x0F, payload);
        }

        // Enabled, the server (not its store's server: it tells the cloud no servers) asks the cloud for the signal
        // server of its system and server, opens the signal server's socket with the account and answers a client's
        // peer request with the peer's end points (the request id sent back); a close for refused credentials closes the
        // peers; stopped, it closes the socket and the peers.
        [Fact]
        public void PeerToPeerManagerLinksTheServerToTheSignalServerAndAnswersPeerRequests()
        {
            var cloudUrl = "http://127.0.0.1:" + FreePort();
            var cloudRequests = new List<string>();
            var cloud = new HttpListener();
            cloud.Prefixes.Add(cloudUrl + "/");
            cloud.Start();
            var signal = new TcpListener(IPAddress.Loopback, 0);
            signal.Start();
            var signalPort = ((IPEndPoint)signal.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = cloud.GetContext();
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream))
                            body = reader.ReadToEnd();
                        lock (cloudRequests)
                            cloudRequests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
                        var answer = Encoding.UTF8.GetBytes("{\"ServerUrl\":\"http://127.0.0.1:" + signalPort + "\"}");
                        context.Response.StatusCode = 200;
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            string handshake = null;
            string reply = null;
            var closedByServer = new ManualResetEventSlim();
            var closeCode = 0;
            var requestId = Guid.NewGuid();
            var signalDone = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var client = signal.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        handshake = head.ToString();
                        var key = "";
                        foreach (var line in handshake.Split(new[] { "\r\n" }, StringSplitOptions.None))
                            if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                                key = line.Substring(18).Trim();
                        string accept;
                        using (var sha1 = SHA1.Create())
                            accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                        var upgrade = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                        stream.Write(upgrade, 0, upgrade.Length);
                        var request = "{\"RequestId\":\"" + requestId + "\",\"InfoForServer\":{\"ClientConnectionInfo\":{\"ClientInternalAddress\":{\"Address\":\"192.168.1.20\",\"Port\":5000},"
                            + "\"ClientExternalAddress\":{\"Address\":\"203.0.113.7\",\"Port\":6000},\"ServerConnectionDelayInfo\":{\"IsNeedDelayServerConnection\":true,\"DelayServerConnectionMs\":3000}},"
                            + "\"EncryptionInfo\":{\"Key\":\"AQID\",\"EncryptionSalt\":\"BAU=\"}}}";
                        WriteFrame(stream, 2, Encoding.UTF8.GetBytes(request));
                        // The answer (a control frame may come first).
                        var frame = ReadFrame(stream);
                        while (frame.Item1 != 1 && frame.Item1 != 2)
                            frame = ReadFrame(stream);
                        reply = Encoding.UTF8.GetString(frame.Item2);
                        // The signal server refuses the account (its close code for it).
                        WriteFrame(stream, 8, new byte[] { 4000 >> 8, 4000 & 0xFF });
                        closedByServer.Set();
                        frame = ReadFrame(stream);
                        while (frame.Item1 != 8)
                            frame = ReadFrame(stream);
                        closeCode = frame.Item2.Length >= 2 ? (frame.Item2[0] << 8) | frame.Item2[1] : 0;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    signalDone.Set();
                }
            }) { IsBackground = true }.Start();

            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var serverId = reader.TryGetServerId();
                var common = reader.TryGetSingleServerConfig().Config;
                var superUser = AuthInfo.CreateFromStrings(common.SuperUser, common.SuperPass);
                // The store this server is attached to has another id than this server's (as for a server taken out of
                // its system), so it tells the cloud nothing of its servers.
                run.Services.Resolve<IConfigServiceHost>().StorageService.SaveStorageInfo(superUser, new StorageInfo(superUser, new ServerLocation("http://127.0.0.1:9000", null), Guid.NewGuid()));
                var config = reader.TryGetSingleServerConfig().Config;
                config.CloudSettings = new CloudSettings
                {
                    IsConnected = true,
                    CloudAccountCredentials = new CloudAccountCredentials("owner@mail", "secret"),
                    PeerToPeerSettings = new PeerToPeerSettings { SystemId = 7, IsPeerToPeerEnabled = true }
                };
                var cloudApi = new CloudSystemService(new CloudRequestExecutor(), new CloudUrl { Url = cloudUrl });
                var peerServer = new PeerServer();
                var manager = new PeerToPeerManager(new SignalServerConnection(cloudApi, peerServer), reader, new SystemInformationUpdater(cloudApi), peerServer);

                Assert.True(manager.UpdatePeerToPeerSettingsAsync(config).Wait(TimeSpan.FromSeconds(60)));
                lock (cloudRequests)
                {
                    Assert.Equal(new[] { "POST /api/v1/system/7/server/" + serverId + "/signalserver " }, cloudRequests);
                }
                Assert.True(closedByServer.Wait(TimeSpan.FromSeconds(30)));
                Assert.Contains("GET /videoServerWs?ServerId=" + serverId + " ", handshake);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("owner@mail:secret")), handshake);
                var response = JsonHelper.Deserialize<SignalServerResponse>(reply);
                Assert.Equal(requestId, response.RequestId);
                Assert.Equal("10.1.2.3", response.ServerInfo.ServerExternalAddress.Address);
                Assert.Equal(4001, response.ServerInfo.ServerInternalAddress.Port);
                Assert.True(WaitFor(() => { lock (peerServer.Calls) return peerServer.Calls.Contains("close Disconnected"); }));
                Assert.Equal("peer 192.168.1.20:5000 203.0.113.7:6000 3000", peerServer.Calls[0]);

                Assert.True(manager.StopPeerToPeerAsync().Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal("close None", peerServer.Calls[peerServer.Calls.Count - 1]);
                Assert.True(signalDone.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(1000, closeCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
                cloud.Close();
                signal.Stop();
            }
        }

        internal sealed class StunCloud : IScenarioRegistry
        {
            public int Port;

            public Task<CloudResponse<StunServerInformation>> GetStunServerInformationAsync()
            {
                return Task.FromResult(new CloudResponse<StunServerInformation>(HttpStatusCode.OK, new StunServerInformation { Host = "127.0.0.1", Port = Port }, ""));
            }
        }

        // The STUN server the cloud names: it answers a binding request with the address it saw.
        internal static UdpClient StartStun()
        {
            var stun = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var request = stun.Receive(ref from);
                        var answer = new byte[32];
                        answer[0] = 0x01;
                        answer[1] = 0x01;
                        answer[3] = 12;
                        Buffer.BlockCopy(request, 4, answer, 4, 16);
                        answer[21] = 0x20;
                        answer[23] = 8;
                        answer[25] = 0x01;
                        var port = from.Port ^ 0x2112;
                        answer[26] = (byte)(port >> 8);
                        answer[27] = (byte)port;
                        var address = from.Address.GetAddressBytes();
                        var cookie = new byte[] { 0x21, 0x12, 0xA4, 0x42 };
                        for (var i = 0; i < 4; i++)
                            answer[28 + i] = (byte)(address[i] ^ cookie[i]);
                        stun.Send(answer, answer.Length, from);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return stun;
        }

        // The cloud's signal server between the two: it hands the client's end points to the server's connector and
        // the server's end points and the link's keys to the client.
        private sealed class SignalServer : IPeerConnectionService
        {
            private readonly IGisRegistry _server;
            public IPeerConnection ServerPeer;
            public Guid AskedFor;

            public SignalServer(IGisRegistry server) { _server = server; }

            public async Task<PeerServerConnectionInfoForClient> GetPeerServerConnectionInfoAsync(CloudAccountCredentials credentials, Guid peerUniqueId, PeerClientConnectionInfo clientInformation)
            {
                AskedFor = peerUniqueId;
                var encryption = new EncryptionInfo { Key = new byte[] { 7, 1, 9 }, EncryptionSalt = new byte[] { 3, 5 } };
                ServerPeer = await _server.ConnectPeerAsync(clientInformation.ClientInternalAddress.GetEndPoint(), clientInformation.ClientExternalAddress.GetEndPoint(), encryption, clientInformation.ServerConnectionDelayInfo);
                return new PeerServerConnectionInfoForClient
                {
                    EncryptionInfo = encryption,
                    ServerConnectionInfo = new PeerServerConnectionInfo { ServerExternalAddress = new AddressInfo(ServerPeer.ExternalEndPoint), ServerInternalAddress = new AddressInfo(ServerPeer.InternalEndPoint) }
                };
            }
        }

        internal sealed class Account : CloudUserConnectionInformationProvider
        {
            public Guid ServerId;
            public CloudUserConnectionInformation GetConnectionInformation()
            {
                return new CloudUserConnectionInformation { MainServerConnectionInformation = new SystemServerConnectionInformation { SystemServerInformation = new SystemServerInformation { ServerGuid = ServerId } } };
            }
        }

        internal sealed class NoConfig : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return null; }
        }

        internal sealed class CredentialsChanged : CloudCredentialsChangedProcessor
        {
            public void NotifyConfigChanged() { }
        }

        // A client's peer link to the account's main server: both ends find their public end point through STUN, the
        // signal server trades them, both dial; the link stands and a message on a channel reaches the server (XORed
        // with the link's salt over the key's packet layer), and the client hears it was delivered.
        [Fact]
        public void ClientPeerLinkReachesTheServersPeerConnector()
        {
            var stun = StartStun();
            var handshaker = new StunEndPointDiscoverer(new StunCloud { Port = ((IPEndPoint)stun.Client.LocalEndPoint).Port });
            var signalServer = new SignalServer(new PeerConnector(handshaker));
            var serverId = Guid.NewGuid();
            var client = new ServerPeerManager(handshaker, signalServer, new MultiServerConfigReader(new NoConfig()), new CredentialsChanged(), new Account { ServerId = serverId });
            IPeerConnection peer = null;
            try
            {
                peer = client.GetOrCreatePeer(new CloudAccountCredentials("owner@mail", "secret"), "http://127.0.0.1:8080");
                Assert.Equal(serverId, signalServer.AskedFor);
                var received = new List<PeerMessageBase>();
                signalServer.ServerPeer.MessageReceived += (s, e) => { lock (received) received.Add(e.Message); };
                var delivered = new ManualResetEventSlim();
                peer.MessageDelivered += (s, e) => delivered.Set();
                Assert.True(WaitFor(() => { try { return signalServer.ServerPeer.RemoteEndPoint != null; } catch (InvalidOperationException) { return false; } }));
                var requestId = Guid.NewGuid();
                peer.SendMessage(new PeerMessageBase { ChannelId = 3, RequestId = requestId });
                Assert.True(WaitFor(() => { lock (received) return received.Count == 1; }));
                Assert.Equal(3, received[0].ChannelId);
                Assert.Equal(requestId, received[0].RequestId);
                Assert.True(delivered.Wait(TimeSpan.FromSeconds(30)));
                // The same server's link is kept for the next request.
                Assert.Same(peer, client.GetOrCreatePeer(new CloudAccountCredentials("owner@mail", "secret"), "http://127.0.0.1:8080"));
            }
            finally
            {
                peer?.Close(PeerCloseStatusCode.None);
                signalServer.ServerPeer?.Close(PeerCloseStatusCode.None);
                stun.Close();
            }
        }

        // The cloud's signal server between a client and the server's PeerServerService.
        private sealed class PeerServiceSignalServer : IPeerConnectionService
        {
            private readonly IMobileRegistry _server;
            public IPeerConnection ServerPeer;

            public PeerServiceSignalServer(IMobileRegistry server) { _server = server; }

            public async Task<PeerServerConnectionInfoForClient> GetPeerServerConnectionInfoAsync(CloudAccountCredentials credentials, Guid peerUniqueId, PeerClientConnectionInfo clientInformation)
            {
                var encryption = new EncryptionInfo { Key = new byte[] { 9, 4, 2 }, EncryptionSalt = new byte[] { 6, 1 } };
                ServerPeer = await _server.ConnectPeerAsync(clientInformation.ClientInternalAddress.GetEndPoint(), clientInformation.ClientExternalAddress.GetEndPoint(), encryption, clientInformation.ServerConnectionDelayInfo);
                return new PeerServerConnectionInfoForClient
                {
                    EncryptionInfo = encryption,
                    ServerConnectionInfo = new PeerServerConnectionInfo { ServerExternalAddress = new AddressInfo(ServerPeer.ExternalEndPoint), ServerInternalAddress = new AddressInfo(ServerPeer.InternalEndPoint) }
                };
            }
        }

        // A binary request over the peer link: its first message, its body, then the answer's frames up to the last one
        // (its bytes and status code).
        private static Tuple<int, byte[]> Send(IPeerConnection peer, object request)
        {
            var channel = peer.ChannelPool.Acquire();
            var requestId = Guid.NewGuid();
            var frames = new List<PeerFrameMessage>();
            EventHandler<MessageReceivedEventArgs> onMessage = (s, e) =>
            {
                var frame = e.Message as PeerFrameMessage;
                if (frame != null && frame.RequestId == requestId)
                    lock (frames) frames.Add(frame);
            };
            peer.MessageReceived += onMessage;
            try
            {
                peer.SendMessage(new InitializeRequestPeerMessage { ChannelId = channel, RequestId = requestId, PeerRequestData = new PeerRequestData { Url = "/" } });
                peer.SendMessage(new PeerFrameMessage { ChannelId = channel, RequestId = requestId, Data = BinarySerializer.Serialize(request), IsLast = true });
                Assert.True(CloudTests.WaitFor(() => { lock (frames) return frames.Any(f => f.IsLast); }));
                lock (frames)
                {
                    Assert.All(frames, f => Assert.Equal(channel, f.ChannelId));
                    var body = frames.Where(f => f.Data != null).SelectMany(f => f.Data).ToArray();
                    return Tuple.Create(frames.Last().StatusCode, body);
                }
            }
            finally
            {
                peer.MessageReceived -= onMessage;
                peer.ChannelPool.Dispose(channel);
            }
        }

        // The super user's time request over the peer link is answered with the server's time; wrong credentials get
        // 401, as over HTTP.
        [Fact]
        public void RequestOverAPeerLinkIsAnsweredByTheRunningServer()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var stun = CloudTests.StartStun();
            IPeerConnection peer = null;
            PeerServerService peerServer = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var common = run.Services.Resolve<ISingleServerConfigReader>().TryGetSingleServerConfig().Config;
                var superUser = AuthInfo.CreateFromStrings(common.SuperUser, common.SuperPass);
                var handshaker = new StunEndPointDiscoverer(new CloudTests.StunCloud { Port = ((IPEndPoint)stun.Client.LocalEndPoint).Port });
                peerServer = new PeerServerService(new PeerConnector(handshaker), run.Services.Resolve<IAuthorizator>(), new ProxyConnectionChecker(), run.Services.Resolve<DisabledFeaturesInfoProvider>());
                peerServer.SetWorkerObserver(run.Services.Resolve<ClientServerMgr>());
                var signalServer = new PeerServiceSignalServer(peerServer);
                var client = new ServerPeerManager(handshaker, signalServer, new MultiServerConfigReader(new CloudTests.NoConfig()), new CloudTests.CredentialsChanged(), new CloudTests.Account { ServerId = Guid.NewGuid() });
                peer = client.GetOrCreatePeer(new CloudAccountCredentials("owner@mail", "secret"), "http://127.0.0.1:8080");
                Assert.True(CloudTests.WaitFor(() => { try { return signalServer.ServerPeer.RemoteEndPoint != null; } catch (InvalidOperationException) { return false; } }));

                var before = DateTime.UtcNow;
                var answer = Send(peer, new SetOrGetTimeRequest("http://127.0.0.1:8080/", superUser, SetOrGetTimeRequest.SetOrGetTimeAction.Get, 0));
                Assert.Equal(200, answer.Item1);
                var status = BinarySerializer.Deserialize<SetOrGetTimeRequest.McTimeStatus>(answer.Item2);
                Assert.InRange(new DateTime(status.UtcTicks, DateTimeKind.Utc), before.AddSeconds(-1), DateTime.UtcNow.AddSeconds(1));

                var refused = Send(peer, new SetOrGetTimeRequest("http://127.0.0.1:8080/", AuthInfo.CreateFromStrings("nobody", "x"), SetOrGetTimeRequest.SetOrGetTimeAction.Get, 0));
                Assert.Equal(401, refused.Item1);
                Assert.Empty(refused.Item2);
            }
            finally
            {
                peer?.Close(PeerCloseStatusCode.None);
                peerServer?.DisconnectAll(PeerCloseStatusCode.None);
                stun.Close();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The peer's public endpoint (047's StunEndPointDiscoverer): the STUN server the cloud names answers a binding
        // request from the peer's socket with the address it saw (a STUN stand-in on 127.0.0.1 inside the test).
        [Fact]
        public void PeerHandshakeTakesThePublicEndPointTheStunServerSaw()
        {
            var stun = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var serving = new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var request = stun.Receive(ref from);
                        var answer = new byte[32];
                        answer[0] = 0x01;
                        answer[1] = 0x01;
                        answer[3] = 12;
                        Buffer.BlockCopy(request, 4, answer, 4, 16);
                        answer[21] = 0x20;
                        answer[23] = 8;
                        answer[25] = 0x01;
                        var port = from.Port ^ 0x2112;
                        answer[26] = (byte)(port >> 8);
                        answer[27] = (byte)port;
                        var address = from.Address.GetAddressBytes();
                        var cookie = new byte[] { 0x21, 0x12, 0xA4, 0x42 };
                        for (var i = 0; i < 4; i++)
                            answer[28 + i] = (byte)(address[i] ^ cookie[i]);
                        stun.Send(answer, answer.Length, from);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true };
            serving.Start();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                var discoverer = new StunEndPointDiscoverer(new StunCloud { Port = ((IPEndPoint)stun.Client.LocalEndPoint).Port });
                var handshake = discoverer.PerformHandshake(socket);
                Assert.True(handshake.Wait(20000));
                Assert.True(handshake.Result.Enabled);
                Assert.Equal(socket.LocalEndPoint, handshake.Result.LocalEndPoint);
                Assert.Equal(((IPEndPoint)socket.LocalEndPoint).Port, handshake.Result.RemoteEndPoint.Port);
            }
            finally
            {
                socket.Close();
                stun.Close();
            }
        }
    }
}
