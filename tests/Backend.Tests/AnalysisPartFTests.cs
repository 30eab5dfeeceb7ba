using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.NeuroTracking;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Archiving.InteractiveSearch;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class AnalysisPartFTests
    {
        private static readonly DateTime Start = new DateTime(2026, 1, 1, 12, 0, 0);

        private static MacroscopIndex Person(double[] top, double[] legs)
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

        private static bool IsRedTop(AbstractIndex index)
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

        // The server's plug-in host also takes the plug-ins built into its library: the index format plug-in is
        // initialized there, so a person's stored index bytes are read back as the index that wrote them.
        [Fact]
        public void ServerPluginHostTakesTheIndexFormatOfItsLibrary()
        {
            var host = PluginFactory.GetDeviceRegistry();

            Assert.Contains(host.Plugins, p => p is MacroscopIndex);
            var found = IndexSerializer.GetInstance().Deserialize(Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 }).SerializeWithId());
            Assert.True(IsRedTop(found));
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
                var result = new TrackingResult { TargetID = target, Results = new List<NeuroComparison>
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
    }
}
