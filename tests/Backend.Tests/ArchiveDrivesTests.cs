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
    // The client-server request for the archive's drives (CheckLogicDriveRequest, registered by the main server),
    // answered by the running server (as ServerStartTests runs it): a configuring client has the server make, reserve
    // and renew an archive folder with its logic drive; a user whose group may not configure is refused
    // (RequestAccessValidator).
    [Collection("Environment.ExitCode")]
    public class ArchiveDrivesTests
    {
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
