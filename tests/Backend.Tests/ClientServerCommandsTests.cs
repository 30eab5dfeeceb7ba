using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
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
    // Client-server requests of 081 that the main server registers (ChannelModule, ConnectionModule), answered by the
    // running server (as ServerStartTests runs it). A request whose processor needs the licence is refused over HTTP
    // without a key; the server's request locator (ClientServerMgr, as a proxying locator calls it) hands the same
    // request to its processor, which the user's rights are checked by (RequestAccessValidator). The raw status and the
    // drives for the archive need no licence and are answered over HTTP.
    [Collection("Environment.ExitCode")]
    public class ClientServerCommandsTests
    {
        [Fact]
        public void TheRunningServerTakesAClientsChannelCommandAndChecksTheUsersRights()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators", CanPTZ = true } });
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Guards" } });
                var op = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var guard = AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // Registered (not 404), but the command needs the licence.
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new ChannelCommandRequest(url, new PtzCommand(Guid.NewGuid()), op)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(null, 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                Func<ChannelCommandRequest, IServerRequestProcessor> processorOf = request =>
                    locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, request.AuthInfo, null));

                // A command listing no channel runs nowhere; it is marked with the client's id.
                var command = new PtzCommand(Guid.Empty);
                var allowed = new ChannelCommandRequest(url, command, op);
                Assert.Empty(processorOf(allowed).Process(allowed));
                Assert.Equal(string.Concat(client.ClientId, client.ManagementClientId).GetHashCode(), command.ClientId);

                // The guards' group may not move cameras; unknown credentials are refused as such.
                var ptzByGuard = new ChannelCommandRequest(url, new PtzCommand(Guid.Empty), guard);
                Assert.Throws<ServerRequestErrorException>(() => processorOf(ptzByGuard).Process(ptzByGuard));
                var wrong = new ChannelCommandRequest(url, new PtzCommand(Guid.Empty), AuthInfo.CreateFromStrings("op", "wrong"));
                Assert.Throws<IncorrectLoginOrPasswordException>(() => processorOf(wrong).Process(wrong));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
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
        [Fact]
        public void AClientsSessionKeepAliveKeepsItsConnectionAmongTheServersConnectedClients()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var op = new User { Name = "op", DisplayName = "Operator", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } };
                config.AddUser(op);
                var auth = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new ClientSessionKeepAliveRequest(url, auth)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                // Through the server's locator, as the request manager hands it on with the client's connection.
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50123), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var request = new ClientSessionKeepAliveRequest(url, auth);
                var processor = run.Services.Resolve<IRequestProcessorLocator>().ProcessRequest(request,
                    new RequestParameters(client, null, null, null, new AuthorizedUserContext(op), auth, null));
                Assert.Empty(processor.Process(request));
                Assert.Empty(processor.Process(request));

                var connections = Assert.IsType<ClientConnectionsService>(run.Services.Resolve<ConnectedClientsInfoStorage>()).GetAllConnections();
                var connection = Assert.Single(connections);
                Assert.Equal(client.ClientId, connection.ClientId);
                Assert.Equal("op", connection.UserName);
                // The connection's address is taken with its port; the user's display name stays with it.
                Assert.Equal("127.0.0.1:50123", connection.IpAddress);
                Assert.Equal("Operator", connection.DisplayName);
                Assert.Equal(ClientType.Desktop, connection.ClientType);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
        [Fact]
        public void TheRunningServerGivesTheArchivesReplicationStateToWhoMayConfigure()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                config.AddServer(new SecServer { Id = ServerContext.GetInstance().ChannelId, Name = "this server" });
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // Both registered (not 404); both need the licence.
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new ReplicationInfoRequest(url, root)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
                refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new GenerateSystemEventsRequest(new ServerUrls(url), root, new Gardalor.RealTimeFrameProviding.CoreEvent[0])));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                // Through the server's locator: the super user gets the state, one object.
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var request = new ReplicationInfoRequest(url, root);
                var answer = locator.ProcessRequest(request, new RequestParameters(null, null, null, null, null, root, null)).Process(request);
                var info = Assert.IsType<ReplicationInfo>(Assert.Single(answer));
                Assert.Equal("this server", info.ServerName);
                var wrong = new ReplicationInfoRequest(url, AuthInfo.CreateFromStrings("root", "wrong"));
                Assert.Throws<ServerRequestErrorException>(() => locator.ProcessRequest(wrong, new RequestParameters(null, null, null, null, null, wrong.AuthInfo, null)).Process(wrong));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
        [Fact]
        public void AConfiguringClientHasTheServerMakeReserveAndRenewAnArchiveFolderOnADrive()
        {
            var folder = "gardalor-logic-drive-" + Guid.NewGuid().ToString("N");
            var path = Path.Combine(Path.GetTempPath(), folder);
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var drive = new ArchiveDriveSettings { DriveName = Path.GetTempPath(), Path = folder };
                Func<CheckLogicDriveRequest.CheckLogicDriveRequestType, CheckLogicDriveRequest.CheckLogicDriveAnswer> ask = type =>
                    Assert.IsType<CheckLogicDriveRequest.CheckLogicDriveAnswer>(Assert.Single(ServerExecutor.Send(new CheckLogicDriveRequest(url, root, drive, type))));

                // A new folder: made, with a new logic drive in it.
                var added = ask(CheckLogicDriveRequest.CheckLogicDriveRequestType.AddNewArchive);
                Assert.Equal(CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteSuccess, added.Result);
                Assert.NotEqual(Guid.Empty, added.LogicDriveId);
                Assert.True(File.Exists(Path.Combine(path, "ArchiveLogicDrive.xml")));

                // Reserving it finds the same logic drive; deleting it makes the folder anew with another one.
                var reserved = ask(CheckLogicDriveRequest.CheckLogicDriveRequestType.ReserveArchive);
                Assert.Equal(CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteSuccess, reserved.Result);
                Assert.Equal(added.LogicDriveId, reserved.LogicDriveId);
                var renewed = ask(CheckLogicDriveRequest.CheckLogicDriveRequestType.DeleteArchvie);
                Assert.Equal(CheckLogicDriveRequest.CheckLogicDriveAnswerResult.OperationCompliteSuccess, renewed.Result);
                Assert.NotEqual(added.LogicDriveId, renewed.LogicDriveId);

                // A user whose group may not configure is refused.
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Guards" } });
                Assert.Throws<ServerRequestErrorException>(() => ServerExecutor.Send(new CheckLogicDriveRequest(url, AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass")), drive, CheckLogicDriveRequest.CheckLogicDriveRequestType.AddNewArchive)));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
        }
    }
}
