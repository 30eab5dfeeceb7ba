using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Requests;
using Gardalor.ClientServer.ServerUpdate;
using Gardalor.ClientServer.Watchdog;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MobilePush;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using Xunit;

namespace Backend.Tests
{
    // The server's update and licence requests of 081's ClientServer folder, registered by the server's modules and
    // answered by the running main server (no licence key) as a client sends them over HTTP, or on the running server
    // through its processor locator (over the wire the requests behind the licence get 403 without a key); among them
    // the raw "update_server" (UpdateServerProcessor, UpdateModule). A server update package pushed in packets
    // (PushServerUpdatePacketRequestProcessor over PushFileRequestProcessor): each packet through a new processor, as
    // ClientServerMgr makes one a request.
    [Collection("Environment.ExitCode")]
    public class ServerUpdateTests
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
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "admin", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Admins", CanConfigure = true } });
                config.AddUser(new User { Name = "viewer", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Viewers" } });
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                test("http://127.0.0.1:" + port + "/", run.Services);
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

        static System.Xml.Linq.XElement Query(string url, string name, string parameters, string login = "viewer")
        {
            using (var client = new WebClient())
                return System.Xml.Linq.XElement.Parse(client.UploadString(url + "xml", "<query><server_login>" + login
                    + "</server_login><server_pass_hash>" + MD5Helper.MD5Hash("pass") + "</server_pass_hash><query_name>" + name
                    + "</query_name><query_params>" + parameters + "</query_params></query>"));
        }

        // The client update package the updater registers (HKLM, 32-bit view): the XML queries (raw request "xml",
        // ConnectionModule) tell a client whether an update is there and whether its version may connect, and a
        // client downloads the installer in chunks (UpdateModule); a people counter needs a known user.
        [Fact]
        public void TheXmlQueriesAndTheDownloadFollowTheRegisteredClientUpdatePackage()
        {
            var folder = Path.Combine(Path.GetTempPath(), "client-update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var installer = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "brirarel client installer.exe"), installer);
            var version = AppVersion.GetCurrent().GetVersionString();
            var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
            try
            {
                WithServer((url, services) =>
                {
                    Assert.Equal("0", Query(url, "check_is_update_available", "<is_x64>1</is_x64><need_packages>0</need_packages><package_type>Client</package_type>").Element("is_exists").Value);
                    using (var package = key.CreateSubKey(AutoUpdateCheckerKey))
                    {
                        package.SetValue("Path", folder);
                        package.SetValue("Version", "99.0");
                    }
                    Assert.Equal("1", Query(url, "check_is_update_available", "<is_x64>1</is_x64><need_packages>0</need_packages><package_type>Client</package_type>").Element("is_exists").Value);
                    Assert.Equal("0", Query(url, "check_is_update_available", "<is_x64>1</is_x64><need_packages>0</need_packages><package_type>Package</package_type>").Element("is_exists").Value);
                    var oldClient = Query(url, "check_client_version", "<client_version>1.0</client_version><client_type>" + version + "</client_type>");
                    Assert.Equal("Ok", oldClient.Element("query_result").Value);
                    Assert.Equal("0", oldClient.Element("is_allowed").Value);
                    Assert.Equal("1", Query(url, "check_client_version", "<client_version>99.0</client_version><client_type>" + version + "</client_type>").Element("is_allowed").Value);
                    Assert.Equal("Error", Query(url, "no_such_query", "").Element("query_result").Value);
                    Assert.Equal("Error", Query(url, "get_people_counters", "<channel_id>" + Guid.NewGuid() + "</channel_id><search_time>2020-01-01 12:00:00</search_time>", "nobody").Element("query_result").Value);

                    var chunks = ServerExecutor.Send(new DownloadUpdateRequest(url, null, new UpdateType { UpdateTargetType = AutoUpdateType.Client })).Cast<FileChunk>().ToList();
                    Assert.Equal(2, chunks.Count);
                    Assert.Equal(installer, chunks.SelectMany(c => c.Chunk).ToArray());
                    Assert.Equal(new long[] { 0, chunks[0].Chunk.Length }, chunks.Select(c => c.Offset));
                    Assert.Equal(HttpStatusCode.Forbidden, Refusal(new AutoUpdateStatusRequest(url, Admin, "1.0", true)));
                });
            }
            finally
            {
                key.DeleteSubKeyTree(AutoUpdateCheckerKey, false);
                key.Dispose();
                Directory.Delete(folder, true);
            }
        }

        const string AutoUpdateCheckerKey = @"SOFTWARE\Brirarel\BrirarelClientUpdate";

        // A configuring user's update archive comes in pieces (InstallUpdateRequestProcessor): each piece but the last
        // is acknowledged; the last has the archive unpacked in the updater's folder, and an archive without the
        // updater is not run. A viewer may not send one.
        [Fact]
        public void AnUpdateArchiveIsTakenInPiecesAndUnpacked()
        {
            var updaterFolder = Path.Combine(Path.GetTempPath(), AppConstants.UpdaterName);
            byte[] archive;
            using (var zip = new MemoryStream())
            {
                using (var entries = new Ionic.Zip.ZipFile())
                {
                    entries.AddEntry("New/readme.txt", "new version");
                    entries.Save(zip);
                }
                archive = zip.ToArray();
            }
            try
            {
                WithServer((url, services) =>
                {
                    var half = archive.Length / 2;
                    Assert.IsType<ServerTransferComplete>(ServerExecutor.Execute(new InstallUpdateRequest(url, Admin, archive.Take(half).ToArray(), 0, true, false)));
                    Assert.Null(ServerExecutor.Execute(new InstallUpdateRequest(url, Admin, archive.Skip(half).ToArray(), half, false, true)));
                    Assert.Equal("new version", File.ReadAllText(Path.Combine(updaterFolder, "New", "readme.txt")));
                    Assert.True(Directory.Exists(Path.Combine(updaterFolder, "Backup")));
                    Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(new InstallUpdateRequest(url, Viewer, archive, 0, true, true)));
                });
            }
            finally
            {
                if (Directory.Exists(updaterFolder))
                    Directory.Delete(updaterFolder, true);
            }
        }

        // ServiceModule registers RunServerRevertRequestProcessor over the server's ServerUpdateService (its
        // ServerUpdateController: RunRevert is the service's RevertUpdate): a user who may configure is refused while
        // no previous server folder stands beside this one (no revert possible); one who may not is refused access.
        [Fact]
        public void ARevertIsRefusedWithoutAPreviousServerAndToAUserWhoMayNotConfigure()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "admin", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Admins", CanConfigure = true } });
                config.AddUser(new User { Name = "viewer", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Viewers" } });
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50128), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);

                var admin = AuthInfo.CreateFromStrings("admin", MD5Helper.MD5Hash("pass"));
                var request = new RunServerRevertRequest(url, admin);
                var processor = locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, admin, null));
                Assert.IsType<RunServerRevertRequestProcessor>(processor);
                Assert.Throws<ServerUpdateStateException>(() => processor.Process(request));

