using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.ClientServer;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using InteractiveSearch.Common.CrossCameraTracking;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Track17Tests
    {
        // The running server answers a client's cross-camera tracking step (CrossCameraTrackingProcessStepRequest) with
        // 088's step processor, built by its locator beside the interactive search processor; the step splits the
        // search into one search a channel over the server's archive, so a server without one cannot start it.
        [Fact]
        public void RunningServerAnswersACrossCameraTrackingStepWithItsProcessor()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "operator", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var user = AuthInfo.CreateFromStrings("operator", MD5Helper.MD5Hash("pass"));
                var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                var rights = ArchiveProvidingServerTests.RightsConfig(run);
                rights.ChannelsBindings[door.Id] = new ChannelBindings();
                var channel = new InteractiveSearchChannelParams { Channel = door.Id, FromTime = DateTime.UtcNow.AddHours(-1), ToTime = DateTime.UtcNow };
                var search = new InteractiveSearchParams
                {
                    ChannelParams = new List<InteractiveSearchChannelParams> { channel },
                    IndexatorParams = new IndexatorSearchParams(),
                    objectsNum = 10
                };
                var request = new CrossCameraTrackingProcessStepRequest(Guid.NewGuid().ToString(), user, search, ArchiveTypes.MainArchive);
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50127), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);

                var processor = run.Services.Resolve<IRequestProcessorLocator>().ProcessRequest(request, new RequestParameters(client, null, null, null, null, user, null));
                Assert.IsAssignableFrom<CrossCameraTrackingStepRequestProcessor>(processor);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Equal("archive", Assert.Throws<ArgumentNullException>(() => processor.Process(request)).ParamName);
                Assert.Single(search.ChannelParams);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
