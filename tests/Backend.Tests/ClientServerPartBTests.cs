using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // 081's web-socket stream-statistics command on the running server (as ServerInfoAndTimeRequestsTests runs it):
    // ConnectionModule registers the command's processor and StreamsStatisticsService, which asks this server's own
    // HTTP API (127.0.0.1, the configured client-server port) for the cameras' statistics.
    [Collection("Environment.ExitCode")]
    public class ClientServerPartBTests
    {
        private sealed class Connection : ConnectionController
        {
            public readonly List<CommandResponse> Sent = new List<CommandResponse>();
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass")); }
            public Task SendResponseAsync(CommandResponse response) { lock (Sent) Sent.Add(response); return Task.CompletedTask; }
            public Task CloseConnectionAsync(WebSocketCloseStatus closeStatus, string statusDescription) { return Task.CompletedTask; }
        }

        [Fact]
        public void TheStreamStatisticsCommandReportsEachCameraWaitingWhileTheServersApiGivesNoStatistics()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                Assert.True(run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() > 0);

                var processors = run.Services.Resolve<ICommandProcessor>();
                var connection = new Connection();
                var requestId = Guid.NewGuid();
                var cameras = new[] { Guid.NewGuid(), Guid.NewGuid() };
                var command = "{\"requestId\":\"" + requestId + "\",\"commandType\":9,\"parameters\":{\"camerasIds\":[\"" + cameras[0] + "\",\"" + cameras[1] + "\"]}}";
                try
                {
                    // The server's API has no "streamsstatistics" method: the answer is no statistics, so each camera
                    // asked for is reported waiting, with a success code.
                    Assert.True(processors.ProcessCommand(CommandType.GetStreamsStatistics, connection).ProcessCommandAsync(command).Wait(20000));
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                }

                var answer = Assert.Single(connection.Sent);
                Assert.Equal(requestId, answer.RequestId);
                Assert.Equal(MessageCode.Success, answer.MessageCode);
                var statistics = (JArray)JObject.Parse(Encoding.UTF8.GetString(answer.Payload))["CamerasStatistics"];
                Assert.Equal(2, statistics.Count);
                Assert.Equal(cameras[0], (Guid)statistics[0]["CameraId"]);
                Assert.Equal("Waiting", (string)statistics[0]["Status"]);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    

        [Fact]
        public void ACameraStreamsInfoRequestIsAnsweredWithTheRunningCamerasOnly()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var op = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // Through the server's locator (over the wire it needs the licence, 403 without a key; the port is the
                // configured one, which other servers on this machine may hold): one answer, with no camera while none
                // runs (no key, no channel).
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50126), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var request = new CameraStreamsInfoRequest(url, op);
                var answer = Assert.IsType<CameraStreamsInfoRequestResponse>(Assert.Single(locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, op, null)).Process(request).Cast<object>()));
                Assert.Empty(answer.CamerasStreamsInfo);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    

        // A remote client connection another server counts here (web-socket commands through the running server's
        // command processors): a user's clients are taken up to the group's limit; a client already counted is taken
        // again; a removed connection frees its place.
        [Fact]
        public void RemoteClientConnectionsAreCountedPerUserUpToTheGroupsLimit()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                // The start goes on in the background: stopped before it ends, it would open the server's port after the stop.
                var state = ServerRuns.WaitForStart(run);
                var processors = run.Services.Resolve<ICommandProcessor>();
                var connection = new Connection();
                var server = Guid.NewGuid();
                var first = Guid.NewGuid();
                var second = Guid.NewGuid();
                Func<Guid, bool> tryAdd = client =>
                {
                    var id = Guid.NewGuid();
                    var json = "{\"requestId\":\"" + id + "\",\"commandType\":10,\"serverId\":\"" + server + "\",\"clientId\":\"" + client
                        + "\",\"user\":{\"Name\":\"op\",\"Group\":{\"Name\":\"Operators\",\"LimitOfClientConnectionsPerUser\":1}}}";
                    Assert.True(processors.ProcessCommand(CommandType.TryAddClientConnection, connection).ProcessCommandAsync(json).Wait(5000));
                    CommandResponse answer;
                    lock (connection.Sent)
                        answer = Assert.Single(connection.Sent, r => r.RequestId == id);
                    Assert.Equal(MessageCode.Result, answer.MessageCode);
                    return (bool)JObject.Parse(Encoding.UTF8.GetString(answer.Payload))["IsAddedClientConnection"];
                };
                try
                {
                    Assert.True(tryAdd(first));
                    Assert.True(tryAdd(first));
                    Assert.False(tryAdd(second));

                    var removeId = Guid.NewGuid();
                    var remove = "{\"requestId\":\"" + removeId + "\",\"commandType\":12,\"serverId\":\"" + server
                        + "\",\"expiredClientConnections\":[{\"ClientId\":\"" + first + "\",\"UserName\":\"op\"}]}";
                    Assert.True(processors.ProcessCommand(CommandType.RemoveClientsConnections, connection).ProcessCommandAsync(remove).Wait(5000));
                    lock (connection.Sent)
                        Assert.Equal(MessageCode.Success, Assert.Single(connection.Sent, r => r.RequestId == removeId).MessageCode);
                    Assert.True(tryAdd(second));
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                }
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // 081's ExpiryTimer (an ONVIF subscription's termination timer): moved later, it closes its owner only at the new
        // time, and once. The owner is an IAsyncClosable (internal), answered here through a remoting proxy.
        private sealed class ClosableOwner : System.Runtime.Remoting.Proxies.RealProxy
        {
            public int Closes;
            public ClosableOwner(Type contract) : base(contract) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                if (call.MethodName == "CloseAsync")
                    Interlocked.Increment(ref Closes);
                return new System.Runtime.Remoting.Messaging.ReturnMessage(Task.FromResult(0), null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ARescheduledExpiryTimerClosesItsOwnerOnlyAtTheNewTimeAndOnce()
        {
            var assembly = typeof(ClientServerMgr).Assembly;
            var owner = new ClosableOwner(assembly.GetType("IAsyncClosable", true));
            var timer = (IDisposable)Activator.CreateInstance(assembly.GetType("ExpiryTimer", true),
                owner.GetTransparentProxy(), DateTime.UtcNow.AddMilliseconds(200).Ticks);
            try
            {
                timer.GetType().GetMethod("Reschedule").Invoke(timer, new object[] { DateTime.UtcNow.AddMilliseconds(900).Ticks });
                Thread.Sleep(500);
                Assert.Equal(0, owner.Closes);
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (owner.Closes == 0 && DateTime.UtcNow < deadline)
                    Thread.Sleep(20);
                Thread.Sleep(300);
                Assert.Equal(1, owner.Closes);
            }
            finally
            {
                timer.Dispose();
            }
        }
    }
}
