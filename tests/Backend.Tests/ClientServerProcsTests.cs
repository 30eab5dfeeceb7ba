using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Requests;
using Gardalor.ClientServer.Watchdog;
using Gardalor.ClientServer.WebSockets;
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

        internal static string GetAs(string user, string url)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
                return client.DownloadString(url);
            }
        }

        // A configuring user's new server settings (ApplyServerSettingsRequestProcessor, ConnectionModule) are checked
        // (the user, an archive drive's sizes, the settings' schema) and then taken and saved by the running server.
        [Fact]
        public void NewServerSettingsAreCheckedThenTakenByTheServer()
        {
            WithServer((url, services) =>
            {
                var current = Assert.IsType<ServerSettings>(ServerExecutor.Execute(new ServerSettingsRequest(url, Admin)));
                var schema = new ProductVersionInfo().SchemaVersion;
                Assert.Throws<ServerRequestErrorException>(() => ServerExecutor.Execute(new ApplyServerSettingsRequest(url, Viewer, current, schema)));
                Assert.Throws<ServerRequestErrorException>(() => ServerExecutor.Execute(new ApplyServerSettingsRequest(url, Admin, current, schema - 1)));
                current.archiveDrivesList.Add(new ArchiveDriveSettings { DriveName = "/", MaxArchiveSize = 10, MinFreeSpace = 1000 });
                Assert.Throws<ServerRequestErrorException>(() => ServerExecutor.Execute(new ApplyServerSettingsRequest(url, Admin, current, schema)));
                current.archiveDrivesList.Clear();

                current.IsClientAutoUpdateEnabled = !current.IsClientAutoUpdateEnabled;
                Assert.Null(ServerExecutor.Execute(new ApplyServerSettingsRequest(url, Admin, current, schema)));
                var applied = Assert.IsType<ServerSettings>(ServerExecutor.Execute(new ServerSettingsRequest(url, Admin)));
                Assert.Equal(current.IsClientAutoUpdateEnabled, applied.IsClientAutoUpdateEnabled);
                Assert.NotEqual(current.VersionId, applied.VersionId);
            });
        }

        // The raw requests of the configurator's older clients (ConnectionModule): the channels' ids and names for a
        // configuring user only ("config"), the archive drives' health ("hddstatus"); and the requests behind the
        // licence (sound to a camera, plug-in commands, the plate recognition licence) are refused without a key.
        [Fact]
        public void OlderRawRequestsAnswerAndLicensedOnesAreRefused()
        {
            WithServer((url, services) =>
            {
                Assert.Contains("ArrayOfChannelInfo", GetAs("admin", url + "config"));
                Assert.Equal("Access denied", GetAs("viewer", url + "config"));
                var status = System.Xml.Linq.XElement.Parse(GetAs("viewer", url + "hddstatus"));
                Assert.Equal(ServerStates.Failed.ToString(), status.Descendants().Single(e => e.Name.LocalName == "ServerState").Value);

                var command = new Gardalor.Analysis.PluginCommand { PluginId = Guid.NewGuid(), ChannelIds = new List<Guid> { Guid.NewGuid() }, ObjectBytes = BinarySerializer.Serialize("cmd") };
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new ExecutePluginCommandRequest(url, Admin, command)));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new PluginCommandRequest(url, Admin, command)));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new ProxyRequest(new ServerUrls(url), Guid.NewGuid(), Admin) { IsVideo = true, RequesterId = Guid.NewGuid() }));

                // Sound frames cannot cross the built wire (frames are not serializable): the sound request is handed to
                // its processor by the server's locator, as the wire would; a user whose group may not send sound is
                // refused, and a frame for a channel the server does not run is answered with the error.
                var config = services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "speaker", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Speakers", CanTransmitSound = true } });
                var speaker = AuthInfo.CreateFromStrings("speaker", MD5Helper.MD5Hash("pass"));
                var locator = services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50129), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var refused = new ProxyContiniousInputSoundRequest(new ServerUrls(url), Guid.NewGuid(), Viewer, Guid.NewGuid(), null);
                Assert.Throws<ServerAccessDeniedException>(() => locator.ProcessRequest(refused, new RequestParameters(client, new MemoryStream(), null, null, null, Viewer, null)).Process(refused));
                var answer = new MemoryStream();
                var sound = new ProxyContiniousInputSoundRequest(new ServerUrls(url), Guid.NewGuid(), speaker, Guid.NewGuid(), null);
                var processor = locator.ProcessRequest(sound, new RequestParameters(client, answer, null, null, null, speaker, null));
                Assert.IsType<OutputSoundRequestProcessor>(processor);
                processor.Process(sound);
                answer.Position = 0;
                Assert.IsType<ServerResponseError>(BinarySerializer.DeserializeSafe(answer));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new Gardalor.ClientServer.PluginLicensing.PlateRecognitionLicenseInfoRequest(url, Admin)));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new Gardalor.ClientServer.PluginLicensing.ActivateTrialPlateRecognitionLicenseRequest(url, Admin, Gardalor.PluginsLicensing.PlateRecognitionLicenseType.Trial)));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new AdditionalPluginInfoRequest(url, Admin, Guid.NewGuid())));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new ProxyDeviceArchiveFragmentsRequest(new ServerUrls(url), Guid.NewGuid(), Admin) { StartTime = DateTime.UtcNow.AddHours(-1), EndTime = DateTime.UtcNow }));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new ProxyDeviceArchiveFramesRequest(new ServerUrls(url), Guid.NewGuid(), Admin) { StartTime = DateTime.UtcNow.AddHours(-1) }));
            });
        }

        sealed class SocketConnection : ConnectionController
        {
            public readonly List<CommandResponse> Sent = new List<CommandResponse>();
            private readonly AuthInfo _auth;
            public SocketConnection(AuthInfo auth) { _auth = auth; }
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return _auth; }
            public System.Threading.Tasks.Task SendResponseAsync(CommandResponse response) { lock (Sent) Sent.Add(response); return System.Threading.Tasks.Task.CompletedTask; }
            public System.Threading.Tasks.Task CloseConnectionAsync(System.Net.WebSockets.WebSocketCloseStatus closeStatus, string statusDescription) { return System.Threading.Tasks.Task.CompletedTask; }
        }

        static string Command(Guid requestId, CommandType type, object parameters)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(new { requestId, commandType = (int)type, parameters });
        }

        // A web-socket client's plug-in command (ConnectionModule, through the command processors' registry): a command
        // for a channel the server does not analyse is answered with an error under the command's request id.
        [Fact]
        public void AWebSocketPluginCommandForAChannelNotAnalysedIsAnsweredWithAnError()
        {
            WithServer((url, services) =>
            {
                var processors = services.Resolve<ICommandProcessor>();
                var admin = new SocketConnection(Admin);
                var request = Guid.NewGuid();
                var command = new { pluginId = Guid.NewGuid(), channelIds = new[] { Guid.NewGuid() }, objectBytes = BinarySerializer.Serialize("cmd") };
                try
                {
                    processors.ProcessCommand(CommandType.ExecutePluginCommand, admin)
                        .ProcessCommandAsync(Newtonsoft.Json.JsonConvert.SerializeObject(new { requestId = request, commandType = (int)CommandType.ExecutePluginCommand, pluginCommand = command })).Wait();
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                }
                var answer = Assert.Single(admin.Sent);
                Assert.Equal(request, answer.RequestId);
                Assert.Equal(MessageCode.Error, answer.MessageCode);
            });
        }

        // A web-socket client's media streams (ConnectionModule, through the command processors' registry as the
        // connection calls it: Mono's listener takes no web sockets): a channel the user may not watch is refused, a
        // stream is started once (read from this server's own "mobile" request) and stopped by its request id, and a
        // report of what the client took is answered with the connection's state.
        [Fact]
        public void MediaStreamCommandsStartStopAndReportAsTheConnectionAllows()
        {
            WithServer((url, services) =>
            {
                var config = services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var camera = Guid.NewGuid();
                var bindings = new ChannelBindings();
                bindings.ForbidRealTimeForGroup(config.GetUserByName("viewer").Group);
                config.ChannelsBindings[camera] = bindings;
                var start = new
                {
                    cameraId = camera,
                    displayParameters = new { fps = 25, width = 640, height = 480, isFullScreen = false },
                    videoStreamParameters = new { streamType = "main", streamFormat = "Jpeg" },
                };
                // Each connection has its own command processors' registry.
                var processors = services.Resolve<ICommandProcessor>();
                var viewerProcessors = new CommandProcessorRegistry(services.Resolve<ICommandProcessorsFactory>());
                var admin = new SocketConnection(Admin);
                var viewer = new SocketConnection(Viewer);
                var stream = Guid.NewGuid();
                try
                {
                    viewerProcessors.ProcessCommand(CommandType.StartMediaStream, viewer).ProcessCommandAsync(Command(Guid.NewGuid(), CommandType.StartMediaStream, start)).Wait();
                    var starting = processors.ProcessCommand(CommandType.StartMediaStream, admin);
                    starting.ProcessCommandAsync(Command(stream, CommandType.StartMediaStream, start)).Wait();
                    Assert.Empty(admin.Sent);
                    starting.ProcessCommandAsync(Command(stream, CommandType.StartMediaStream, start)).Wait();
                    processors.ProcessCommand(CommandType.StopMediaStreams, admin)
                        .ProcessCommandAsync(Command(Guid.NewGuid(), CommandType.StopMediaStreams, new { requestIdsToStop = new[] { stream } })).Wait();
                    processors.ProcessCommand(CommandType.ReceivedMessagesReport, admin)
                        .ProcessCommandAsync(Command(Guid.NewGuid(), CommandType.ReceivedMessagesReport, new { kilobytesReceived = 10 })).Wait();
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                    viewerProcessors.ShutdownAsync().Wait();
                }

                Assert.Equal(MessageCode.Error, Assert.Single(viewer.Sent).MessageCode);
                Assert.Equal(3, admin.Sent.Count);
                Assert.Equal(MessageCode.Error, admin.Sent[0].MessageCode);
                var stopped = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(admin.Sent[1].Payload));
                Assert.Equal(stream, Assert.Single(stopped["successfullyStoppedStreams"]).ToObject<Guid>());
                Assert.Equal(MessageCode.DataAndExecutionResult, admin.Sent[2].MessageCode);
                var report = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(admin.Sent[2].Payload));
                Assert.Equal(ConnectionOverloadStatus.Normal, report["connectionOverloadStatus"].ToObject<ConnectionOverloadStatus>());
            });
        }
    }
}
