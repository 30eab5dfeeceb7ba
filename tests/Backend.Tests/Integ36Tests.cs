using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.CloudIntegration.PeerToPeer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // 047's PeerServerService: the server's side of a client's peer link. A client (ServerPeerManager) links to it through
    // the cloud's signal server (a stand-in handing the client's end points to the peer service and the server's back)
    // and STUN (Integ17Tests' stand-in); a request sent over the link is answered by the running server's request manager
    // through a network worker, its answer coming back on the request's channel.
    [Collection("Environment.ExitCode")]
    public class Integ36Tests
    {
        private sealed class SignalServer : IPeerConnectionService
        {
            private readonly IMobileRegistry _server;
            public IPeerConnection ServerPeer;

            public SignalServer(IMobileRegistry server) { _server = server; }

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
                Assert.True(Integ17Tests.WaitFor(() => { lock (frames) return frames.Any(f => f.IsLast); }));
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
            var stun = Integ17Tests.StartStun();
            IPeerConnection peer = null;
            PeerServerService peerServer = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var common = run.Services.Resolve<ISingleServerConfigReader>().TryGetSingleServerConfig().Config;
                var superUser = AuthInfo.CreateFromStrings(common.SuperUser, common.SuperPass);
                var handshaker = new StunEndPointDiscoverer(new Integ17Tests.StunCloud { Port = ((IPEndPoint)stun.Client.LocalEndPoint).Port });
                peerServer = new PeerServerService(new PeerConnector(handshaker), run.Services.Resolve<IAuthorizator>(), new ProxyConnectionChecker(), run.Services.Resolve<DisabledFeaturesInfoProvider>());
                peerServer.SetWorkerObserver(run.Services.Resolve<ClientServerMgr>());
                var signalServer = new SignalServer(peerServer);
                var client = new ServerPeerManager(handshaker, signalServer, new MultiServerConfigReader(new Integ17Tests.NoConfig()), new Integ17Tests.CredentialsChanged(), new Integ17Tests.Account { ServerId = Guid.NewGuid() });
                peer = client.GetOrCreatePeer(new CloudAccountCredentials("owner@mail", "secret"), "http://127.0.0.1:8080");
                Assert.True(Integ17Tests.WaitFor(() => { try { return signalServer.ServerPeer.RemoteEndPoint != null; } catch (InvalidOperationException) { return false; } }));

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
    }
}
