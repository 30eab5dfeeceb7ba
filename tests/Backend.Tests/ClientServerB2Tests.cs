using System;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer.ServerUpdate;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using Xunit;

namespace Backend.Tests
{
    // 081's binary requests of this pass, answered on the running server through its processor locator (over the wire
    // they need the licence: 403 without a key).
    [Collection("Environment.ExitCode")]
    public class ClientServerB2Tests
    {
        // ConnectionModule registers GetOutputSoundCodecRequestProcessor; the codec is asked of the channel's device
        // type as the plug-ins registered it (PluginFactory's registry), and only for a channel this server holds.
        [Fact]
        public void TheOutputSoundCodecIsRefusedForAChannelTheServerDoesNotHold()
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

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50127), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var request = new GetOutputSoundCodecRequest(new ServerUrls(url), Guid.NewGuid(), op);
                var processor = locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, op, null));
                Assert.IsType<GetOutputSoundCodecRequestProcessor>(processor);
                Assert.Throws<GardalorException>(() => processor.Process(request).Cast<object>().ToList());
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
            // Another server's web-socket address as 081's multi-server connections make it from its HTTP addresses: the
        // same host and port under ws (wss for https) at /webapi/ws; two infos of the same server and user are equal
        // (the URLs compared by value: it compared them by reference, so no two infos were ever equal).
        [Fact]
        public void AServersWebSocketAddressIsItsHttpAddressUnderTheWebSocketScheme()
        {
            var auth = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
            var info = new WebSocketConnectionInfo(new ServerUrls("http://127.0.0.1:8080", "https://127.0.0.1:8443/"), auth);
            Assert.Equal("ws://127.0.0.1:8080/webapi/ws", info.WebSocketUrls.LocalUrl);
            Assert.Equal("wss://127.0.0.1:8443/webapi/ws", info.WebSocketUrls.ExternalUrl);
            Assert.Equal("ws://127.0.0.1/webapi/ws", new WebSocketConnectionInfo(new ServerUrls("127.0.0.1"), auth).WebSocketUrls.LocalUrl);
            Assert.True(info.Equals(new WebSocketConnectionInfo(new ServerUrls("http://127.0.0.1:8080", "https://127.0.0.1:8443/"), auth)));
            Assert.False(info.Equals(new WebSocketConnectionInfo(new ServerUrls("http://127.0.0.1:8081"), auth)));
            Assert.Throws<ArgumentNullException>(() => new WebSocketConnectionInfo(new ServerUrls((string)null), auth));
        }
            // ServiceModule registers RunServerRevertRequestProcessor over the server's ServerUpdateService (its
        // ServerUpdateController: RunRevert is the service's RevertUpdate): a user who may configure is refused while
        // no previous server folder stands beside this one (no revert possible); one who may not is refused access.
        [Fact]
        public void ARevertIsRefusedWithoutAPreviousServerAndToAUserWhoMayNotConfigure()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "admin", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Admins", CanConfigure = true } });
                config.AddUser(new User { Name = "viewer", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Viewers" } });
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50128), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);

                var admin = AuthInfo.CreateFromStrings("admin", MD5Helper.MD5Hash("pass"));
                var request = new RunServerRevertRequest(url, admin);
                var processor = locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, admin, null));
                Assert.IsType<RunServerRevertRequestProcessor>(processor);
                Assert.Throws<ServerUpdateStateException>(() => processor.Process(request));

                var viewer = AuthInfo.CreateFromStrings("viewer", MD5Helper.MD5Hash("pass"));
                var refused = new RunServerRevertRequest(url, viewer);
                Assert.Throws<ServerAccessDeniedException>(() => locator.ProcessRequest(refused, new RequestParameters(client, null, null, null, null, viewer, null)).Process(refused));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
