using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors.MotionFragments;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's "motionfragments" request (081's MotionFragmentsRequestProcessor and its MotionFragmentMerger), on a
    // server run of its own (ConnectionModule, ArchiveModule and FrameModule, no licence) answering HTTP on 127.0.0.1.
    // The run and its HTTP helpers also serve HttpProcessorsTests' "mjpeg" (081's MjpegRequestProcessor) test.
    [Collection("Environment.ExitCode")]
    public class MotionFragmentsTests
    {
        internal static CommonConfig Config;

        internal sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        internal sealed class FreshSettings : Gardalor.Config.ConfigProviding.IServerSettingsCache
        {
            public ServerSettings GetCachedServerSettings() => new ServerSettings();
        }

        internal sealed class NoLicence : ILicenseParametersReader
        {
            public LicParams LicenseParameters => null;
        }

        internal sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ArchiveModule>();
                registry.Register<FrameModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
            }
        }

        internal sealed class App : IChannelEvents
        {
            private readonly string _url;
            private ClientServerMgr _manager;
            public App(string url) { _url = url; }
            public void Construct(IServiceLocator serviceLocator)
            {
                _manager = serviceLocator.Resolve<ClientServerMgr>();
                _manager.Start(_url);
            }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        internal static ServiceRun Run(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        internal static HttpStatusCode Status(string url, string user, string password)
        {
            return Status(url, user, password, out _);
        }

        internal static HttpStatusCode Status(string url, string user, string password, out string body)
        {
            body = null;
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (user != null)
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            request.KeepAlive = false;
            try
            {
                using (var answer = (HttpWebResponse)request.GetResponse())
                    return answer.StatusCode;
            }
            catch (WebException e) when (e.Response != null)
            {
                using (var reader = new System.IO.StreamReader(e.Response.GetResponseStream()))
                    body = reader.ReadToEnd();
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        // "motionfragments": the running server makes its processor (with the archive infos ArchiveModule gives) for a
        // request, asks a caller without credentials for them (401) and, the request being behind the licence,
        // refuses a signed-in user without a key (403).
        [Fact]
        public void MotionFragmentsIsAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = Run(out var url);
            try
            {
                var query = url + "motionfragments?camerasids=" + Guid.NewGuid();
                Assert.Equal(HttpStatusCode.Unauthorized, Status(query, null, null));
                Assert.Equal(HttpStatusCode.Forbidden, Status(query, "root", passHash));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class ArchivedEvent : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
        }

        private static IArchiveEvent Motion(Guid channel, DateTime start, double fromSec, double toSec) => new ArchivedEvent
        {
            ChannelId = channel,
            RawEvent = new MotionDetectedEvent { StartMotionTimeUtc = start.AddSeconds(fromSec), EndMotionTimeUtc = start.AddSeconds(toSec) }
        };

        private static List<MotionFragment> Merge(IEnumerable<IArchiveEvent> records, int toleranceMs, int limit)
        {
            var merger = Activator.CreateInstance(typeof(MotionFragment).Assembly.GetType("MotionFragmentMerger"));
            var merge = merger.GetType().GetMethods().Single(m => m.Name == "MergeFragmentParts" && m.GetParameters().Length == 3);
            return (List<MotionFragment>)merge.Invoke(merger, new object[] { records, toleranceMs, limit });
        }

        // The merger joins a channel's motion records that start within the tolerance after the open fragment's end,
        // opens a new fragment after a longer pause, keeps each channel's fragments apart, and stops at the limit.
        [Fact]
        public void MotionRecordsAreMergedWithinTheToleranceAndLimit()
        {
            var start = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            var records = new[]
            {
                Motion(first, start, 0, 2), Motion(second, start, 1, 3), Motion(first, start, 2.4, 3), Motion(first, start, 5, 6)
            };

            var merged = Merge(records, 500, int.MaxValue);
            Assert.Equal(3, merged.Count);
            Assert.Equal(start.AddSeconds(3), merged[0].EndTimeUtc);
            Assert.Equal(first, merged[0].ChannelId);
            Assert.Contains(merged, f => f.ChannelId == first && f.StartTimeUtc == start.AddSeconds(5));
            Assert.Contains(merged, f => f.ChannelId == second && f.EndTimeUtc == start.AddSeconds(3));

            Assert.Equal(4, Merge(records, 0, int.MaxValue).Count);
            Assert.Single(Merge(records, 0, 1));
        }
    }
}
