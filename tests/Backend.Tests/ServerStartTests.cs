using System;
using System.Net;
using System.Threading;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The main server as ServiceStartup.Run starts it (build/Server's Main): the ServerHost in its ServiceWrapper, run
    // by CameraServiceFactory over SingleServerConfigModule's modules. With no licence key (the dongle stand-ins find
    // none) the server's own start sets the state Failed; its client-server port still answers, and the run stops and
    // releases the host.
    [Collection("Environment.ExitCode")]
    public class ServerStartTests
    {
        [Fact]
        public void ServerStartsWithoutAKeyAnswersOnItsPortAndStops()
        {
            var host = new ServerHost();
            var wrapper = new ServiceWrapper(host, new ServiceInstaller("GalsaVel"));
            var stopped = false;
            wrapper.Stopped += (s, e) => stopped = true;
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(wrapper, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                Assert.Equal(Gardalor.ServerStates.Failed, state.GetServerState());

                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                // The client-server port opens on the start's own thread, which on a loaded machine may come after the
                // state is set: a refused connection is tried again for up to 10 s.
                string answer = null;
                for (var i = 0; answer == null; i++)
                {
                    try
                    {
                        using (var client = new WebClient())
                            answer = client.DownloadString("http://127.0.0.1:" + port + "/websocketsupport");
                    }
                    catch (WebException) when (i < 100)
                    {
                        Thread.Sleep(100);
                    }
                }
                Assert.Contains("<IsWebSocketSupported>false</IsWebSocketSupported>", answer);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
            Assert.True(stopped);
        }
    }
}
