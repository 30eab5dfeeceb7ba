using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // 081's server-info and time-sync requests, registered by ChannelModule and answered by the running server (as
    // ClientServerCommandsTests runs it).
    [Collection("Environment.ExitCode")]
    public class ServerInfoAndTimeRequestsTests
    {
        [Fact]
        public void TheRunningServerTellsAnyoneWhoItIs()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();

                // No credentials, no licence: one ServerInfoEx naming this server.
                var answer = ServerExecutor.Send(new ServerInfoRequest("http://127.0.0.1:" + port + "/"));
                var info = Assert.IsType<ServerInfoEx>(Assert.Single(answer));
                Assert.Equal(ServerContext.GetServerId(), info.ServerId);
                Assert.Equal(port, info.ServerPort);
                // The client is told the address it came from.
                Assert.Equal("127.0.0.1", info.ClientIp);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        [Fact]
        public void OnlyTheSuperUserHasTheServerSetItsClockByTheClientsComputer()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            // The server's other threads trace too: the log is written under the synchronised writer's lock.
            var log = new StringWriter();
            var writer = TextWriter.Synchronized(log);
            var listener = new TextWriterTraceListener(writer);
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // Registered (not 404), but it needs the licence.
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new SyncTimeRequest(url, root)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                // Through the server's locator: an operator is refused once the configuration exists.
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.IPv6Loopback, 50124), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var byOperator = new SyncTimeRequest(url, AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass")));
                Assert.Throws<ServerAccessDeniedException>(() => locator.ProcessRequest(byOperator, new RequestParameters(client, null, null, null, null, byOperator.AuthInfo, null)).Process(byOperator));

                // The super user's request reaches the clock, which takes no computer name with ':' into the net
                // command: the failure is logged, the request answered.
                Trace.Listeners.Add(listener);
                var byRoot = new SyncTimeRequest(url, root);
                Assert.Empty(locator.ProcessRequest(byRoot, new RequestParameters(client, null, null, null, null, root, null)).Process(byRoot));
                listener.Flush();
                string text;
                lock (writer)
                    text = log.ToString();
                Assert.Contains("SyncTimeRequestProcessor", text);
                Assert.Contains("::1", text);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        [Fact]
        public void AClientsEventBatchIsMarkedWithItsClientAndUserAndWrongCredentialsAreSkipped()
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
                Func<Gardalor.RealTimeFrameProviding.GenerateEventCommand> systemEvent = () => new Gardalor.RealTimeFrameProviding.GenerateEventCommand(
                    Gardalor.RealTimeFrameProviding.CoreEvent.CreateSystemEvent(null, null, Gardalor.RealTimeFrameProviding.EventCategories.System));

                // Registered (not 404), but the batch needs the licence; the multicast keep-alive does not, and with
                // no multicast sender made it is answered with nothing.
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new MultipleCommandsRequest(url, new[] { systemEvent() }, op)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
                Assert.Empty(ServerExecutor.Send(new KeepAliveMulticastRequest(url, Guid.NewGuid(), op, StreamTypes.Main, Guid.NewGuid())));

                // Through the server's locator: a system event's command runs on no channel; it is marked with the
                // client's name and user.
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50125), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty) { UserName = "op" };
                var command = systemEvent();
                var batch = new MultipleCommandsRequest(url, new[] { command }, op);
                Assert.Empty(locator.ProcessRequest(batch, new RequestParameters(client, null, null, null, null, op, null)).Process(batch));
                Assert.Equal(("127.0.0.1" + "op").GetHashCode(), command.ClientId);

                // A command under wrong credentials is skipped, not run.
                var skipped = systemEvent();
                var wrong = new MultipleCommandsRequest(url, new[] { skipped }, AuthInfo.CreateFromStrings("op", "wrong"));
                Assert.Empty(locator.ProcessRequest(wrong, new RequestParameters(client, null, null, null, null, wrong.AuthInfo, null)).Process(wrong));
                Assert.Equal(0, skipped.ClientId);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
