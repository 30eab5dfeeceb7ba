using System;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // The server's web session (AuthSession, as ServerHost's start opens it on its port): what the configuration
    // storage hands over (the registry's request manager) serves the session's port once it is open, until released.
    [Collection("Environment.ExitCode")]
    public class ServerHostWebSessionTests
    {
        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public ClientServerMgr Manager;

            public void Construct(IServiceLocator serviceLocator)
            {
                Manager = serviceLocator.Resolve<ClientServerMgr>();
            }

            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { Manager.Dispose(); }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void AnOpenSessionServesItsPortUntilReleased()
        {
            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var port = FreePort();
                var url = "http://127.0.0.1:" + port + "/clientaccesspolicy.xml";
                var session = new AuthSession(port, 0, "test", null);
                session.StoreAuthResult(app.Manager);
                Assert.True(session.IsOpen());
                Assert.Contains(session, AuthSession.GetSessionsByGuid().Values);
                using (var client = new WebClient())
                    Assert.Contains("<access-policy>", client.DownloadString(url));

                session.Release();
                Assert.DoesNotContain(session, AuthSession.GetSessionsByGuid().Values);
                using (var client = new WebClient())
                    Assert.Throws<WebException>(() => client.DownloadString(url));
            }
            finally
            {
                run.Stop();
            }
        }

        // A session with nothing handed over to serve it, or whose port is taken, does not open (the server's start
        // then stops short).
        [Fact]
        public void ASessionWithoutItsServerOrPortDoesNotOpen()
        {
            var port = FreePort();
            Assert.False(new AuthSession(port, 0, "test", null).IsOpen());

            var taken = new HttpListener();
            taken.Prefixes.Add("http://+:" + port + "/");
            taken.Start();
            try
            {
                var session = new AuthSession(port, 0, "test", null);
                session.StoreAuthResult(new ClientServerMgr(new ProcessorRegistry(), null));
                Assert.False(session.IsOpen());
            }
            finally
            {
                taken.Close();
            }
        }
    }
}
