using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // Issue 5 (part b2): a client asks the running main server for a channel's archive frames and fragments. The
    // archive module registers the processors; over HTTP they need the licence (403 without a key, not 404); the
    // server's request locator hands the same request to its processor, which checks the user's archive rights first.
    // Without a licence the server makes no archive, so an allowed request is answered with nothing.
    [Collection("Environment.ExitCode")]
    public class ArchiveProvidingServerTests
    {
        [Fact]
        public void RunningServerChecksTheArchiveRightsBeforeStreamingArchiveFrames()
        {
            var channel = Guid.NewGuid();
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = run.Services.Resolve<ServerStateHolder>();
                for (var i = 0; i < 300 && state.GetServerState() != ServerStates.Failed; i++)
                    Thread.Sleep(100);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var guards = new UserGroup { Name = "Guards" };
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = guards });
                // The rights are the configuration storage's (RequestAccessValidator reads its configuration).
                var stored = run.Services.Resolve<IConfigServiceHost>().ConfigStorageService.GetConfig();
                stored.ChannelsBindings[channel] = new ChannelBindings();
                stored.ChannelsBindings[channel].ForbiddenGroupsArchive.Add(guards);
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var guard = AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var link = new FrameLink(channel, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), null);
                Func<AuthInfo, ArchiveFramesRequest> requestOf = auth => new ArchiveFramesRequest(url,
                    new ArchiveFramesReceiverParams(Guid.NewGuid(), channel, link, null, Guid.NewGuid(), true, 1, false, false, false, false, SearchTypes.After, false),
                    10, auth, ArchiveTypes.Archive);

                WebException refused = null;
                for (var attempt = 0; attempt < 3 && (refused == null || refused.Response == null); attempt++)
                {
                    if (attempt > 0)
                        Thread.Sleep(1000);
                    refused = Assert.Throws<WebException>(() => ServerExecutor.Send(requestOf(root)));
                }
                Assert.True(refused.Response != null, refused.Status + ": " + refused.Message);
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50124), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                Func<ArchiveFramesRequest, IServerRequestProcessor> processorOf = request =>
                    locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, request.AuthInfo, null));

                // The guards' group is forbidden the channel's archive.
                var byGuard = requestOf(guard);
                Assert.Throws<GardalorException>(() => processorOf(byGuard).Process(byGuard));

                // The super user may read any archive; the server without an archive ends the stream empty.
                var byRoot = requestOf(root);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Empty(processorOf(byRoot).Process(byRoot));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
