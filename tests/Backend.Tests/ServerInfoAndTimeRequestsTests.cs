using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientSession;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Xunit;

namespace Backend.Tests
{
    // 081's server-info, clock, status and drives requests that the main server registers (ChannelModule,
    // ConnectionModule), answered by the running server (as ServerStartTests runs it) or by the server's request
    // manager on 127.0.0.1 (as ClientServerRequestsTests runs it). A request whose processor needs the licence is refused
    // over HTTP without a key; the server's request locator (ClientServerMgr, as a proxying locator calls it) hands the
    // same request to its processor, which the user's rights are checked by (RequestAccessValidator). The raw status and
    // the drives for the archive need no licence and are answered over HTTP.
    [Collection("Environment.ExitCode")]
    public class ServerInfoAndTimeRequestsTests
    {
        [Fact]
        public void TheRunningServerTellsAnyoneWhoItIs()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();

                // No credentials, no licence: one ServerInfoEx naming this server.
                var answer = ServerExecutor.Send(new ServerInfoRequest("http://127.0.0.1:" + port + "/"));
                var info = Assert.IsType<ServerInfoEx>(Assert.Single(answer));
                Assert.Equal(ServerContext.GetServerId(), info.ServerId);
                Assert.Equal(port, info.ServerPort);
                // The client is told the address it came from.
                Assert.Equal("127.0.0.1", info.ClientIp);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The server's information names the IP device pack's version (ServerInfoFiller, 095's IpDevicePackInfo) from
        // the pack's install path in the registry; an empty path there means no pack, so no version.
        [Fact]
        public void AnEmptyIpDevicePackPathInTheRegistryGivesNoPackVersion()
        {
            var keyPath = RegistryPaths.GetBrandRootPath("IPDevicePack_" + (Environment.Is64BitProcess ? "x64" : "x86"));
            var machine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Environment.Is64BitProcess ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Registry32);
            try
            {
                using (var key = machine.CreateSubKey(keyPath))
                    key.SetValue("Path", "");
                Assert.Null(new IpDevicePackInfo().Version);
            }
            finally
            {
                machine.DeleteSubKeyTree(keyPath, false);
            }
        }

        [Fact]
        public void OnlyTheSuperUserHasTheServerSetItsClockByTheClientsComputer()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            // The server's other threads trace too: the log is written under the synchronised writer's lock.
            var log = new StringWriter();
            var writer = TextWriter.Synchronized(log);
            var listener = new TextWriterTraceListener(writer);
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // Registered (not 404), but it needs the licence.
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new SyncTimeRequest(url, root)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                // Through the server's locator: an operator is refused once the configuration exists.
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.IPv6Loopback, 50124), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var byOperator = new SyncTimeRequest(url, AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass")));
                Assert.Throws<ServerAccessDeniedException>(() => locator.ProcessRequest(byOperator, new RequestParameters(client, null, null, null, null, byOperator.AuthInfo, null)).Process(byOperator));

                // The super user's request reaches the clock, which takes no computer name with ':' into the net
                // command: the failure is logged and handed back to the client.
                Trace.Listeners.Add(listener);
                var byRoot = new SyncTimeRequest(url, root);
                Assert.Throws<Gardalor.PlatformDependent.SystemClock.Exceptions.SynchronizeSystemTimeException>(() => locator.ProcessRequest(byRoot, new RequestParameters(client, null, null, null, null, root, null)).Process(byRoot));
                listener.Flush();
                string text;
                lock (writer)
                    text = log.ToString();
                Assert.Contains("SyncTimeRequestProcessor", text);
                Assert.Contains("::1", text);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // Any known user reads the server's clock; setting it takes a user who may configure the server
        // (or the super user): others are denied before the clock is touched.
        [Fact]
        public void AUserReadsTheServerClockButMayNotSetItWithoutConfigureRights()
        {
            var group = new UserGroup { CanConfigure = false };
            var config = new CommonConfig { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("rootpass") };
            config.AddUserGroup(group);
            config.AddUser(new User { Name = "anna", PassHash = MD5Helper.MD5Hash("pass"), Group = group });
            var anna = AuthInfo.CreateFromStrings("anna", MD5Helper.MD5Hash("pass"));
            var before = DateTime.UtcNow;
            var answers = ClientServerRequestsTests.Run(config, url => new[]
            {
                ServerExecutor.Execute(new SetOrGetTimeRequest(url, anna, SetOrGetTimeRequest.SetOrGetTimeAction.Get, 0)),
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(
                    new SetOrGetTimeRequest(url, anna, SetOrGetTimeRequest.SetOrGetTimeAction.Set, new DateTime(2000, 1, 1).Ticks)))
            });
            var status = (SetOrGetTimeRequest.McTimeStatus)answers[0];
            Assert.InRange(new DateTime(status.UtcTicks, DateTimeKind.Utc), before, DateTime.UtcNow);
            Assert.Equal(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now), status.UtcOffset);
            Assert.Equal("SetOrGetTimeRequestProcessor", ((Exception)answers[1]).Message);
        }

        [Fact]
        public void TheRunningServerTellsItsStatusToAnyoneAndItsDrivesToWhoMayConfigure()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Guards" } });
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // The raw "status" request needs no credentials: four lines, the last the server's version.
                var status = (HttpWebRequest)WebRequest.Create(url + "status");
                using (var response = (HttpWebResponse)status.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    var lines = reader.ReadToEnd().Split('\n');
                    Assert.Equal(4, lines.Length);
                    Assert.EndsWith("3.5.34", lines[3]);
                    Assert.Contains(state.GetServerState().ToString(), lines[1]);
                }

                // The drives: one list of the ready drives, sizes in megabytes.
                var answer = ServerExecutor.Send(new DrivesInfoRequest(url, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"))));
                var drives = Assert.IsType<List<ArchiveDriveInfo>>(Assert.Single(answer));
                Assert.Contains(drives, d => d.Name == "/" && d.TotalSize > 0 && d.FreeSpace <= d.TotalSize);

                // A user whose group may not configure is refused.
                Assert.Throws<ServerRequestErrorException>(() => ServerExecutor.Send(new DrivesInfoRequest(url, AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass")))));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
