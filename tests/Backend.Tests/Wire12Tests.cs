using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using MessengerBotIntegration.SmartAssistant.RequestProcessors;
using Xunit;

namespace Backend.Tests
{
    // Part wire12: the messenger bot plug-in's processors that nothing registered, now registered by the plug-in
    // (MessengerBotPlugin, which the running server's SingleServerConfigModule loads) and answered by the running server.
    [Collection("Environment.ExitCode")]
    public class Wire12Tests
    {
        private static ServiceRun Start()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        private static string Url(ServiceRun run)
        {
            return "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
        }

        // "connecttosmartassistant": unknown credentials are refused; the super user's request is answered 200 and starts
        // the assistant's hub connection, which asks the assistant's address (pointed at this machine) to negotiate.
        [Fact]
        public void ConnectRequestStartsTheAssistantsConnection()
        {
            var hub = new TcpListener(IPAddress.Loopback, 0);
            hub.Start();
            var assistantParams = DebugParams.Instance.DebugSmartAssistantParams;
            var kept = assistantParams.WebServiceAddress;
            assistantParams.WebServiceAddress = "http://127.0.0.1:" + ((IPEndPoint)hub.LocalEndpoint).Port + "/";
            var run = Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                Func<string, HttpStatusCode> connect = password =>
                {
                    var request = (HttpWebRequest)WebRequest.Create(Url(run) + "connecttosmartassistant");
                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + MD5Helper.MD5Hash(password)));
                    request.Timeout = 10000;
                    try
                    {
                        using (var answer = (HttpWebResponse)request.GetResponse())
                            return answer.StatusCode;
                    }
                    catch (WebException e) when (e.Response != null)
                    {
                        return ((HttpWebResponse)e.Response).StatusCode;
                    }
                };
                Assert.Equal(HttpStatusCode.Unauthorized, connect("guess"));
                var asked = new TaskCompletionSource<string>();
                new Thread(() =>
                {
                    try
                    {
                        using (var client = hub.AcceptTcpClient())
                        {
                            client.ReceiveTimeout = 10000;
                            var buffer = new byte[1024];
                            var read = client.GetStream().Read(buffer, 0, buffer.Length);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            client.GetStream().Write(answer, 0, answer.Length);
                            asked.TrySetResult(Encoding.ASCII.GetString(buffer, 0, read));
                        }
                    }
                    catch (Exception e)
                    {
                        asked.TrySetException(e);
                    }
                }) { IsBackground = true }.Start();
                Assert.Equal(HttpStatusCode.OK, connect("rootpass"));
                Assert.True(asked.Task.Wait(20000));
                Assert.Contains("negotiate", asked.Task.Result);
            }
            finally
            {
                assistantParams.WebServiceAddress = kept;
                hub.Stop();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The assistant's diagnostics request as another server sends it (ServerExecutor, as SystemDiagnocticInfoRequestProcessor
        // does), answered by the running server with its id and info.
        [Fact]
        public void ServerDiagnosticInfoRequestIsAnsweredByTheRunningServer()
        {
            var run = Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var request = new ServerDiagnosticInfoRequest(new ServerUrls(Url(run))) { TimeoutMs = 10000 };
                var answer = Assert.IsType<ServerInfoResponse>(ServerExecutor.Execute(request));
                Assert.Equal(run.Services.Resolve<ISingleServerConfigReader>().TryGetServerId(), answer.ServerId);
                Assert.NotNull(answer.ServerInfo);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class Connection : ConnectionController
        {
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return null; }
            public Task SendResponseAsync(CommandResponse response) { return Task.FromResult(0); }
            public Task CloseConnectionAsync(System.Net.WebSockets.WebSocketCloseStatus closeStatus, string statusDescription) { return Task.FromResult(0); }
        }

        // A web-socket client's messenger command: the running server's command factory makes its processor.
        [Fact]
        public void MessengerWebSocketCommandHasItsProcessorInTheRunningServer()
        {
            var run = Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var command = run.Services.Resolve<ICommandProcessorsFactory>().CreateCommandProcessor(CommandType.MessengerRequest, new Connection());
                Assert.IsType<WebSocketCommandHandler>(command);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
