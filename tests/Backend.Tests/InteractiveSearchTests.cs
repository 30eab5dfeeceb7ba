using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using InteractiveSearch.Common;
using InteractiveSearch.Common.Indexes;
using Xunit;

namespace Backend.Tests
{
    // The interactive search. The server's side (088): the search index loaded by the server's plug-in host, the motion
    // object store and InteractiveSearchWorker over a PostgreSQL server started on 127.0.0.1, and the running server's
    // InteractiveSearchRequestProcessor; a cross-camera search's walking times; the client's side (027): the search
    // settings, and InteractiveSearchClientPlugin, loaded by the server's plug-in host from the library, registering
    // its analyst client and visualizer (its settings windows and visualizers draw with WPF, which does not run under
    // Mono).
    public class InteractiveSearchTests
    {
        // The server's plug-in host loads the interactive search (088); its index (McIndex over a PersonIndex) is
        // found by an example whose embedding lies near the person's, and by drawn clothes of the same colours.
        [Fact]
        public void ServerRegistersTheSearchIndexAndAStoredPersonIsFoundByExample()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p.Name == "InteractiveSearch.Common");

            var clothes = new List<ObjectColor> { new ObjectColor(0.8f, 0.1f, 0.1f), new ObjectColor(0.1f, 0.1f, 0.6f) };
            var read = new McIndex(new PersonIndex(new[] { 0f, 0f, 0f }, clothes, false));
            Assert.Equal(PossibleClasses.Person, read.GetObjectClass());

            Assert.Equal(1, read.CountPatternMatches(Example(new[] { 10f, 10f, 10f }, clothes, false), out _));
            Assert.Equal(0, read.CountPatternMatches(Example(new[] { 100f, 0f, 0f }, clothes, false), out _));

