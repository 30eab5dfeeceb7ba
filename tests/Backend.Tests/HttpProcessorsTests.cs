using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // 081's HTTP request processors as ConnectionModule registers them with the server's run and its request manager
    // (ClientServerMgr, started on 127.0.0.1 on a free port) answers them.
    [Collection("Environment.ExitCode")]
    public class HttpProcessorsTests
    {
        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }
        }

        // The server's settings as the configuration holds them (the gateway's port among them).
        // (One the tests of this class, which run one at a time, each start afresh.)
        private sealed class SettingsCache : IServerSettingsCache
        {
            public static ServerSettings Settings = new ServerSettings();
            public ServerSettings GetCachedServerSettings() { return Settings; }
        }

        private sealed class GatewayModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<IServerSettingsCache>(new SettingsCache());
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly int Port;
            public ClientServerMgr Manager;

            public App(int port) { Port = port; }

            public void Construct(IServiceLocator serviceLocator)
            {
                Manager = serviceLocator.Resolve<ClientServerMgr>();
                Manager.Start("http://127.0.0.1:" + Port + "/");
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

        // The answer's head and body as they come on the wire.
        private static string RawGet(int port, string path, string headers = "")
        {
            using (var client = new TcpClient())
            {
                client.ReceiveTimeout = 4000;
                client.Connect(IPAddress.Loopback, port);
                var stream = client.GetStream();
                var request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\nConnection: close\r\n" + headers + "\r\n");
                stream.Write(request, 0, request.Length);
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        [Fact]
        public void TheWebRequestServesTheFilesUnderWebBesideTheProgramAndRefusesOneItLacks()
        {
            var webFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web");
            var created = !Directory.Exists(webFolder);
            Directory.CreateDirectory(webFolder);
            var page = Path.Combine(webFolder, "httpprocessorstests.html");
            File.WriteAllText(page, "<html>web client</html>");
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var answer = RawGet(app.Port, "/web/httpprocessorstests.html");
                Assert.StartsWith("HTTP/1.1 200", answer);
                Assert.Contains("Content-Type: text/html", answer);
                Assert.Contains("Cache-Control: private", answer);
                Assert.EndsWith("\r\n\r\n<html>web client</html>", answer);

                // A file that is not there is refused.
                Assert.StartsWith("HTTP/1.1 400", RawGet(app.Port, "/web/nosuchpage.html"));
            }
            finally
            {
                run.Stop();
                File.Delete(page);
                if (created)
                    Directory.Delete(webFolder);
            }
        }

        [Fact]
        public void TheCrossDomainPolicyIsTheOneUnderWebAndAllowsEveryDomainWithoutIt()
        {
            var webFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web");
            var created = !Directory.Exists(webFolder);
            var policyFile = Path.Combine(webFolder, "crossdomain.xml");
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                Assert.False(File.Exists(policyFile));
                var answer = RawGet(app.Port, "/crossdomain.xml");
                Assert.StartsWith("HTTP/1.1 200", answer);
                Assert.Contains("Content-Type: application/xml", answer);
                Assert.EndsWith("<cross-domain-policy><allow-access-from domain=\"*\" /></cross-domain-policy>", answer);

                Directory.CreateDirectory(webFolder);
                File.WriteAllText(policyFile, "<cross-domain-policy><allow-access-from domain=\"example.org\" /></cross-domain-policy>");
                Assert.EndsWith("\r\n\r\n<cross-domain-policy><allow-access-from domain=\"example.org\" /></cross-domain-policy>",
                    RawGet(app.Port, "/crossdomain.xml"));
            }
            finally
            {
                run.Stop();
                File.Delete(policyFile);
                if (created && Directory.Exists(webFolder))
                    Directory.Delete(webFolder);
            }
        }

        // The gateway (SymeZo) on 127.0.0.1: it answers each request with what it was asked and the request's lifetime.
        private static HttpListener StartGateway(int port, Action<string> asked)
        {
            var gateway = new HttpListener();
            gateway.Prefixes.Add("http://127.0.0.1:" + port + "/");
            gateway.Start();
            new Thread(() =>
            {
                try
                {
                    while (gateway.IsListening)
                    {
                        var context = gateway.GetContext();
                        var text = context.Request.HttpMethod + " " + context.Request.RawUrl + " lifetime=" + context.Request.Headers["rawrequestlifetime"];
                        asked(text);
                        var bytes = Encoding.UTF8.GetBytes(text);
                        context.Response.StatusCode = 200;
                        context.Response.ContentType = "text/plain";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
            return gateway;
        }

        [Fact]
        public void TheSiteRequestIsPassedOnToTheGatewayOnItsPortAndItsAnswerComesBack()
        {
            var settings = SettingsCache.Settings = new ServerSettings();
            var gatewayPort = FreePort();
            settings.GatewaySettings.Port = gatewayPort;
            string asked = null;
            var gateway = StartGateway(gatewayPort, text => asked = text);
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<GatewayModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var answer = RawGet(app.Port, "/site/index.html?channel=1");
                Assert.StartsWith("HTTP/1.1 200", answer);
                Assert.Contains("Content-Type: text/plain", answer);
                Assert.Contains("\r\nGET /site/index.html?channel=1 lifetime=1\r\n", answer);
                Assert.Equal("GET /site/index.html?channel=1 lifetime=1", asked);
                Assert.Contains("\r\nGET /events?responsetype=json lifetime=1\r\n", RawGet(app.Port, "/events?responsetype=json"));

                // With passing on forbidden, the client is sent to the gateway itself, to the same address.
                settings.GatewaySettings.ForbidProxy = true;
                var redirect = RawGet(app.Port, "/mobile/live?channel=2");
                Assert.StartsWith("HTTP/1.1 302", redirect);
                Assert.Contains("Location: http://127.0.0.1:" + gatewayPort + "/mobile/live?channel=2\r\n", redirect);
            }
            finally
            {
                run.Stop();
                gateway.Close();
            }
        }

        [Fact]
        public void TheGatewayRequestsAreRefusedWithoutAGatewayWhenItIsForbiddenAndWhenTheyLoop()
        {
            var settings = SettingsCache.Settings = new ServerSettings();
            var gatewayPort = FreePort();
            string asked = null;
            var gateway = StartGateway(gatewayPort, text => asked = text);
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<GatewayModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                // No gateway port in the settings: no gateway is found.
                Assert.StartsWith("HTTP/1.1 404", RawGet(app.Port, "/mobile/"));

                settings.GatewaySettings.Port = gatewayPort;
                settings.GatewaySettings.ForbidGateway = true;
                Assert.StartsWith("HTTP/1.1 403", RawGet(app.Port, "/mobile/"));

                // A request that has gone through the gateway more than four times is not passed on again.
                settings.GatewaySettings.ForbidGateway = false;
                Assert.StartsWith("HTTP/1.1 500", RawGet(app.Port, "/mobile/", "rawrequestlifetime: 5\r\n"));
                Assert.Null(asked);
            }
            finally
            {
                run.Stop();
                gateway.Close();
            }
        }
    }
}
