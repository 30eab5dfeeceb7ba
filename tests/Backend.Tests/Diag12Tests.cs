using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.SelfDiagnostics;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.SelfDiagnostics.Issues;
using Xunit;

namespace Backend.Tests
{
    // Part diag12: the running server's one self-diagnostics store (078's SelfDiagnostics2) hands the issues it adds to
    // the messenger bot's channel monitor (090's MessengerChannelsMonitor, through its SelfDiagnostics view).
    [Collection("Environment.ExitCode")]
    public class Diag12Tests
    {
        private static Connector Bot;

        private sealed class Connector : IMessengerBotConnector
        {
            public readonly List<SystemMonitoringEvent> Events = new List<SystemMonitoringEvent>();
            public bool IsConnected { get; set; }
            public event Action IsConnectedChanged;
            public Task ConnectAsync() { IsConnected = true; return Task.FromResult(0); }
            public Task DisconnectAsync() { IsConnected = false; return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig config) { return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { lock (Events) Events.Add(systemMonitoringEvent); return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { return Task.FromResult(0); }
        }

        // The running server's modules, the bot's connector standing in for the bot service's link.
        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<SingleServerConfigModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<IMessengerBotConnector>(Bot);
            }
        }

        // Connected, the bot's monitor is handed the problem a "simulateproblem" request raises in the server's store
        // (named by its target; not a lost connection, so nothing is posted), and a lost connection the store adds is
        // posted to the bot as an outage of its camera.
        [Fact]
        public void IssuesOfTheServersStoreReachTheBotsMonitor()
        {
            Bot = new Connector();
            var run = CameraServiceFactory.RunService<RootModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                Assert.True(run.Services.Resolve<IMessengerConfigChangeListener>().ConnectAsync().Wait(10000));
                var handed = new List<Issue>();
                run.Services.Resolve<SelfDiagnostics>().OnIssueAdd(issue => { lock (handed) handed.Add(issue); });

                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/command?type=simulateproblem&problem=archive");
                request.Timeout = 30000;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + MD5Helper.MD5Hash("rootpass")));
                using (var answer = (HttpWebResponse)request.GetResponse())
                    Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                var simulated = Assert.Single(handed);
                Assert.Equal(IssueCode.Archive, simulated.GetCode());
                Assert.Equal("HttpApi", simulated.GetSourceName());
                Assert.Empty(Bot.Events);

                var camera = Guid.NewGuid();
                ((ISelfDiagnosticsEditor)run.Services.Resolve<ISelfDiagnostics>()).AddIssue(new IssueState(IssueCode.ConnectionLost) { CameraId = camera, Target = "camera 1" });
                var posted = Assert.Single(Bot.Events);
                Assert.Equal(camera, posted.EventSourceId);
                Assert.Equal("camera 1", posted.EventSourceName);
                Assert.Equal(SystemMonitoringEventTypes.Outage, posted.EventType);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
