using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // A client's search of the archive's saved events (SpecialEventsRequest, and of the unified log,
    // UnifiedLogEventsRequest, as the client's events reader sends them) reaches the server's processors, registered by
    // the archive module, which ask the server's archive (ArchiveReader.FindSpecialEvents/FindUnifiedLogEvents: the
    // events database's query) for the saved events.
    [Collection("Environment.ExitCode")]
    public class SpecialEventsRequestTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "special-events-" + Guid.NewGuid().ToString("N"));

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        static FindSpecialEventsOptions TrackOptions(Guid channel, DateTime time)
        {
            return new FindSpecialEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { channel }),
                typeof(TrackElementEvent).GUID, null, time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
        }

        // The running main server without a key (as ArchiveProvidingTests runs it): over HTTP the request needs the
        // licence, so each is refused (403, not 404: its processor is registered); the server's request locator hands the
        // same request to its processor, which answers nothing while the server has no archive (made only once a
        // licence is loaded).
        [Fact]
        public void RunningServerHandsTheClientsEventsSearchesToTheirProcessors()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                var auth = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var time = DateTime.UtcNow;
                var channels = SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { CoreEvent.SystemEventId });
                var requests = new Dictionary<ServerRequest, string>
                {
                    { new SpecialEventsRequest(url, auth, TrackOptions(CoreEvent.SystemEventId, time)), "SpecialEventsRequestProcessor" },
                    { new UnifiedLogEventsRequest(url, auth, new FindUnifiedLogEventsOptions(channels, null, null, time.AddMinutes(-1), time.AddMinutes(1),
                        null, null, true, 0, 10, null, ArchiveTypes.Video)), "UnifiedLogEventsRequestProcessor" },
                };

                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50126), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                foreach (var request in requests)
                {
                    WebException refused = null;
                    for (var attempt = 0; attempt < 3 && (refused == null || refused.Response == null); attempt++)
                    {
                        if (attempt > 0)
                            Thread.Sleep(1000);
                        refused = Assert.Throws<WebException>(() => ServerExecutor.Send(request.Key));
                    }
                    Assert.True(refused.Response != null, refused.Status + ": " + refused.Message);
                    Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                    var processor = locator.ProcessRequest(request.Key, new RequestParameters(client, null, null, null, null, auth, null));
                    Assert.Equal(request.Value, processor.ToString());
                    Assert.Null(ServerContext.GetArchiveReader());
                    Assert.Empty(processor.Process(request.Key));
                }
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The server's archive as the processors read it (ArchiveManager2 over a drive loaded from disk, its events
        // database started, on the Firebird 3 server of .ci/run on 127.0.0.1:3050), with one tracked object's step saved
        // on the channel.
        ArchiveManager2 ArchiveWithSavedEvent(Guid channel, Guid track, DateTime time)
        {
            var driveId = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            Directory.CreateDirectory(Path.Combine(baseDir, "db"));
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir).Serialize();
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the Firebird server writes there
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;
            var archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), new ArchiveEngineTests.NoDecoding(), new ConfigReader());
            archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
            var drives = new List<ArchiveDriveSettings>
            {
                new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 },
            };
            ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);
            Assert.True(archive.StartArchiveWriter());
            var element = new TrackElementEvent
            {
                ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                XLib = 16250, YLib = 32500, WLib = 6500, HLib = 6500,
                XNextLib = 48750, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
            };
            archive.QueryService.SaveEvent(time, ArchiveDbConverter.TryConvertToArchiveDbData(CoreEvent.CreateChannelEvent(channel, element, null, EventCategories.None)), ArchiveTypes.Video);
            // The database's save thread takes its queue a pass at a time: wait until the event is found (or 4 s passed).
            List<IArchiveEvent> events;
            var deadline = DateTime.UtcNow.AddSeconds(60);
            do
                Assert.True(archive.QueryService.IsReady());
            while (archive.QueryService.FindSpecialEvents(TrackOptions(channel, time), out events) == 0 && DateTime.UtcNow < deadline);
            return archive;
        }

        static void Stop(ArchiveManager2 archive)
        {
            archive.QueryService.Stop();
            archive.QueryService.IsChannelActive(10000);
        }

        // The client's search options, as the processor hands them to the server's archive (ArchiveReader), find the
        // saved event; with no frames stored the archive has no newest record time (the answer's LastWritingTime: null,
        // which the callers take as none).
        [Fact]
        public void ServersArchiveFindsTheSavedEventForTheClientsSearch()
        {
            Guid channel = Guid.NewGuid(), track = Guid.NewGuid();
            var time = DateTime.UtcNow;
            var archive = ArchiveWithSavedEvent(channel, track, time);
            try
            {
                var request = new SpecialEventsRequest("http://127.0.0.1:1", AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass")), TrackOptions(channel, time));
                ArchiveReader reader = archive;
                List<IArchiveEvent> events;
                reader.FindSpecialEvents(request.Options, out events);
                IArchiveEvent found = Assert.Single(events);
                Assert.Equal(channel, found.ChannelId);
                Assert.Equal(track, Assert.IsType<TrackElementEvent>(found.RawEvent).ID);
                Assert.Null(reader.GetLastRecordTime());
            }
            finally
            {
                Stop(archive);
            }
        }

        // A user granted none of the channels he selected is searched over an empty channel selection
        // (SpecialEventsRequestProcessor: "empty rather than null"), which selects nothing: no channel's saved event.
        [Fact]
        public void SearchOverAnEmptyChannelSelectionFindsNoSavedEvent()
        {
            Guid channel = Guid.NewGuid(), track = Guid.NewGuid();
            var time = DateTime.UtcNow;
            var archive = ArchiveWithSavedEvent(channel, track, time);
            try
            {
                var none = new FindSpecialEventsOptions(new List<Guid>().ToSelectedItemsStrict(), typeof(TrackElementEvent).GUID, null,
                    time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
                List<IArchiveEvent> events;
                Assert.Equal(0, ((ArchiveReader)archive).FindSpecialEvents(none, out events));
                Assert.Empty(events);
            }
            finally
            {
                Stop(archive);
            }
        }
    }
}
