using System.Net;
using System.Net.Sockets;
using Gardalor.ClientServer;
using Xunit;

namespace Backend.Tests
{
    // The server's raw (HTTP) requests: the ConnectionModule registers the request manager and its
    // processors with the server's run; the manager, started on 127.0.0.1, answers each request with the
    // processor registered for the request's name.
    public class ClientServerTests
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
            public readonly string Url;
            public ClientServerMgr Manager;

            public App(int port) { Url = "http://127.0.0.1:" + port + "/"; }

            public void Construct(IServiceLocator serviceLocator)
            {
                Manager = serviceLocator.Resolve<ClientServerMgr>();
                Manager.Start(serviceLocator, Url);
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

        private static HttpStatusCode Get(string url, out string body)
        {
            try
            {
                using (var client = new WebClient())
                    body = client.DownloadString(url);
                return HttpStatusCode.OK;
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                body = null;
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void RawRequestsOn127001AreAnsweredByTheirRegisteredProcessors()
        {
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "clientaccesspolicy.xml", out var policy));
                Assert.Contains("<access-policy>", policy);
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "session_keep_alive?id=1", out var keepAlive));
                Assert.Equal("", keepAlive);
                Assert.Equal(HttpStatusCode.NotFound, Get(app.Url + "nosuchrequest", out _));
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
