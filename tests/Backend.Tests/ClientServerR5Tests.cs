using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MobilePush;
using Xunit;

namespace Backend.Tests
{
    // 081's client-server requests brought in by part r5, answered by the running server (started as the other
    // client-server tests start it) over HTTP.
    [Collection("Environment.ExitCode")]
    public class ClientServerR5Tests
    {
        // ConnectionModule registers ServerSettingsRequestProcessor: a user who may configure gets the running server's
        // settings, their archive drives' statuses refreshed against the archive's config the way the archive's drive
        // loader checks them (a drive of this archive correct, a second entry on its drive name a duplicate name, a ready
        // drive with no logic drive file config files missing); a user who may not configure is refused.
        [Fact]
        public void TheRunningServerGivesAConfiguringUserItsSettingsWithTheDrivesStatusesRefreshed()
        {
            var tmp = Path.GetTempPath();
            var folder = "gardalor-r5-drive-" + Guid.NewGuid().ToString("N");
            var other = Path.Combine(tmp, "gardalor-r5-other-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(tmp, folder));
            Directory.CreateDirectory(other);
            var archiveConfigPath = AppPaths.GetArchiveConfigPath();
            var madeArchiveConfig = false;
            List<ArchiveDriveSettings> drives = null;
            List<ArchiveDriveSettings> kept = null;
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

                // The archive's config (the server's, when it has one) and a logic drive of that archive in the folder.
                var archiveConfig = File.Exists(archiveConfigPath) ? ArchiveConfig.Deserialize(archiveConfigPath, archiveConfigPath) : null;
                if (archiveConfig == null)
                {
                    archiveConfig = new ArchiveConfig(archiveConfigPath, Guid.NewGuid());
                    Assert.True(archiveConfig.Serialize());
                    madeArchiveConfig = true;
                }
                var logicDrivePath = Path.Combine(tmp, folder, "ArchiveLogicDrive.xml");
                var logicDriveId = Guid.NewGuid();
                new ArchiveLogicDriveConfig(logicDrivePath, logicDriveId, Guid.NewGuid(), Path.Combine(tmp, folder)) { ArchiveId = archiveConfig.ArchiveId }.Serialize();

                drives = ServerContext.ServerSettings.archiveDrivesList;
                kept = new List<ArchiveDriveSettings>(drives);
                drives.Clear();
                drives.Add(new ArchiveDriveSettings { DriveName = tmp, Path = folder, DriveId = logicDriveId });
                drives.Add(new ArchiveDriveSettings { DriveName = tmp, Path = "elsewhere" });
                drives.Add(new ArchiveDriveSettings { DriveName = other, Path = "archive" });

                var answer = ServerExecutor.Send(new ServerSettingsRequest(url, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"))));
                var settings = Assert.IsType<ServerSettings>(Assert.Single(answer));
                Assert.Equal(3, settings.archiveDrivesList.Count);
                Assert.Equal(ArchiveDriveStatus.Correct, settings.archiveDrivesList[0].DriveStatus);
                Assert.Equal(ArchiveDriveStatus.Alive, drives[0].DriveStatus);
                Assert.Equal(ArchiveDriveStatus.ErrorArchiveDriveNameDublicate, settings.archiveDrivesList[1].DriveStatus);
                Assert.Equal(ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotExists, settings.archiveDrivesList[2].DriveStatus);

                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Send(new ServerSettingsRequest(url, AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass")))));
            }
            finally
            {
                if (drives != null)
                {
                    drives.Clear();
                    drives.AddRange(kept);
                }
                run.Terminator.Terminate(0, "test");
                run.Stop();
                if (madeArchiveConfig)
                    File.Delete(archiveConfigPath);
                Directory.Delete(Path.Combine(tmp, folder), true);
                Directory.Delete(other, true);
            }
        }
        // ChannelModule registers MobilePushRequestProcessor: the push messages another server forwards (MessageSender
        // sends its stored messages on to the other servers so) are marked Any and handed to the running server's mobile
        // push service; over HTTP the request needs the licence (403 without a key).
        [Fact]
        public void TheRunningServerTakesThePushMessagesAnotherServerForwards()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var op = new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } };
                config.AddUser(op);
                var auth = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var message = new MobilePushRunnableMessage { UsersToSend = new List<User> { op }, MessageToSend = "alarm", DateTime = DateTime.Now, SendType = MobilePushSendType.InStorage };
                var request = new MobilePushRequest(url, Guid.NewGuid(), auth, new[] { message });

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var processor = locator.ProcessRequest(request, new RequestParameters(null, null, null, null, null, auth, null));
                Assert.IsType<Gardalor.ClientServer.MobilePushRequestProcessor>(processor);
                Assert.Empty(processor.Process(request));
                Assert.Equal(MobilePushSendType.Any, message.SendType);

                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new MobilePushRequest(url, Guid.NewGuid(), auth, new[] { new MobilePushRunnableMessage { UsersToSend = new List<User> { op } } })));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
            // ConnectionModule registers the raw request "mobilepush" (081's MobilePushRequestProcessor.cs): a configured user's
        // device subscribes to the server's push notifications (kept by the registered device registry under the user's
        // name, the debug Apple app's os "iosdebug" as AppleDebug), asks whether it is subscribed and unsubscribes; an
        // os the server does not push to is refused (403), a missing parameter is a bad request.
        [Fact]
        public void AUsersMobileDeviceSubscribesToTheRunningServersPushNotifications()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/mobilepush?token=";
                var token = "r5-" + Guid.NewGuid().ToString("N");
                Func<string, string, Tuple<HttpStatusCode, string>> ask = (mode, os) =>
                {
                    var request = (HttpWebRequest)WebRequest.Create(url + token + "&id=dev1&devicename=phone&os=" + os + (mode == null ? "" : "&mode=" + mode));
                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("op:" + MD5Helper.MD5Hash("pass")));
                    try
                    {
                        using (var response = (HttpWebResponse)request.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                            return Tuple.Create(response.StatusCode, reader.ReadToEnd());
                    }
                    catch (WebException e) when (e.Response != null)
                    {
                        return Tuple.Create(((HttpWebResponse)e.Response).StatusCode, "");
                    }
                };
                var registry = run.Services.Resolve<IMobilePushDeviceRegistry>();

                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "True"), ask("SubscribeDevice", "iosdebug"));
                var device = Assert.Single(registry.MobilePushDevices, d => d.Token == token);
                Assert.Equal(MobilePushOs.AppleDebug, device.MobileOs);
                Assert.Equal("op", device.UserName);
                Assert.Equal("phone", device.DeviceName);
                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "True"), ask("IsDeviceSubscribed", "iosdebug"));
                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "True"), ask("UnsubscribeDevice", "iosdebug"));
                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "False"), ask("IsDeviceSubscribed", "iosdebug"));

                Assert.Equal(HttpStatusCode.Forbidden, ask("SubscribeDevice", "symbian").Item1);
                Assert.Equal(HttpStatusCode.BadRequest, ask(null, "android").Item1);
                Assert.DoesNotContain(registry.MobilePushDevices, d => d.Token == token);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
