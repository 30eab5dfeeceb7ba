using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using ClientLib;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Analysis.NeuroTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.Network;
using Gardalor.Network.WebSockets;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using InteractiveSearch.Common.CrossCameraTracking;
using Xunit;

namespace Backend.Tests
{
    // Cross-camera tracking: the search's tracking worker and the representatives it picks from stored person indexes;
    // the trajectories between cameras and, in the client's plan timeline (065's PlanTrajectoryService), across plans;
    // where a found part's link goes in a result list; the neuro tracking; the running server's tracking processors
    // (start, step, result save) as its request locator finds them, and the client's side of a tracking (065's step,
    // CrossCameraTrackingClient) against the running server on 127.0.0.1.
    // RuntimeContext.Config is the process's configuration: the tests that set it run one at a time.
    public class CrossCameraTrackingTests
    {
        private static ArchiveFramePartResult Found(Guid channel, DateTime time, double x, double colorDistance)
        {
            var link = new FramePartLink(Guid.NewGuid(), channel, time, null, new Rect(x, 0.2, 0.1, 0.4), null,
                FramePartLinkType.MotionObject) { ColorDistance = colorDistance };
            return new ArchiveFramePartResult(link, time, false);
        }

        // The search's found parts of one person walking on one camera (five frames half a second apart, the middle one
        // nearest in colour) and of one seen once on another camera, handed to the tracking worker as the step
        // processor hands them: once the search says it is over, the worker gives each track's representatives (the
        // nearest and the ends, a second apart) marked with their track's id, then the end of the results.
        [Fact]
        public void SearchWorkerGivesEachTrackItsRepresentatives()
        {
            var start = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var walk = new List<ArchiveFramePartResult>();
            for (int i = 0; i < 5; i++)
                walk.Add(Found(first, start.AddSeconds(i * 0.5), 0.1 + i * 0.02, i == 2 ? 0.05 : 0.1));
            var other = Found(second, start.AddSeconds(1), 0.6, 0.1);

            using (var worker = new CrossCameraTrackingSearchWorker())
            {
                foreach (var found in walk)
                    worker.AddNewArchiveFramePartResult(found);
                worker.AddNewArchiveFramePartResult(other);
                Assert.False(worker.ThatsAllObjects);
                worker.AddNewArchiveFramePartResult(new ArchiveFramePartResult(null, start.AddSeconds(3), true));
                Assert.True(worker.ThatsAllObjects);

                var results = new List<FramePartLink>();
                ArchiveFramePartResult next;
                while ((next = worker.GetNext(1000)) != null && next.FramePart != null)
                    results.Add(next.FramePart);

                Assert.NotNull(next);
                Assert.True(next.SearchState.SearchFinished);
                Assert.Equal(new[] { walk[0].FramePart, walk[2].FramePart, walk[4].FramePart, other.FramePart }, results);
                Assert.All(results.GetRange(0, 3), l => Assert.Equal(walk[0].FramePart.id, l.GroupId));
                Assert.Equal(5, walk[4].FramePart.GroupMemberCount);
                Assert.Equal(other.FramePart.id, other.FramePart.GroupId);
            }
        }

        private static readonly DateTime Start = new DateTime(2026, 1, 1, 12, 0, 0);

