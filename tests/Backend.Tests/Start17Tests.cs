using System;
using System.Net;
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Start17Tests
    {
        // The running server answers a client's start of a cross-camera tracking (CrossCameraTrackingStartRequest) with
        // 107's start processor, built by its locator beside the step processor. A user allowed the channel's archive
        // passes the validator; the processor then reads the server's archive for the start frame's links, so a server
        // without one cannot answer. A user whose group may not see the channel's archive, or a channel the
        // configuration does not bind, is refused before any work starts.
        [Fact]
        public void RunningServerAnswersATrackingStartWithItsProcessorForAnAllowedUserOnly()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var operators = new UserGroup { Name = "Operators" };
                var guards = new UserGroup { Name = "Guards" };
                config.AddUser(new User { Name = "operator", PassHash = MD5Helper.MD5Hash("pass"), Group = operators });
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = guards });
                var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                var bindings = new ChannelBindings();
                bindings.ForbiddenGroupsArchive.Add(guards);
                ArchiveProvidingServerTests.RightsConfig(run).ChannelsBindings[door.Id] = bindings;
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50127), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                Func<string, Guid, CrossCameraTrackingStartRequest> start = (name, channelId) => new CrossCameraTrackingStartRequest("localhost", channelId,
                    AuthInfo.CreateFromStrings(name, MD5Helper.MD5Hash("pass")),
                    new CrossCameraTrackingStartParameters { ChannelId = channelId, OriginalFrameUtcTime = DateTime.UtcNow.AddMinutes(-1), IsStart = true });
                Func<CrossCameraTrackingStartRequest, IServerRequestProcessor> build = request =>
                    locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, request.AuthInfo, null));

                var allowed = start("operator", door.Id);
                var processor = build(allowed);
                Assert.IsType<CrossCameraTrackingStartRequestProcessor>(processor);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Equal("archive", Assert.Throws<ArgumentNullException>(() => processor.Process(allowed)).ParamName);

                var refused = start("guard", door.Id);
                Assert.IsType<ServerAccessDeniedException>(Record.Exception(() => build(refused).Process(refused)));
                var unknown = start("operator", Guid.NewGuid());
                // The validator's look-up of the channel's bindings fails, and it answers with that error.
                Assert.IsType<System.Collections.Generic.KeyNotFoundException>(Record.Exception(() => build(unknown).Process(unknown)));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