                var viewer = AuthInfo.CreateFromStrings("viewer", MD5Helper.MD5Hash("pass"));
                var refused = new RunServerRevertRequest(url, viewer);
                Assert.Throws<ServerAccessDeniedException>(() => locator.ProcessRequest(refused, new RequestParameters(client, null, null, null, null, viewer, null)).Process(refused));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        internal static HttpStatusCode Status(string url, string user)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (user != null)
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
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
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        // "update_server": a caller without credentials is asked for them; a signed-in user's file name that is empty,
        // holds a path or starts with a dot is refused (400); an updater that is not in the update folder is an error
        // (500) and the server keeps running.
        [Fact]
        public void ServerUpdateChecksTheUpdaterNameAndFile()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var query = url + "update_server?serverIp=127.0.0.1&serverPort=80&filename=";
                Assert.Equal(HttpStatusCode.Unauthorized, Status(query + "setup.exe", null));
                Assert.Equal(HttpStatusCode.BadRequest, Status(query, "admin"));
                Assert.Equal(HttpStatusCode.BadRequest, Status(query + "..%2Fsetup.exe", "admin"));
                Assert.Equal(HttpStatusCode.BadRequest, Status(query + ".setup.exe", "admin"));
                Assert.Equal(HttpStatusCode.InternalServerError, Status(query + Guid.NewGuid() + ".exe", "admin"));
            });
        }

        private sealed class UpdateState : ServerUpdateController
        {
            public string Directory;
            public ServerUpdateStates State = ServerUpdateStates.ServerIsUpToDate;
            public ServerUpdateStates GetState() { return State; }
            public void SetState(ServerUpdateStates state) { State = state; }
            public string GetUpdatePacketDirectoryPath() { return Directory; }
            public ServerUpdateInfo GetServerUpdateInfo() { return new ServerUpdateInfo { ServerUpdateState = State }; }
            public void RunRevert() { }
            public void RunUpdate() { }
        }

        private static readonly AuthInfo Root = AuthInfo.CreateFromStrings("root", "pass");

        private static void Push(UpdateState state, byte[] bytes, long offset, bool first, bool last)
        {
            var config = new CommonConfig { SuperUser = "root", SuperPass = "pass" };
            IServerRequestProcessor processor = new PushServerUpdatePacketRequestProcessor(new Authorizator(new CommonConfigHolder(config)), state, new PlatformServicesProvider());
            processor.Process(new PushServerUpdatePacketRequest("http://127.0.0.1:8080", Root) { Bytes = bytes, BytesOffset = offset, IsFirstPacket = first, IsLastPacket = last });
        }

        private static byte[] Package()
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry("metadata.xml", "<UpdatePackageMetadata><Version>9.9.9</Version></UpdatePackageMetadata>");
                    zip.Save(memory);
                }
                return memory.ToArray();
            }
        }

        [Fact]
        public void APackagePushedInPacketsIsUnpackedIntoTheUpdateFolderAndMarksItReceived()
        {
            var root = Path.Combine(Path.GetTempPath(), "srvupd_" + Guid.NewGuid().ToString("N"));
            var state = new UpdateState { Directory = Path.Combine(root, "ServerUpdate") };
            Directory.CreateDirectory(state.Directory);
            File.WriteAllText(Path.Combine(state.Directory, "old.txt"), "previous package");
            try
            {
                var package = Package();
                var half = package.Length / 2;
                Push(state, package.Take(half).ToArray(), 0, true, false);
                Assert.Equal(ServerUpdateStates.Recieving, state.State);
                Assert.False(File.Exists(Path.Combine(state.Directory, "old.txt")));
                Push(state, package.Skip(half).ToArray(), half, false, true);

                Assert.Equal(ServerUpdateStates.ServerRecieved, state.State);
                Assert.Contains("9.9.9", File.ReadAllText(Path.Combine(state.Directory, "metadata.xml")));
                Assert.False(File.Exists(state.Directory + ".zip"));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void APacketThatDoesNotContinueTheFileAbortsTheReceive()
        {
            var root = Path.Combine(Path.GetTempPath(), "srvupd_" + Guid.NewGuid().ToString("N"));
            var state = new UpdateState { Directory = Path.Combine(root, "ServerUpdate") };
            try
            {
                Push(state, new byte[] { 1, 2, 3 }, 0, true, false);
                Assert.Throws<RequestProcessorException>(() => Push(state, new byte[] { 4 }, 5, false, false));
                Assert.Equal(ServerUpdateStates.ServerIsUpToDate, state.State);
                Assert.False(File.Exists(state.Directory + ".zip"));
                // Refused while the server upgrades.
                state.State = ServerUpdateStates.Upgrading;
                Assert.Throws<Gardalor.ServerUpdate.Exceptions.ServerUpdateStateException>(() => Push(state, new byte[] { 1 }, 0, true, true));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