        internal static MacroscopIndex Person(double[] top, double[] legs)
        {
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, top[0], top[1], top[2], 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, legs[0], legs[1], legs[2], 0.4, 3));
            return new MacroscopIndex(true) { Pattern = person };
        }

        private static IndexatorPattern Seen(MacroscopIndex index, int second)
        {
            return new IndexatorPattern(index.SerializeWithId()) { ChannelId = Guid.Empty, TimeStamp = Start.AddSeconds(second) };
        }

        internal static bool IsRedTop(AbstractIndex index)
        {
            var top = ((MacroscopIndex)index).Pattern.Parts[0];
            return top.MeanRed > top.MeanGreen;
        }

        // Cross-camera matching picks the examples a search compares against: eight sightings of two differently
        // dressed people (the stored index bytes read back by the index serializer) are grouped, and the chosen
        // representatives cover both people.
        [Fact]
        public void RepresentativesCoverBothDressedPeople()
        {
            PluginFactory.GetDeviceRegistry(); // the server's plug-in host, which takes the index format
            var patterns = new List<IndexatorPattern>();
            for (int i = 0; i < 4; i++)
            {
                patterns.Add(Seen(Person(new double[] { 200 - i * 5, 30, 30 }, new double[] { 20, 30, 180 + i * 5 }), i));
                patterns.Add(Seen(Person(new double[] { 30, 200 - i * 5, 30 }, new double[] { 128 + i * 5, 128, 128 }), 10 + i));
            }

            List<AbstractIndex> chosen = null;
            new IndexSelector().SelectRepresentativeIndexes(patterns, ref chosen);

            Assert.NotNull(chosen);
            Assert.Contains(chosen, IsRedTop);
            Assert.Contains(chosen, x => !IsRedTop(x));
        }

        // A tracking's outcome kept for training: the running server's save processor writes one file a compared object
        // (its likeness, then the colour clusters of its tracked parts, made from its stored index) under NeuroData on
        // the server's first good archive drive that keeps a database, in a folder of the tracked object.
        [Fact]
        public void RunningServerKeepsATrackingResultOnItsArchiveDrive()
        {
            var root = Path.Combine(Path.GetTempPath(), "neuro-" + Guid.NewGuid().ToString("N"));
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            List<ArchiveDriveSettings> drives = null;
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                drives = ServerContext.ServerSettings.archiveDrivesList;
                drives.Insert(0, new ArchiveDriveSettings { DriveName = root, Path = "archive", DriveStatus = ArchiveDriveStatus.Correct, DriveId = Guid.NewGuid(), EnableDatabaseOnDrive = true });
                drives.Insert(0, new ArchiveDriveSettings { DriveName = root, Path = "lost", DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNotFound, DriveId = Guid.NewGuid(), EnableDatabaseOnDrive = true });

                var target = Guid.NewGuid();
                var candidate = Guid.NewGuid();
                var result = new Gardalor.Analysis.NeuroTracking.TrackingResult { TargetID = target, Results = new List<NeuroComparison>
                {
                    new NeuroComparison { Result = 1.0, NSample = new IndexClusters { ObjectID = target, Index = Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 }).SerializeWithId() } },
                    new NeuroComparison { Result = 0.0, NSample = new IndexClusters { ObjectID = candidate, Index = Person(new double[] { 30, 200, 30 }, new double[] { 128, 128, 128 }).SerializeWithId() } },
                    null
                } };

                // Through the server's locator, which the archive module registered the processor with.
                var request = new TrackingResultSaveRequest("http://127.0.0.1/", Guid.NewGuid(), AuthInfo.CreateFromStrings("root", "x"), result);
                run.Services.Resolve<IRequestProcessorLocator>().ProcessRequest(request, new RequestParameters(null, null, null, null, null, request.AuthInfo, null)).Process(request);

                var folder = Path.Combine(root, "archive", "NeuroData", target.ToString());
                Assert.False(Directory.Exists(Path.Combine(root, "lost")));
                Assert.Equal(2, Directory.GetFiles(folder, "*.ndat").Length);
                var lines = File.ReadAllLines(Path.Combine(folder, target + ".ndat"));
                Assert.Equal("1.0", lines[0]);
                Assert.StartsWith("PART", lines[1]);
                Assert.Equal(new[] { "1", "2" }, lines.Skip(2).Select(l => l.Split('\t')[0]).ToArray());
                Assert.Equal("0.0", File.ReadAllLines(Path.Combine(folder, candidate + ".ndat"))[0]);
            }
            finally
            {
                if (drives != null)
                    drives.RemoveAll(d => d.DriveName == root);
                run.Terminator.Terminate(0, "test");
                run.Stop();
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        // Cross-camera tracking, the trajectory between two cameras: the path turns once at a right
        // angle, and the corner's time splits the interval in proportion to the two legs.
        [Fact]
        public void ATrajectoryBetweenCamerasTurnsOnceWithTimeSplitByTheLegs()
        {
            var start = new DateTime(2026, 3, 2, 10, 0, 0);
            var from = new System.Windows.Point(0, 0);
            var to = new System.Windows.Point(30, 10);

            var elbow = ClientLib.TrajectoryMath.GetElbowPoint(from, to, start, start.AddSeconds(40));
            Assert.Equal(new System.Windows.Point(0, 10), elbow.Position);
            Assert.Equal(start.AddSeconds(10), elbow.Time);
            Assert.Equal(new System.Windows.Point(0, 5), ClientLib.TrajectoryMath.InterpolateOrthogonal(from, to, start, start.AddSeconds(40), start.AddSeconds(5)));
            // Given the other way round in time, the path is the same.
            Assert.Equal(new System.Windows.Point(15, 10), ClientLib.TrajectoryMath.InterpolateOrthogonal(to, from, start.AddSeconds(40), start, start.AddSeconds(25)));
        }

        // Two places seen at the same moment leave no time to move between them: the path is asked for at that moment
        // and gives a point on it (its corner), not an undefined one.
        [Fact]
        public void ATrajectoryBetweenTwoPlacesSeenAtOneMomentGivesAPointOnIt()
        {
            var start = new DateTime(2026, 3, 2, 10, 0, 0);

            Assert.Equal(new System.Windows.Point(0, 10), ClientLib.TrajectoryMath.InterpolateOrthogonal(new System.Windows.Point(0, 0), new System.Windows.Point(30, 10), start, start, start));
        }

        // Cross-camera tracking, a camera's part of a trajectory: the path runs through the camera's point at
        // its middle time, each half turning once; the samples drawn are the halves' corners and the camera's point.
        [Fact]
        public void ACameraTrajectorySegmentIsSampledAtItsCornersAndItsCameraPoint()
        {
            var start = new DateTime(2026, 3, 2, 10, 0, 0);
            var segment = new CameraTrajectorySegment(start, start.AddSeconds(80), start.AddSeconds(40),
                new System.Windows.Point(0, 0), new System.Windows.Point(50, 30), new System.Windows.Point(30, 10),
                Guid.NewGuid(), Guid.NewGuid(), new CurvedPointInterpolator());

            var samples = segment.GetSamples();
            Assert.Equal(new[] { new System.Windows.Point(0, 10), new System.Windows.Point(30, 30), new System.Windows.Point(30, 10) }, samples.Select(p => p.Point).ToArray());
            Assert.Equal(new[] { start.AddSeconds(10), start.AddSeconds(60), start.AddSeconds(40) }, samples.Select(p => p.Time).ToArray());
            Assert.Equal(new System.Windows.Point(30, 20), segment.GetPointAt(start.AddSeconds(50)));
        }

        // Where a cross-camera search puts a found frame part's link in its result list: FramePartLinkLocator by time
        // within the link's group (the group's first index added), a link of a new group before the first group that
        // starts later; FrameLinkSorter (its by-distance override) by colour distance, a new group before the first
        // group whose first link is farther.
        [Fact]
        public void FoundLinkGoesIntoItsGroupInOrderAndANewGroupBeforeTheFirstLaterGroup()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var start = new DateTime(2026, 1, 1, 12, 0, 0);
            Func<Guid, int, double, Gardalor.Archiving.FramePartLink> link = (group, seconds, distance) =>
                new Gardalor.Archiving.FramePartLink(Guid.NewGuid(), Guid.NewGuid(), start.AddSeconds(seconds), null,
                    new System.Windows.Rect(), null) { GroupId = group, ColorDistance = distance };
            var links = new System.Collections.Generic.List<Gardalor.Archiving.FramePartLink>
            {
                link(first, 0, 0.2), link(first, 10, 0.4), link(second, 20, 0.5), link(second, 30, 0.6),
            };

            var byTime = new FramePartLinkLocator();
            Assert.Equal(3, byTime.FindInsertionIndex(link(second, 25, 0.9), links));
            Assert.Equal(2, byTime.FindInsertionIndex(link(Guid.NewGuid(), 15, 0.9), links));
            Assert.Equal(4, byTime.FindInsertionIndex(link(Guid.NewGuid(), 40, 0.9), links));

            FramePartLinkLocator byDistance = new FrameLinkSorter();
            Assert.Equal(1, byDistance.FindInsertionIndex(link(first, 99, 0.3), links));
            Assert.Equal(2, byDistance.FindInsertionIndex(link(Guid.NewGuid(), 0, 0.45), links));
        }

        // The running server answers a client's cross-camera tracking step with the neuro tracking processor, registered
        // after its base (088's step processor) in the archive module: the server keeps the last processor registered
        // for a request type. Its step starts the base's search over the server's archive, which a server without one
        // cannot start.
        [Fact]
        public void RunningServerAnswersACrossCameraTrackingStepWithTheNeuroProcessor()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "neuro", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var user = AuthInfo.CreateFromStrings("neuro", MD5Helper.MD5Hash("pass"));
                var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                ArchiveProvidingTests.RightsConfig(run).ChannelsBindings[door.Id] = new ChannelBindings();
                var search = new InteractiveSearchParams
                {
                    ChannelParams = new List<InteractiveSearchChannelParams> { new InteractiveSearchChannelParams { Channel = door.Id, FromTime = DateTime.UtcNow.AddHours(-1), ToTime = DateTime.UtcNow } },
                    IndexatorParams = new IndexatorSearchParams(Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 }), 0.2),
                    objectsNum = 10
                };
                var request = new CrossCameraTrackingProcessStepRequest(Guid.NewGuid().ToString(), user, search, ArchiveTypes.MainArchive);
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50127), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);

                var processor = run.Services.Resolve<IRequestProcessorLocator>().ProcessRequest(request, new RequestParameters(client, null, null, null, null, user, null));

                Assert.IsType<NeuroTrackingStepRequestProcessor>(processor);
                Assert.Equal("archive", Assert.Throws<ArgumentNullException>(() => processor.Process(request)).ParamName);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // With a trained network beside the program (tnn.np4), the neuro tracking keeps the found objects the network
        // takes for the sample (its first output 0.5 or more) and drops the others; the end of the results still comes.
        [Fact]
        public void NeuroTrackingKeepsOnlyTheObjectsTheNetworkTakesForTheSample()
        {
            PluginFactory.GetDeviceRegistry(); // the server's plug-in host, which takes the index format
            var sample = Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 });
            var same = Person(new double[] { 198, 32, 30 }, new double[] { 22, 30, 178 });
            var other = Person(new double[] { 30, 200, 30 }, new double[] { 128, 128, 128 });
            var networkFile = Path.Combine(Path.GetDirectoryName(AppInfo.GetExecutablePath()), "tnn.np4");
            // 12 inputs (two parts: L, a, b, X, Y, Size apart), one output: near colours give more than 0.5.
            var weights = string.Join(" ", Enumerable.Range(0, 12).Select(i => i % 6 < 3 ? "-0.5" : "0"));
            File.WriteAllLines(networkFile, new[] { "12 1", "4 " + weights });
            try
            {
                var worker = new NeuroTrackingSearchWorker { SampleIndex = sample };
                var start = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
                var kept = new FramePartLink(Guid.NewGuid(), Guid.NewGuid(), start, null, new Rect(0.2, 0.2, 0.1, 0.4), same.SerializeWithId());
                var dropped = new FramePartLink(Guid.NewGuid(), Guid.NewGuid(), start.AddSeconds(1), null, new Rect(0.5, 0.2, 0.1, 0.4), other.SerializeWithId());
                worker.AddNewArchiveFramePartResult(new ArchiveFramePartResult(kept, start, false));
                worker.AddNewArchiveFramePartResult(new ArchiveFramePartResult(dropped, start.AddSeconds(1), false));
                worker.AddNewArchiveFramePartResult(new ArchiveFramePartResult(null, start.AddSeconds(2), true));

                var results = new List<ArchiveFramePartResult>();
                ArchiveFramePartResult next;
                while ((next = worker.GetNext(1000)) != null && !next.SearchState.SearchFinished)
                    results.Add(next);

                Assert.NotNull(next);
                Assert.Equal(new[] { kept }, results.Select(r => r.FramePart));
            }
            finally
            {
                File.Delete(networkFile);
            }
        }

        static readonly DateTime T0 = new DateTime(2026, 12, 16, 10, 0, 0, DateTimeKind.Utc);

        // The client's factory is given a decoder it does not use for the timeline.
        sealed class NoDecoding : FrameDecodingService
        {
            public Gardalor.RealTimeFrameProviding.RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData) { throw new NotSupportedException(); }
            public DecodedAsyncDistributor CreateCpuAsyncDistributor(Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber) { throw new NotSupportedException(); }
            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }
            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        // A part the client's search found, as its engine queues it (FramePartWithReqId over the server's link) and
        // the track keeps it (SearchFrameWrapper).
        static ExcludedObject ClientFoundPart(Guid channelId, double seconds)
        {
            var link = new FramePartLink(Guid.NewGuid(), channelId, T0.AddSeconds(seconds), null, new Rect(0.1, 0.1, 0.2, 0.4), new byte[] { 1 });
            return new SearchFrameWrapper(new FramePartWithReqId(Guid.NewGuid(), link));
        }

        static Plan PlanWith(params PlansCamera[] cameras)
        {
            var plan = new Plan();
            plan.cameras.AddRange(cameras);
            return plan;
        }

        static void WithPlans(List<Plan> plans, Action action)
        {
            var previous = RuntimeContext.Config;
            try
            {
                RuntimeContext.Config = new CommonConfig { Plans = plans };
                action();
            }
            finally
            {
                RuntimeContext.Config = previous;
            }
        }

        // The client's service factory (065's, built as TrackingServiceFactory) makes the plan timeline, 065's
        // PlanTrajectoryService, which places a tracked object's found parts on the plan: the parts (given out of order)
        // are grouped by camera, the object stands at a camera until the middle of its sightings there and then
        // moves in a straight line toward the next camera, reaching it at the middle of that camera's sightings.
        [Fact]
        public void FoundPartsOnOnePlanArePlacedAlongThePathBetweenTheCameras()
        {
            Guid hall = Guid.NewGuid(), door = Guid.NewGuid();
            var plan = PlanWith(new PlansCamera { channel_id = hall, abscissa = 0, ordinata = 0 }, new PlansCamera { channel_id = door, abscissa = 100, ordinata = 0 });
            WithPlans(new List<Plan> { plan }, () =>
            {
                var service = (PlanTrajectoryService)new TrackingServiceFactory(new AnalysisServiceFactory(), new NoDecoding()).CreateServiceContext();
                service.SetSourceParts(new List<ExcludedObject> { ClientFoundPart(door, 14), ClientFoundPart(hall, 0), ClientFoundPart(door, 10), ClientFoundPart(hall, 4) });

                Assert.Equal(new Point(0, 0), service.CreatePartAt(T0.AddSeconds(1)).Point);
                Assert.Equal(new Point(10, 0), service.CreatePartAt(T0.AddSeconds(3)).Point);
                Assert.Equal(new Point(50, 0), service.CreatePartAt(T0.AddSeconds(7)).Point);
                var atDoor = service.CreatePartAt(T0.AddSeconds(11));
                Assert.Equal(new Point(90, 0), atDoor.Point);
                Assert.Equal(plan.Id, atDoor.PlanId);
                Assert.Equal(new Point(100, 0), service.CreatePartAt(T0.AddSeconds(13)).Point);

                var interval = Assert.Single(service.GetWriter().Intervals);
                Assert.Equal(plan.Id, interval.PlanId);
                Assert.Equal(new[] { new Point(0, 0), new Point(100, 0) }, interval.Points);
                Assert.Equal(T0, interval.StartTime);
                Assert.Equal(T0.AddSeconds(14), interval.EndTime);
                Assert.Same(interval, atDoor.PlanInfo);
            });
        }

        // Cameras on two plans: the object leaves the first plan through its passage to the second, halfway through
        // the time between the sightings, and enters the second plan at that plan's passage back; the writer keeps one
        // interval a plan, the first closed at the passage, the second starting where the first ended.
        [Fact]
        public void PassingToAnotherPlanGoesThroughThePlansPassages()
        {
            Guid hall = Guid.NewGuid(), office = Guid.NewGuid();
            var ground = PlanWith(new PlansCamera { channel_id = hall, abscissa = 0, ordinata = 0 });
            var upper = PlanWith(new PlansCamera { channel_id = office, abscissa = 200, ordinata = 100 });
            ground.coord_links.Add(new PlansCoordLink { id = Guid.NewGuid(), abscissa = 50, ordinata = 0, target_plan = upper.Id });
            upper.coord_links.Add(new PlansCoordLink { id = Guid.NewGuid(), abscissa = 100, ordinata = 100, target_plan = ground.Id });
            WithPlans(new List<Plan> { ground, upper }, () =>
            {
                var service = new PlanTrajectoryService();
                service.SetSourceParts(new List<ExcludedObject> { ClientFoundPart(hall, 0), ClientFoundPart(hall, 4), ClientFoundPart(office, 10), ClientFoundPart(office, 14) });

                var leaving = service.CreatePartAt(T0.AddSeconds(5));
                Assert.Equal(ground.Id, leaving.PlanId);
                Assert.Equal(new Point(30, 0), leaving.Point);
                var entering = service.CreatePartAt(T0.AddSeconds(8.5));
                Assert.Equal(upper.Id, entering.PlanId);
                Assert.Equal(new Point(130, 100), entering.Point);
                Assert.Equal(new Point(180, 100), service.CreatePartAt(T0.AddSeconds(11)).Point);

                var intervals = service.GetWriter().Intervals;
                Assert.Equal(2, intervals.Count);
                Assert.Equal(ground.Id, intervals[0].PlanId);
                Assert.Equal(new[] { new Point(0, 0), new Point(50, 0) }, intervals[0].Points);
                Assert.Equal(T0.AddSeconds(7), intervals[0].EndTime);
                Assert.Equal(upper.Id, intervals[1].PlanId);
                Assert.Equal(new[] { new Point(100, 100), new Point(200, 100) }, intervals[1].Points);
                Assert.Equal(T0.AddSeconds(7), intervals[1].StartTime);
                Assert.Equal(T0.AddSeconds(14), intervals[1].EndTime);
                Assert.Same(intervals[0], leaving.PlanInfo);
                Assert.Same(intervals[1], entering.PlanInfo);
            });
        }

        // In orthogonal mode the object moves along right angles: from the first camera up to the second camera's
        // row, then along it (the turn timed by the legs' lengths), not in a straight line.
        [Fact]
        public void OrthogonalModeMovesAlongRightAngles()
        {
            Guid hall = Guid.NewGuid(), door = Guid.NewGuid();
            var plan = PlanWith(new PlansCamera { channel_id = hall, abscissa = 0, ordinata = 0 }, new PlansCamera { channel_id = door, abscissa = 100, ordinata = 100 });
            WithPlans(new List<Plan> { plan }, () =>
            {
                var service = new PlanTrajectoryService { IsOrthogonal = true };
                service.SetSourceParts(new List<ExcludedObject> { ClientFoundPart(hall, 0), ClientFoundPart(hall, 4), ClientFoundPart(door, 10), ClientFoundPart(door, 14) });

                Assert.Equal(new Point(0, 40), service.CreatePartAt(T0.AddSeconds(4)).Point);
                Assert.Equal(new Point(0, 70), service.CreatePartAt(T0.AddSeconds(5.5)).Point);
                Assert.Equal(new Point(30, 100), service.CreatePartAt(T0.AddSeconds(8.5)).Point);
            });
        }

        // A position asked for before the timeline has any found parts is refused.
        [Fact]
        public void PositionBeforeAnyPartsIsRefused()
        {
            Assert.Throws<MissingConfigException>(() => new PlanTrajectoryService().CreatePartAt(T0));
        }

        // The running server answers a client's start of a cross-camera tracking (CrossCameraTrackingStartRequest) with
        // 107's start processor, built by its locator beside the step processor. A user allowed the channel's archive
        // passes the validator; the processor then reads the server's archive for the start frame's links, so a server
        // without one cannot answer. A user whose group may not see the channel's archive, or a channel the
        // configuration does not bind, is refused before any work starts.
        [Fact]
        public void RunningServerAnswersATrackingStartWithItsProcessorForAnAllowedUserOnly()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var operators = new UserGroup { Name = "Operators" };
                var guards = new UserGroup { Name = "Guards" };
                config.AddUser(new User { Name = "operator", PassHash = MD5Helper.MD5Hash("pass"), Group = operators });
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = guards });
                var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                var bindings = new ChannelBindings();
                bindings.ForbiddenGroupsArchive.Add(guards);
                ArchiveProvidingTests.RightsConfig(run).ChannelsBindings[door.Id] = bindings;
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50127), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                Func<string, Guid, CrossCameraTrackingStartRequest> start = (name, channelId) => new CrossCameraTrackingStartRequest("localhost", channelId,
                    AuthInfo.CreateFromStrings(name, MD5Helper.MD5Hash("pass")),
                    new CrossCameraTrackingStartParameters { ChannelId = channelId, OriginalFrameUtcTime = DateTime.UtcNow.AddMinutes(-1), IsStart = true });
                Func<CrossCameraTrackingStartRequest, IServerRequestProcessor> build = request =>
                    locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, request.AuthInfo, null));

                var allowed = start("operator", door.Id);
                var processor = build(allowed);
                Assert.IsType<CrossCameraTrackingStartRequestProcessor>(processor);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Equal("archive", Assert.Throws<ArgumentNullException>(() => processor.Process(allowed)).ParamName);

                var refused = start("guard", door.Id);
                Assert.IsType<ServerAccessDeniedException>(Record.Exception(() => build(refused).Process(refused)));
                var unknown = start("operator", Guid.NewGuid());
                // The validator's look-up of the channel's bindings fails, and it answers with that error.
                Assert.IsType<System.Collections.Generic.KeyNotFoundException>(Record.Exception(() => build(unknown).Process(unknown)));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The running server answers a client's cross-camera tracking step (CrossCameraTrackingProcessStepRequest) with
        // 088's step processor, built by its locator beside the interactive search processor; the step splits the
        // search into one search a channel over the server's archive, so a server without one cannot start it.
        [Fact]
        public void RunningServerAnswersACrossCameraTrackingStepWithItsProcessor()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "operator", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var user = AuthInfo.CreateFromStrings("operator", MD5Helper.MD5Hash("pass"));
                var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                var rights = ArchiveProvidingTests.RightsConfig(run);
                rights.ChannelsBindings[door.Id] = new ChannelBindings();
                var channel = new InteractiveSearchChannelParams { Channel = door.Id, FromTime = DateTime.UtcNow.AddHours(-1), ToTime = DateTime.UtcNow };
                var search = new InteractiveSearchParams
                {
                    ChannelParams = new List<InteractiveSearchChannelParams> { channel },
                    IndexatorParams = new IndexatorSearchParams(),
                    objectsNum = 10
                };
                var request = new CrossCameraTrackingProcessStepRequest(Guid.NewGuid().ToString(), user, search, ArchiveTypes.MainArchive);
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50127), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);

                var processor = run.Services.Resolve<IRequestProcessorLocator>().ProcessRequest(request, new RequestParameters(client, null, null, null, null, user, null));
                Assert.IsAssignableFrom<CrossCameraTrackingStepRequestProcessor>(processor);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Equal("archive", Assert.Throws<ArgumentNullException>(() => processor.Process(request)).ParamName);
                Assert.Single(search.ChannelParams);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // A client's cross-camera tracking step (065's IndexatorPatternSearchStep over CrossCameraSearchBase,
        // GroupFrameSearcher and ChannelSearcher) sends its CrossCameraTrackingProcessStepRequest to the running server
        // its configuration binds the channel to; without a licence the server refuses it (403) before its step
        // processor runs, and the client's search ends with nothing found.
        [Fact]
        public void ClientsTrackingStepIsSentToTheRunningServerAndEndsOnItsRefusal()
        {
            var previousContext = SynchronizationContext.Current;
            var previousConfig = RuntimeContext.Config;
            ServerUpdateTests.WithServer((url, services) =>
            {
                try
                {
                    var port = new Uri(url).Port;
                    var config = new CommonConfig();
                    var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                    config.AddServer(server);
                    var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                    config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                    config.ChannelsBindings[door.Id] = new ChannelBindings { ServerId = server.Id };
                    RuntimeContext.Config = config;
                    NetworkProtocolProvider.SetClientInitArgs(new ClientInitArgs("127.0.0.1", port, NetworkProtocol.Http, ServerUpdateTests.Viewer, Guid.NewGuid()));
                    SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

                    var seen = DateTime.UtcNow.AddMinutes(-5);
                    var pattern = new IndexatorPattern(new byte[] { 1, 2, 3 }) { ChannelId = door.Id, TimeStamp = seen };
                    var step = new IndexatorPatternSearchStep(services.Resolve<AnalyseFabric>(), pattern, new DecodedBitmap(door.Id, seen), new IndexatorChannelMapper());
                    var ended = new ManualResetEventSlim();
                    var found = new List<ExcludedObject>();
                    bool? result = null;
                    step.AddPartFoundHandler((part, index) => found.Add(part));
                    step.AddStatusHandler(hit => { result = hit; ended.Set(); });

                    Assert.True(step.StartInteractiveSearch(CrossCameraTrackingStepSearchDirection.NextPart, new List<ExcludedObject> { step.CreateFrameWrapper() }, new List<Guid> { door.Id }));
                    Assert.True(ended.Wait(TimeSpan.FromSeconds(60)), "the search did not end");
                    Assert.False(result);
                    Assert.Empty(found);
                    Assert.False(step.HasResult);

                    // The step's own request, as the searcher sends it, is what the server refuses for want of a licence.
                    var search = new InteractiveSearchParams
                    {
                        ChannelParams = new List<InteractiveSearchChannelParams> { new InteractiveSearchChannelParams { Channel = door.Id, FromTime = seen.AddMinutes(-1), ToTime = seen } },
                        IndexatorParams = new IndexatorSearchParams { ObjectPatterns = { pattern }, IsInterCameraSearch = true }
                    };
                    var request = new CrossCameraTrackingSearchStep(search, Guid.NewGuid()).CreateRequest(url, ServerUpdateTests.Viewer);
                    Assert.IsType<CrossCameraTrackingProcessStepRequest>(request);
                    Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(request));
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previousContext);
                    NetworkProtocolProvider.SetClientInitArgs(null);
                    RuntimeContext.Config = previousConfig;
                }
            });
        }

        // The client's start of a tracking (CrossCameraTrackingClient.StartTracking) sends its
        // CrossCameraTrackingStartRequest, which names no server, to its channel's server in the configuration; a server
        // that does not answer is reported to the handler as a connection error, on the caller's context.
        [Fact]
        public void TrackingStartToAServerThatDoesNotAnswerIsReportedAsAConnectionError()
        {
            var previousContext = SynchronizationContext.Current;
            var previousConfig = RuntimeContext.Config;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            try
            {
                var config = new CommonConfig();
                var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                config.AddServer(server);
                var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                config.ChannelsBindings[door.Id] = new ChannelBindings { ServerId = server.Id };
                RuntimeContext.Config = config;
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

                var client = new CrossCameraTrackingClient(new AnalysisServiceFactory(), new NoDecoding(), ServerUpdateTests.Viewer);
                var answered = new ManualResetEventSlim();
                Gardalor.Analysis.CrossCameraTracking.TrackingResult result = null;
                var seen = DateTime.UtcNow.AddMinutes(-1);
                Assert.True(client.StartTracking(door.Id, seen, CrossCameraTrackingStartSearchDirection.Backward, true, r => { result = r; answered.Set(); }));
                Assert.True(answered.Wait(TimeSpan.FromSeconds(60)), "the start was not reported");
                Assert.True(result.IsConnectionError);
                Assert.False(result.IsServerIncompatible);
                Assert.Null(result.FrameParts);
                Assert.Equal(seen, result.OriginalFrameUtcTime);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
                RuntimeContext.Config = previousConfig;
            }
        }
    }
}
