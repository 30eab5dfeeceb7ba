using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Neuro38Tests
    {
        private const int Width = 108, Height = 72;

        private static readonly Guid DetectorPluginId = new Guid("E867C520-AC1E-4443-AC04-781DA54104FA");

        private static MacroscopIndex Person(double[] top, double[] legs)
        {
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, top[0], top[1], top[2], 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, legs[0], legs[1], legs[2], 0.4, 3));
            return new MacroscopIndex(true) { Pattern = person };
        }

        // A grey frame with a white 18x24 block (two by two of the detector's 9x12 elements) at (x, y).
        private static IFrame FrameWithBlock(int x, int y, int second)
        {
            var data = new byte[Width * Height * 3];
            for (int i = 0; i < data.Length; i++) data[i] = 60;
            for (int row = y; row < y + 24; row++)
                for (int col = x; col < x + 18; col++)
                    for (int c = 0; c < 3; c++) data[(row * Width + col) * 3 + c] = 250;
            var image = new ImageData(Width, Height, data, new DateTime(2026, 1, 1).AddSeconds(second), 24, Width * 3);
            return new ImageDataFrame(image, second > 0);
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
                ArchiveProvidingServerTests.RightsConfig(run).ChannelsBindings[door.Id] = new ChannelBindings();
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

        // The server's plug-in host loads the motion detector plug-in E867C520, which registers its detector; a detector
        // made from that registration learns the first frame, then finds the block that moved, over the elements it
        // covers and left, and nothing once the picture is its learned background again.
        [Fact]
        public void ServerLoadsTheMotionDetectorPluginAndItsDetectorFindsTheMovingBlock()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p.Id == DetectorPluginId);
            var type = host.MotionDetectorTypes.Single(t => t == typeof(MacroscopMotionDetector));
            var detector = (ZoneDetectorBase)Activator.CreateInstance(type, true);
            detector.SetZones(new[] { new MDZone(new byte[,] { { 1 } }, 10f, 0f, 0f, Guid.NewGuid()) });

            Assert.Null(detector.Detect(FrameWithBlock(9, 12, 0)));
            var map = detector.Detect(FrameWithBlock(45, 12, 1));

            Assert.NotNull(map);
            Assert.Equal(Width, map.Width);
            Assert.Equal(2, map.MotionObjectsCount);
            Assert.Equal(new[] { 9, 45 }, map.motionObjects.Select(o => (int)o.MinX).OrderBy(x => x));
            Assert.All(map.motionObjects, o => Assert.True(o.MinY == 12 && o.MaxY == 35 && o.ObjectWidth == 18));
            Assert.Equal(0, map.motionObjectMap[50, 30]);
            Assert.Null(detector.Detect(FrameWithBlock(9, 12, 2)));
        }
    }
}