            var drawn = new McIndex(new PersonIndex(new[] { 1f }, clothes, true));
            var green = clothes.Select(c => new ObjectColor(c.B, c.R, c.G)).ToList();
            Assert.Equal(1, drawn.CountPatternMatches(Example(new[] { 1f }, clothes, true), out _));
            Assert.Equal(0, drawn.CountPatternMatches(Example(new[] { 1f }, green, true), out _));
        }

        // A cross-camera search's walking times: within a plan by distance (ScaleFactor 4: one second a unit), between
        // plans only through their linked points (the link's distance 0.5 is 30 s); an object seen on one camera can be
        // on another after the shortest walk, and a camera on no plan keeps its own time.
        [Fact]
        public void WalkingTimesBetweenCamerasGoThroughThePlansLinks()
        {
            Guid cam1 = Guid.NewGuid(), cam2 = Guid.NewGuid(), cam3 = Guid.NewGuid(), elsewhere = Guid.NewGuid();
            var a = new Plan { ScaleFactor = 4 };
            var b = new Plan { ScaleFactor = 4 };
            var linkA = new PlansCoordLink { id = Guid.NewGuid(), abscissa = 0, ordinata = 10, target_plan = b.Id };
            var linkB = new PlansCoordLink { id = Guid.NewGuid(), abscissa = 0, ordinata = 0, target_plan = a.Id, id2 = linkA.id, distance = 0.5 };
            a.cameras.Add(new PlansCamera { channel_id = cam1, abscissa = 0, ordinata = 0 });
            a.cameras.Add(new PlansCamera { channel_id = cam2, abscissa = 30, ordinata = 40 });
            a.coord_links.Add(linkA);
            b.cameras.Add(new PlansCamera { channel_id = cam3, abscissa = 0, ordinata = 20 });
            b.coord_links.Add(linkB);

            ISearchSession session = new PlanRouteGraph();
            session.Initialize(new List<Plan> { a, b });
            var times = session.EstimateDurations(cam1, DateTime.UtcNow);
            Assert.Equal(TimeSpan.Zero, times[cam1]);
            Assert.Equal(50, times[cam2].TotalSeconds, 6);
            Assert.Equal(60, times[cam3].TotalSeconds, 6);

            var seen = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            var arrivals = session.BuildArrivalTimes(new List<Tuple<Guid, DateTime>>
                { Tuple.Create(cam3, seen.AddSeconds(-5)), Tuple.Create(cam3, seen), Tuple.Create(elsewhere, seen) });
            Assert.Equal(seen.AddSeconds(60), arrivals[cam1]);
            Assert.Equal(seen, arrivals[cam3]);
            Assert.Equal(seen, arrivals[elsewhere]);
        }

        private static IndexatorSearchParams Example(float[] embedding, List<ObjectColor> clothes, bool drawn)
        {
            return new IndexatorSearchParams(new McIndex(new PersonIndex(embedding, clothes, drawn)), 0);
        }

        private static object Create(string typeName, params object[] args)
        {
            var type = typeof(MotionObjectEvent).Assembly.GetType(typeName, true);
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        private static MotionObjectEvent MotionObject(DateTime time, double l, double t, double r, double b, PossibleClasses kind)
        {
            return new MotionObjectEvent { EventTime = time, Id = Guid.NewGuid(), L = l, T = t, R = r, B = b, Data = new byte[] { 1, 2, 3 }, ObjType = (int)kind, Trackid = Guid.NewGuid() };
        }

        // 088's motion object store: the database and its tables made on first use, an object stored once its time's
        // partition is made (the first save says a partition is needed), and found again by channel, time, place and class.
        [Fact]
        public void MotionObjectStoreFindsStoredObjectsByPlaceAndClass()
        {
            using (var server = new PostgreSqlServer())
            {
                var config = ArchiveDatabaseConfig.CreateModbConfig("127.0.0.1", server.Port, "postgres", "");
                var connector = Create("PostgresConnector", config);
                Assert.True((bool)Call(Create("DatabaseInitializer", connector), "Initialize"));
                var repository = Create("MotionObjectRepository", connector);

                var channel = Guid.NewGuid();
                var now = DateTime.UtcNow;
                var person = MotionObject(now.AddSeconds(-20), 0.1, 0.1, 0.3, 0.6, PossibleClasses.Person);
                var car = MotionObject(now.AddSeconds(-10), 0.6, 0.5, 0.9, 0.8, PossibleClasses.Vehicle);

                var args = new object[] { channel, person, false };
                Assert.False((bool)Call(repository, "SaveMotionObject", args));
                Assert.True((bool)args[2]);
                Call(repository, "CreatePartitionTables", person.EventTime);
                foreach (var mo in new[] { person, car })
                {
                    args = new object[] { channel, mo, false };
                    Assert.True((bool)Call(repository, "SaveMotionObject", args));
                }

                var search = new InteractiveSearchParams
                {
                    ChannelParams = new List<InteractiveSearchChannelParams> { new InteractiveSearchChannelParams { Channel = channel, FromTime = now.AddMinutes(-1), ToTime = now } },
                    forward = true,
                    objectsNum = 10
                };
                var all = (List<FramePartLink>)Call(repository, "GetInteractiveSearchResult", new List<Guid> { channel }, search, DateTime.MinValue);
                Assert.Equal(new[] { person.Id, car.Id }, all.Select(link => link.id).ToArray());
                Assert.All(all, link => Assert.Equal(channel, link.srcid));

                search.place = new System.Windows.Rect(0, 0, 0.5, 1);
                var left = (List<FramePartLink>)Call(repository, "GetInteractiveSearchResult", new List<Guid> { channel }, search, DateTime.MinValue);
                Assert.Equal(new[] { person.Id }, left.Select(link => link.id).ToArray());

                search.place = new System.Windows.Rect(0, 0, 1, 1);
                search.IndexatorParams = new IndexatorSearchParams { TypeOfObjects = new List<PossibleClasses> { PossibleClasses.Vehicle } };
                var cars = (List<FramePartLink>)Call(repository, "GetInteractiveSearchResult", new List<Guid> { channel }, search, DateTime.MinValue);
                Assert.Equal(new[] { car.Id }, cars.Select(link => link.id).ToArray());

                var other = (List<FramePartLink>)Call(repository, "GetInteractiveSearchResult", new List<Guid> { Guid.NewGuid() }, search, DateTime.MinValue);
                Assert.Empty(other);
            }
        }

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

        // A trajectory segment whose two ends share one instant: the sampled point is the segment's end, not NaN.
        [Fact]
        public void TrajectorySampleOfASegmentWithNoDurationIsItsEnd()
        {
            var at = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var point = ObvoVikTrajectoryAlgorithm.InterpolatePoint(new System.Windows.Point(0, 0), new System.Windows.Point(4, 2), at, at, at);
            Assert.Equal(new System.Windows.Point(4, 2), point);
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
            var archivePath = Path.Combine(Path.GetTempPath(), "interactive-search-" + Guid.NewGuid().ToString("N") + ".xml");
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

                    var archive = new ArchiveSource(new ArchiveManager2(new ArchiveConfig(archivePath), true, new ArchiveDrivesService(), new ArchiveEngineTests.NoDecoding(), new ConfigReader()));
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

        [Fact]
        public void InteractiveSearchClientPluginRegistersItsVisualizerForItsAnalystClient()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var client = registry.AnalystClientTypes.Single(t => t.Name == "InteractiveSearchAnalystClient");
            var visualizer = registry.RTVisualizers.Single(p => p.Key.Name == "InteractiveSearchPluginVisualiser");
            Assert.Equal(new[] { client.GUID }, visualizer.Value);
        }
    }

    // Debian's PostgreSQL server, started for one test on 127.0.0.1 (a free port, its own data directory, run as the
    // postgres user as the server refuses root), ended and its directory removed on Dispose.
    internal sealed class PostgreSqlServer : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pg-" + Guid.NewGuid().ToString("N"));
        private readonly string _bin = Directory.GetDirectories("/usr/lib/postgresql").OrderBy(d => d).Last() + "/bin/";
        public readonly int Port;

        public PostgreSqlServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(_dir);
            Run("chown", "postgres " + _dir);
            AsPostgres($"{_bin}initdb -D {_dir}/data -A trust -U postgres");
            AsPostgres($"{_bin}pg_ctl -D {_dir}/data -w -t 30 -l {_dir}/log -o \\\"-p {Port} -k {_dir} -c listen_addresses=127.0.0.1\\\" start");
        }

        private static void AsPostgres(string command)
        {
            Run("su", $"postgres -s /bin/sh -c \"{command}\"");
        }

        private static void Run(string file, string args)
        {
            var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            Assert.True(process.WaitForExit(60000), file + " did not end");
            Assert.True(process.ExitCode == 0, file + ": " + output);
        }

        public void Dispose()
        {
            try
            {
                AsPostgres($"{_bin}pg_ctl -D {_dir}/data -w -m immediate stop");
            }
            finally
            {
                Directory.Delete(_dir, true);
            }
        }
    }
}
