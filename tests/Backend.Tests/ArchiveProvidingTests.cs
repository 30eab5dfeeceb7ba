using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The archive's answers to clients: a channel's recorded fragments read from its archive files, and the RTSP
    // archive token's periods. The running main server (as ServerContextTests runs it) answers a client's requests for
    // a channel's archive frames, fragments and intervals: the archive module registers the processors; over HTTP they
    // need the licence (403 without a key, not 404); the server's request locator hands the same request to its
    // processor, which checks the user's archive rights first. Without a licence the server makes no archive, so an
    // allowed request is answered with nothing.
    [Collection("Environment.ExitCode")]
    public class ArchiveProvidingTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-providing-" + Guid.NewGuid().ToString("N"));

        readonly BytesMemoryManager _bytes = new BytesMemoryManager(16 * 1024 * 1024, 64 * 1024);

        RecordedArchive _server;

        sealed class StoredFrames : FrameDecodingService
        {
            readonly BytesMemoryManager _bytes;
            public StoredFrames(BytesMemoryManager bytes) { _bytes = bytes; }

            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
            {
                return RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(_bytes.CreateReferencedBytesFrom(undecData.Data, undecData.Offset, undecData.Length)));
            }

            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
            {
                throw new NotSupportedException();
            }

            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }

            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        public void Dispose()
        {
            if (_server != null)
                _server.Dispose();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        // The channel's video key frames a second apart from the first time, recorded by one run of the server's archive
        // (one archive file).
        void RecordFile(Guid channel, DateTime first, int count)
        {
            var seq = Guid.NewGuid();
            _server.Record(channel, Enumerable.Range(0, count).Select(i =>
            {
                var raw = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(_bytes.CreateReferencedBytesFrom(new byte[] { 0, 0, 0, 1, 0x65, (byte)i })));
                raw.TimeStamp = first.AddSeconds(i);
                raw.Id = new FrameId { SeqId = seq, NumInSeq = i };
                return raw;
            }));
        }

        // The fragments between two times are the files' stretches cut to the times; the rough fragments around a time
        // are the files starting no further from it than the nearest start on its side plus a day.
        [Fact]
        public void ChannelFragmentsAreItsFilesStretchesAndTheRoughOnesLieWithinADayOfTheNearest()
        {
            var channel = Guid.NewGuid();
            var day = new DateTime(2026, 12, 10, 10, 0, 0, DateTimeKind.Utc);
            _server = new RecordedArchive(_dir, new StoredFrames(_bytes));
            RecordFile(channel, day.AddDays(-5), 3);
            RecordFile(channel, day.AddDays(-2), 3);
            RecordFile(channel, day.AddDays(-1).AddHours(-1), 3);
            RecordFile(channel, day.AddHours(1), 3);
            RecordFile(channel, day.AddDays(3), 3);
            var archive = _server.Open(channel);

            using (var reader = ((ArchiveReader)archive).CreateMediaReader(new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, channel)))
            {
                var fragments = reader.FindFragments(day.AddDays(-2).AddSeconds(1), day.AddHours(1).AddSeconds(1));
                Assert.Equal(new[] { day.AddDays(-2).AddSeconds(1), day.AddDays(-1).AddHours(-1), day.AddHours(1) }, fragments.Select(f => f.FromTimeUtc));
                Assert.Equal(new[] { day.AddDays(-2).AddSeconds(2), day.AddDays(-1).AddHours(-1).AddSeconds(2), day.AddHours(1).AddSeconds(1) }, fragments.Select(f => f.ToTimeUtc));

                // Before the time the nearest start is 1 day 1 hour away (window 2 days 1 hour), after it 1 hour (window 1 day 1 hour).
                var rough = reader.FindFragmentsRude(day);
                Assert.Equal(new[] { day.AddDays(-2), day.AddDays(-1).AddHours(-1), day.AddHours(1) }, rough.Select(f => f.FromTimeUtc));
                Assert.Equal(day.AddHours(1).AddSeconds(2), rough.Last().ToTimeUtc);
            }
        }

        sealed class Fragments : IVideoFragmentProvider
        {
            public readonly List<VideoFragment> List = new List<VideoFragment>();

            public IEnumerable<VideoFragment> GetVideoFragments(Guid channelId, DateTime from, DateTime to) { return List; }
        }

        // The RTSP archive token lists the channel's periods merged down to 100: a group of three is joined across its
        // smaller gap, and the merging stops as soon as 100 remain.
        [Fact]
        public void ArchiveTokenMergesTheFirstGroupAcrossItsSmallerGapDownToAHundredPeriods()
        {
            var channel = Guid.NewGuid();
            var start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var fragments = new Fragments();
            var begin = start;
            for (int i = 0; i < 101; i++)
            {
                fragments.List.Add(new VideoFragment(channel, new FrameLink(channel, begin), new FrameLink(channel, begin.AddSeconds(10))));
                begin = begin.AddSeconds(10 + (i == 0 ? 5 : 3));
            }

            var periods = new ArchiveAccessTokenSource(channel, fragments).GetAccessToken().Split(';');

            Assert.Equal(100, periods.Length);
            Assert.Equal("clock=20261201T100000Z-20261201T100010Z", periods[0]);
            Assert.Equal("clock=20261201T100015Z-20261201T100038Z", periods[1]);
            Assert.Equal("clock=20261201T100041Z-20261201T100051Z", periods[2]);
            Assert.Equal(101, fragments.List.Count);
        }

        [Fact]
        public void RunningServerRefusesTheArchiveIntervalsWithoutALicence()
        {
            var channel = Guid.NewGuid();
            var day = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var auth = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var request = new ArchiveDateTimeIntervalsRequest(new ServerUrls(url), new List<Guid> { channel }, day, day.AddDays(1), ArchiveTypes.Archive, auth);

                // A connection the just started listener dropped (no answer at all) is tried again.
                System.Net.WebException refused = null;
                for (var attempt = 0; attempt < 3 && (refused == null || refused.Response == null); attempt++)
                {
                    if (attempt > 0)
                        Thread.Sleep(1000);
                    refused = Assert.Throws<System.Net.WebException>(() => ServerExecutor.Send(request));
                }
                Assert.True(refused.Response != null, refused.Status + ": " + refused.Message);
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, ((System.Net.HttpWebResponse)refused.Response).StatusCode);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Empty(new Gardalor.ClientServer.ArchiveProcessors.ArchiveDateTimeIntervalRequestProcessor().Process(request));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The rights RequestAccessValidator reads: the active configuration store's configuration, else its backup's.
        internal static CommonConfig RightsConfig(ServiceRun run)
        {
            try
            {
                return run.Services.Resolve<IServiceInitializer>().StorageStatus.GetConfig();
            }
            catch (Gardalor.ConfigProviding.ConfigStorageException)
            {
                return run.Services.Resolve<IConfigServiceHost>().ConfigStorageService.GetConfig();
            }
        }

        [Fact]
        public void RunningServerChecksTheArchiveRightsBeforeStreamingArchiveFrames()
        {
            var channel = Guid.NewGuid();
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var guards = new UserGroup { Name = "Guards" };
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = guards });
                var stored = RightsConfig(run);
                stored.ChannelsBindings[channel] = new ChannelBindings();
                stored.ChannelsBindings[channel].ForbiddenGroupsArchive.Add(guards);
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var guard = AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var link = new FrameLink(channel, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), null);
                Func<AuthInfo, ArchiveFramesRequest> requestOf = auth => new ArchiveFramesRequest(url,
                    new ArchiveFramesReceiverParams(Guid.NewGuid(), channel, link, null, Guid.NewGuid(), true, 1, false, false, false, false, SearchTypes.After, false),
                    10, auth, ArchiveTypes.Archive);

                WebException refused = null;
                for (var attempt = 0; attempt < 3 && (refused == null || refused.Response == null); attempt++)
                {
                    if (attempt > 0)
                        Thread.Sleep(1000);
                    refused = Assert.Throws<WebException>(() => ServerExecutor.Send(requestOf(root)));
                }
                Assert.True(refused.Response != null, refused.Status + ": " + refused.Message);
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50124), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                Func<ArchiveFramesRequest, IServerRequestProcessor> processorOf = request =>
                    locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, request.AuthInfo, null));

                // The guards' group is forbidden the channel's archive.
                var byGuard = requestOf(guard);
                Assert.Throws<GardalorException>(() => processorOf(byGuard).Process(byGuard));

                // The super user may read any archive; the server without an archive ends the stream empty.
                var byRoot = requestOf(root);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Empty(processorOf(byRoot).Process(byRoot));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        [Fact]
        public void RunningServerChecksTheArchiveRightsBeforeGivingAChannelsFragments()
        {
            var channel = Guid.NewGuid();
            var day = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var guards = new UserGroup { Name = "Guards" };
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = guards });
                var stored = RightsConfig(run);
                stored.ChannelsBindings[channel] = new ChannelBindings();
                stored.ChannelsBindings[channel].ForbiddenGroupsArchive.Add(guards);
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var guard = AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass"));
                var urls = new ServerUrls("http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/");

                WebException refused = null;
                for (var attempt = 0; attempt < 3 && (refused == null || refused.Response == null); attempt++)
                {
                    if (attempt > 0)
                        Thread.Sleep(1000);
                    refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new GetFragmentsIntervalRequest(urls, channel, day, day.AddDays(1), 100, ArchiveTypes.Archive, root)));
                }
                Assert.True(refused.Response != null, refused.Status + ": " + refused.Message);
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50125), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                Func<ServerRequest, IList<object>> answer = request =>
                    locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, request.AuthInfo, null)).Process(request);

                Assert.Throws<GardalorException>(() => answer(new GetFragmentsIntervalRequest(urls, channel, day, day.AddDays(1), 100, ArchiveTypes.Archive, guard)));
                Assert.Throws<GardalorException>(() => answer(new GetFragmentsRudeRequest(urls, channel, ArchiveTypes.Archive, Gardalor.NewArchive.MediaTypes.Video, day, guard)));

                // Without an archive the interval's loader finds nothing to give; the rough search gives an empty list.
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Empty(answer(new GetFragmentsIntervalRequest(urls, channel, day, day.AddDays(1), 100, ArchiveTypes.Archive, root)));
                Assert.Empty(answer(new GetFragmentsRudeRequest(urls, channel, ArchiveTypes.Archive, Gardalor.NewArchive.MediaTypes.Video, day, root)));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
