using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientSession;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // The archive's replication: the external sync's schedule window (ReplicationSynchronizer), the replication config
    // file, and the replication state request of 081 that the main server registers, answered by the running server (as
    // ServerStartTests runs it). The request's processor needs the licence, so it is refused over HTTP without a key;
    // the server's request locator (ClientServerMgr, as a proxying locator calls it) hands the same request to its
    // processor, which the user's rights are checked by (RequestAccessValidator).
    public class ArchiveReplicationTests
    {
        sealed class ServerRole : IReplicationServerInfo
        {
            public bool IsReplicationServer => true;
            public bool IsArchiveServer { get; set; }
        }

        [Fact]
        public void ExternalSyncRunsOnlyInsideTheScheduledWindowAndKeepsItsOwnCopy()
        {
            // One window for every enabled day: from midnight, 24 hours long, so it is open now whatever the time.
            var schedule = new ReplicationSheduler
            {
                IsActive = true,
                IsDay1 = true, IsDay2 = true, IsDay3 = true, IsDay4 = true, IsDay5 = true, IsDay6 = true, IsDay7 = true,
                StartTime = new DateTime(2000, 1, 1, 0, 0, 0),
                MaxDurationInHoursD = 24,
                MaxDaysBeforeReplicationD = 7,
                MinHoursAfterReplicationD = 2,
            };
            var replicationServer = new ServerRole();

            var synchronizer = new ReplicationSynchronizer(schedule, replicationServer);
            schedule.IsActive = false; // the synchronizer works on its own copy

            Assert.True(synchronizer.IsSyncDue);
            Assert.InRange((DateTime.UtcNow.AddDays(-7) - synchronizer.MinStartTime).TotalSeconds, -60, 60);
            Assert.InRange((DateTime.UtcNow.AddHours(-2) - synchronizer.MaxEndTime).TotalSeconds, -60, 60);

            Assert.False(new ReplicationSynchronizer(schedule, replicationServer).IsSyncDue); // schedule off
            schedule.IsActive = true;
            schedule.IsDay1 = schedule.IsDay2 = schedule.IsDay3 = schedule.IsDay4 = schedule.IsDay5 = schedule.IsDay6 = schedule.IsDay7 = false;
            Assert.False(new ReplicationSynchronizer(schedule, replicationServer).IsSyncDue); // no day enabled
            replicationServer.IsArchiveServer = true;
            Assert.True(new ReplicationSynchronizer(schedule, replicationServer).IsSyncDue); // an archive server always syncs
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

        // The server keeps its manual replication flag in its replication config file and reads it back at start;
        // a missing file reads as no config (manual replication off).
        [Fact]
        public void ReplicationConfigIsSavedAndReadBack()
        {
            var path = Path.Combine(Path.GetTempPath(), "ArchiveReplicationConfig-" + Guid.NewGuid().ToString("N"));
            try
            {
                var config = new ArchiveReplicationConfig { ArchiveId = Guid.NewGuid(), IsEnableManualReplication = true };
                Assert.True(config.Serialize(path));

                var read = ArchiveReplicationConfig.Deserialize(path);
                Assert.Equal(config.ArchiveId, read.ArchiveId);
                Assert.True(read.IsEnableManualReplication);
                Assert.Null(ArchiveReplicationConfig.Deserialize(path + ".missing"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
