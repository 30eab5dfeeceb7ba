using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using InteractiveSearch.Common;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Track12Tests
    {
        // The client search's settings (027's SearchSettingsProvider, which TrackingServiceFactory hands the searches):
        // the indexed channels of each server, read from the configuration; a server whose channels are not indexed
        // is not asked, and the labels show seconds only (milliseconds are off).
        [Fact]
        public void SearchSettingsGroupTheIndexedChannelsByTheirServer()
        {
            var config = new CommonConfig();
            var first = new SecServer { Name = "first" };
            var second = new SecServer { Name = "second" };
            var third = new SecServer { Name = "third" };
            config.AddServer(first);
            config.AddServer(second);
            config.AddServer(third);
            var door = AddChannel(config, "door", true, first);
            AddChannel(config, "yard", false, first);
            var gate = AddChannel(config, "gate", true, second);
            var hall = AddChannel(config, "hall", true, first);
            AddChannel(config, "roof", false, third);

            ISearchSettings settings = new SearchSettingsProvider(new ChannelsConfigReader(new CommonConfigHolder(config)));
            var byServer = settings.ChannelsByServer();

            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(id => id), byServer.Keys.OrderBy(id => id));
            Assert.Equal(new List<Guid> { door, hall }, byServer[first.Id]);
            Assert.Equal(new List<Guid> { gate }, byServer[second.Id]);
            Assert.Equal("T", settings.TimeFormat());
        }

        private sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // The server's interactive search of the motion objects (088's InteractiveSearchWorker, which the
        // InteractiveSearchRequestProcessor reads): the PostgreSQL server named in the archive's settings is searched
        // over the server's archive (ArchiveSource), the found objects come one at a time, then the search's end; the
        // number of objects asked for ends the search early.
        [Fact]
        public void InteractiveSearchFindsTheStoredMotionObjectsOfTheArchivesDatabase()
        {
            var configPath = Path.Combine(AppDataLocator.GetAppDataPath(), "ArchiveConfig");
            var saved = File.Exists(configPath) ? File.ReadAllBytes(configPath) : null;
            var archivePath = Path.Combine(Path.GetTempPath(), "track12-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                using (var server = new PostgreSqlServer())
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(configPath));
                    var settings = new ArchiveConfig(configPath);
                    settings.PostgreSqlConfig = new ArchiveConfig.ArchivePostgreSqlConfig { Port = server.Port, User = "postgres" };
                    Assert.True(settings.Serialize());

                    var channel = Guid.NewGuid();
                    var now = DateTime.UtcNow;
                    var store = new PostgreSqlMotionStorage(ArchiveDatabaseConfig.CreateModbConfig("127.0.0.1", server.Port, "postgres", ""));
                    var person = new MotionObjectEvent { EventTime = now.AddSeconds(-20), Id = Guid.NewGuid(), L = 0.1, T = 0.1, R = 0.3, B = 0.6, Data = new byte[] { 1 }, ObjType = (int)PossibleClasses.Person, Trackid = Guid.NewGuid() };
                    var car = new MotionObjectEvent { EventTime = now.AddSeconds(-10), Id = Guid.NewGuid(), L = 0.6, T = 0.5, R = 0.9, B = 0.8, Data = new byte[] { 2 }, ObjType = (int)PossibleClasses.Vehicle, Trackid = Guid.NewGuid() };
                    Assert.True(store.AddMotionObjectAsync(channel, person).Wait(30000));
                    Assert.True(store.AddMotionObjectAsync(channel, car).Wait(30000));

                    var archive = new ArchiveSource(new ArchiveManager2(new ArchiveConfig(archivePath), true, new ArchiveDrivesService(), new Archive7Tests.NoDecoding(), new ConfigReader()));
                    Func<int, List<Guid>> search = count =>
                    {
                        var searchParams = new InteractiveSearchParams
                        {
                            ChannelParams = new List<InteractiveSearchChannelParams> { new InteractiveSearchChannelParams { Channel = channel, FromTime = now.AddMinutes(-1), ToTime = now } },
                            fromTime = now.AddMinutes(-1),
                            toTime = now,
                            forward = true,
                            objectsNum = count
                        };
                        var worker = new InteractiveSearchWorker(new AnalysisServiceFactory(), archive, searchParams, ArchiveTypes.MainArchive);
                        var found = new List<Guid>();
                        for (var i = 0; i < 10; i++)
                        {
                            var result = worker.GetNext(5000);
                            Assert.NotNull(result);
                            if (result.FramePart != null)
                                found.Add(result.FramePart.id);
                            if (result.SearchState.SearchFinished)
                                return found;
                        }
                        throw new InvalidOperationException("the search did not end");
                    };

                    Assert.Equal(new[] { person.Id, car.Id }, search(10));
                    Assert.Equal(new[] { person.Id }, search(1));
                }
            }
            finally
            {
                if (saved != null)
                    File.WriteAllBytes(configPath, saved);
                else if (File.Exists(configPath))
                    File.Delete(configPath);
                File.Delete(archivePath);
            }
        }

        // The running server answers a client's interactive search (InteractiveSearchRequest) with 088's processor, built
        // by its locator with the request validator and the analysis factory its archive module registers; the search
        // reads the server's archive, so a server without one cannot start it.
        [Fact]
        public void RunningServerAnswersAnInteractiveSearchWithItsProcessor()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var urls = new ServerUrls("http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/");
                var search = new InteractiveSearchParams { ChannelParams = new List<InteractiveSearchChannelParams>(), objectsNum = 10 };
                var request = new InteractiveSearchRequest(urls, root, search);
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50126), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);

                var processor = run.Services.Resolve<IRequestProcessorLocator>().ProcessRequest(request, new RequestParameters(client, null, null, null, null, root, null));
                Assert.IsType<InteractiveSearchRequestProcessor>(processor);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Equal("archive", Assert.Throws<ArgumentNullException>(() => processor.Process(request)).ParamName);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private static Guid AddChannel(CommonConfig config, string name, bool indexed, SecServer server)
        {
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = name, IsIndexatorEnabled = indexed };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id };
            return channel.Id;
        }
    }
}
