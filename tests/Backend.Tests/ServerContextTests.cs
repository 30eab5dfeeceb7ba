using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // Processors that read ServerContext, answered by the running main server (as ServerStartTests runs it). With no
    // licence key the server makes no multicast sender (ServerContext.GetVideoIn is null): a client leaving a
    // channel's multicast stream is answered with nothing; the archive info needs the licence and is refused.
    [Collection("Environment.ExitCode")]
    public class ServerContextTests
    {
        [Fact]
        public void TheRunningServerAnswersAClientLeavingAMulticastStreamAndRefusesArchiveInfoWithoutALicence()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<Gardalor.Config.ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var auth = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                Assert.Empty(ServerExecutor.Send(new ExitMulticastRequest(url, Guid.NewGuid(), auth, StreamTypes.Main, Guid.NewGuid())));
                Assert.Null(ServerContext.GetVideoIn());
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new ArchiveServerInfoRequest(url, auth, ArchiveChannelType.Main)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
