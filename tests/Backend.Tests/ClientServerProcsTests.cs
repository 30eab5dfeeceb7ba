using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Watchdog;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using Xunit;

namespace Backend.Tests
{
    // Issue 27: the request processors of 081's ClientServer folder, registered by the server's modules, answered by the
    // running main server (no licence key) as a client sends them over HTTP.
    [Collection("Environment.ExitCode")]
    public class ClientServerProcsTests
    {
        internal static readonly AuthInfo Admin = AuthInfo.CreateFromStrings("admin", MD5Helper.MD5Hash("pass"));
        internal static readonly AuthInfo Viewer = AuthInfo.CreateFromStrings("viewer", MD5Helper.MD5Hash("pass"));

        // Runs the main server as Server.exe does, with a configuring user "admin" and a user "viewer" who may not
        // configure, and hands the test its URL and services.
        internal static void WithServer(Action<string, IServiceLocator> test)
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = run.Services.Resolve<ServerStateHolder>();
                for (var i = 0; i < 300 && state.GetServerState() != ServerStates.Failed; i++)
                    Thread.Sleep(100);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "admin", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Admins", CanConfigure = true } });
                config.AddUser(new User { Name = "viewer", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Viewers" } });
                test("http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/", run.Services);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        internal static HttpStatusCode Refusal(ServerRequest request)
        {
            var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(request));
            Assert.True(refused.Response != null, refused.Status + ": " + refused.Message);
            return ((HttpWebResponse)refused.Response).StatusCode;
        }

        // The computer's requests (DiagnosticsModule): its network adapters and drives are listed for a configuring
        // user; a viewer may not restart the computer or set an adapter; no hardware watchdog is attached.
        [Fact]
        public void TheComputersRequestsAreAnsweredToAConfiguringUserOnly()
        {
            WithServer((url, services) =>
            {
                Assert.IsType<List<NetworkAdapterInfo>>(ServerExecutor.Execute(new GetNetworkAdaptersRequest(url, Admin)));
                var drives = Assert.IsType<List<DriveHardwareSmartInfo>>(ServerExecutor.Execute(
                    new DriveHardwareRequest(url, Admin, DriveHardwareRequest.SetDriveHardwaresAction.Get, null)));
                Assert.All(drives, d => Assert.False(string.IsNullOrEmpty(d.RelatedHardDiskPartitionsMounPoint)));
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(
                    new DriveHardwareRequest(url, Viewer, DriveHardwareRequest.SetDriveHardwaresAction.Get, null)));
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(
                    new NvrCommandsRequest(url, Viewer, NvrCommandsRequest.CommandType.Turn_Off, null)));
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(
                    new SetNetworkAdapterRequest(url, Viewer, new NetworkAdapterInfo { ServiceName = "eth0", IsDhcpEnabled = true })));
                Assert.Null(ServerExecutor.Execute(new WatchdogRequest(url, null, WatchdogRequestAction.GetComportInfo, null)));
                Assert.Throws<WatchdogException>(() => ServerExecutor.Execute(new WatchdogRequest(url, null, WatchdogRequestAction.GetInfo, "COM1")));
            });
        }

        // The licence and update requests (LicensingModule, UpdateModule, ChannelModule): the platform's left-out
        // features and the update state are answered; an update state asked by another product, or an update run
        // before a package came, is refused; the requests behind the licence are refused without a key.
        [Fact]
        public void LicenceAndUpdateRequestsAreAnsweredAsTheirProcessorsSay()
        {
            WithServer((url, services) =>
            {
                var features = Assert.IsType<ServerLicensingDisabledFeatures>(ServerExecutor.Execute(new ServerLicensingDisabledFeaturesRequest(url, Admin)));
                Assert.Equal(Gardalor.PlatformDependent.PlatformInfo.PlatformDisabledFeatures.None, features.PlatformDisabledModules.DisabledFeatures);
                var update = Assert.IsType<ServerUpdateInfo>(ServerExecutor.Execute(new GetServerUpdateInfoRequest(url, Admin, new ProductVersionInfo().Edition.ToUpperInvariant())));
                Assert.Equal(ServerUpdateStates.ServerIsUpToDate, update.ServerUpdateState);
                Assert.Throws<ServerUpdateException>(() => ServerExecutor.Execute(new GetServerUpdateInfoRequest(url, Admin, "another product")));
                Assert.Throws<ServerUpdateStateException>(() => ServerExecutor.Execute(new RunServerUpdateRequest(url, Admin)));
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(new RunServerUpdateRequest(url, Viewer)));

                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new UnblockServerRequest(url, Admin)));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new ShowInAlarmMonitorRequest(url, Admin, Guid.NewGuid(), "look")));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new ServerIsAvailableRequest(new ServerUrls(url))));
            });
        }
    }
}
