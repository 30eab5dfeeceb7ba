using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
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
        private static string RawGet(int port, string path)
        {
            using (var client = new TcpClient())
            {
                client.ReceiveTimeout = 4000;
                client.Connect(IPAddress.Loopback, port);
                var stream = client.GetStream();
                var request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        [Fact]
        public void TheWebRequestServesTheFilesUnderWebBesideTheProgramAndNothingOutsideIt()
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
    }
}
