using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FaceRecognition;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Client.Report.Export;
using FaceRecognition.Client.Report.VisitorReport;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;
using FaceRecognition.Settings;
using FirebirdSql.Data.FirebirdClient;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using UglyToad.PdfPig;
using Xunit;

namespace Backend.Tests
{
    // Face recognition as the server's plug-in host loads it from the library. The face analyst (075 FaceAnalyst) on a
    // channel, with its face database (Firebird) and engines: the 3DiVi module over the SDK bridge's stand-in, the
    // older FaceVACS plug-in, the face detector. 111's client plug-in (FaceRecognition.Client.PluginDefinition)
    // registers the face panel's visualizer and the two face database buttons for the three face analysts, and the
    // analysts' three clients (the visualizer, its panel and the database windows are WPF, followed through the code).
    // The face client's database commands (111 FaceDatabaseRemoteProvider) and the face report's search by likeness
    // (111 AsyncCommandSender's FindFaceCommand) reach the channel's face analyst through the tool set, and its
    // executors answer them from the face database and the archive. The client's reports: the face groups' report
    // (111's FaceGroupsReportExporter, which the group editor's export command runs after its save dialog), one row a
    // group with its faces, then the database's total; the visitor statistics report's CSV export (111's
    // VisitorsReportCsvExporter over the server's BuildVisitorReportCommandResult); the face report's PDF export (111's
    // PdfFaceReportExporter), one table row a face, its columns those of the analyst's module; the face report's
    // filters on the face events' table. The client's face context reads a channel's alarm temperature through 108's
    // FaceTemperatureUtils from the camera analysts' settings the channel keeps as JSON ($type names checked first).
    public class FaceRecognitionTests
    {
        private const int Width = 64, Height = 48;

        private static readonly Guid AnalystId = new Guid("a202c213-5e53-4ba0-93a3-a761274bcba8");

        // A picture: a bright square on a dark ground, at the left or the right.
        private static byte[] Picture(bool left)
        {
            var data = new byte[Width * Height * 3];
            for (var y = 0; y < Height; y++)
                for (var x = 0; x < Width; x++)
                    for (var c = 0; c < 3; c++)
                        data[(y * Width + x) * 3 + c] = (byte)((left ? x < Width / 2 : x >= Width / 2) && y > 8 && y < 40 ? 220 : 30);
            return data;
        }

        private static byte[] Jpeg(byte[] rgb)
        {
            using (var bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                for (var y = 0; y < Height; y++)
                    for (var x = 0; x < Width; x++)
                    {
                        var i = (y * Width + x) * 3;
                        bitmap.SetPixel(x, y, Color.FromArgb(rgb[i], rgb[i + 1], rgb[i + 2]));
                    }
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        // The server's plug-in host loads the face recognition plug-in; its analyst, on a channel, keeps a person added
        // by command in the face database (Firebird) and recognizes the person on the channel's frames, while a frame
        // of someone else raises an unrecognized face.
        [Fact]
        public void AnalystRecognizesAPersonAddedByCommand()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p is FaceRecognitionPlugin);
            var analyst = host.CreateAnalyst(AnalystId);
            // The SDK's folder as the analyst finds it (no registry value here); the database lies under it, and the
            // Firebird server reads a relative path from its own folder, /tmp.
            var sdkPath = (string)typeof(FaceAnalyst).GetMethod("GetSdkPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(analyst, null);
            var serverDir = Path.Combine("/tmp", sdkPath);
            Cleanup(sdkPath, serverDir);
            Directory.CreateDirectory(Path.Combine(sdkPath, "etc"));
            File.WriteAllText(Path.Combine(sdkPath, "etc", "frsdk.cfg"), "FRSDK.Substitutions.INSTALLDIR = MAINDIR\n");
            Directory.CreateDirectory(serverDir);
            var chmod = new System.Diagnostics.ProcessStartInfo("sh", "-c \"chmod 777 $DIR\"") { UseShellExecute = false };
            chmod.EnvironmentVariables["DIR"] = serverDir; // the Firebird server writes there
            System.Diagnostics.Process.Start(chmod).WaitForExit();
            var events = new List<FaceDetectedNotifyEvent>();
            analyst.GenerateEvent = (e, alarm) => { lock (events) events.Add((FaceDetectedNotifyEvent)e); };
            try
            {
                analyst.Initialize(Guid.NewGuid(), null, new PluginEnvironment
                {
                    pluginSettings = new PluginSettings { channelSpecificSettings = new FaceRecognition.Settings.ChannelSettings(), generalSettings = new GeneralSettings() }
                });
                var motion = new MotionMap(new short[1, 1], new List<MotionObject>());
                analyst.ProcessFrame(new ImageData(Width, Height, Picture(true), DateTime.UtcNow, 24, Width * 3), motion, null);

                var person = new FaceRecord { LastName = "Ivanov", FirstName = "Ivan" };
                var patterns = new FacePatterns();
                patterns.Array.Add(new FacePattern(new ImageCompressed24Bit { Data = Jpeg(Picture(true)) }, new FaceCompressedIndex(null)));
                var added = (FaceCommandResult)analyst.ProcessCommand(new AddPersonCommand(person, patterns, null));
                Assert.False(added.IsCommandFail);
                var persons = (GetPersonsCommandResult)analyst.ProcessCommand(new GetPersonsCommand());
                Assert.Equal("Ivanov", persons.Persons[person.Id].LastName);

                var known = SeeFace(analyst, events, Picture(true));
                Assert.True(known.IsIdentified);
                Assert.Equal(person.Id, known.FaceId);
                Assert.Equal("Ivanov Ivan", known.Comment);
                Assert.False(SeeFace(analyst, events, Picture(false)).IsIdentified);

                // The licence's count (10 until the server tells another) is kept: the eleventh person is refused.
                FaceCommandResult last = null;
                for (var i = 0; i < 10; i++)
                    last = (FaceCommandResult)analyst.ProcessCommand(new AddPersonCommand(new FaceRecord { LastName = "P" + i }, patterns, null));
                Assert.NotNull(last.ErrorMessage);
                Assert.Equal(10, ((GetPersonsCommandResult)analyst.ProcessCommand(new GetPersonsCommand())).Persons.Count);
            }
            finally
            {
                analyst.Dispose();
                Cleanup(sdkPath, serverDir);
            }
        }

        // The 3DiVi engine's module (over the SDK bridge's stand-in), configured from the SDK folder's capturer
        // settings: its analyzer finds the face on a frame, and its storage matches it with the index of a person's
        // photo kept in its stored form, but not the face of another picture.
        [Fact]
        public void ThreeDiViEngineMatchesAFrameWithAPersonsPhoto()
        {
            var root = Path.Combine(Path.GetTempPath(), "threedivi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "conf", "facerec"));
            File.WriteAllText(Path.Combine(root, "conf", "facerec", "common_capturer4.xml"), "<capturer><min_size>0</min_size><max_size>0</max_size></capturer>");
            var engine = new FaceRecognitionEngine();
            try
            {
                engine.Configure(root, new FaceSettings());
                engine.SetLimits(Width, Height);
                var storage = engine.GetStorage();
                var serializer = engine.GetIndexSerializer();
                using (var analyzer = engine.GetAnalyzer())
                {
                    var photo = new FacePattern(null, new FaceCompressedIndex(null)) { CompressedPhoto = new ImageCompressed24Bit { Data = Jpeg(Picture(true)) } };
                    var personId = Guid.NewGuid();
                    storage.AddIndex(serializer.Decompress(serializer.Compress(analyzer.CreateIndex(photo))), personId);

                    Guid found;
                    Assert.True(storage.TryFindMatch(analyzer.DetectFaces(DateTime.UtcNow, Picture(true), Width, Height, Width * 3).Single().Index, 0.9, out found));
                    Assert.Equal(personId, found);
                    Assert.False(storage.TryFindMatch(analyzer.DetectFaces(DateTime.UtcNow, Picture(false), Width, Height, Width * 3).Single().Index, 0.9, out found));
                }
            }
            finally
            {
                engine.Dispose();
                Directory.Delete(root, true);
            }
        }

        // The server loads the face detector's plug-in; its client (WPF, so not loaded under Mono) hands out a copy of
        // a channel's settings that is not the original, and marks out no zones.
        [Fact]
        public void FaceDetectorClientCopiesAChannelsSettings()
        {
            Assert.Contains(PluginFactory.GetDeviceRegistry().Plugins, p => p is FaceDetectorPlugin);
            IVideoAnalystClient client = new FaceDetectorClient();
            var settings = new FaceDetector.Common.FaceDetectorSettings(FaceDetector.Common.FdModes.OptimizedQuality);

            var copy = (FaceDetector.Common.FaceDetectorSettings)client.GetChannelSpecificSettingsCopy(settings);

            Assert.NotSame(settings, copy);
            Assert.Equal(FaceDetector.Common.FdModes.OptimizedQuality, copy.Mode);
            Assert.Empty(client.GetZones(copy));
        }

        // The server loads the older FaceVACS plug-in too: its events and its analyst become known under their own ids,
        // beside the face recognition plug-in's analyst (which keeps its id); the host makes the FaceVACS analyst.
        [Fact]
        public void FaceVacsPluginRegistersItsEventsAndAnalyst()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p is FaceVACSPlugin.PluginDefinition);
            Assert.Contains(typeof(FaceVACSPlugin.FaceDetectedNotifyEvent), host.ExternalEventTypes);
            Assert.Contains(typeof(FaceVACSPlugin.FaceRecognizedEvent), host.ExternalEventTypes);
            Assert.NotEqual(typeof(FaceVACSPlugin.FaceVACSRecognition), host.Analysts[AnalystId].AnalystType);

            var analyst = host.CreateAnalyst(typeof(FaceVACSPlugin.FaceVACSRecognition).GUID);
            try
            {
                Assert.IsType<FaceVACSPlugin.FaceVACSRecognition>(analyst);
                Assert.Contains(analyst, FaceVACSPlugin.PluginDefinition.Instances);
            }
            finally
            {
                analyst.Dispose();
            }
            Assert.DoesNotContain(analyst, FaceVACSPlugin.PluginDefinition.Instances);
        }

        // The FaceVACS plug-in's CSV export keeps a value with a line break in one quoted field, so the row stays whole.
        [Fact]
        public void FaceVacsCsvExportQuotesValuesWithLineBreaks()
        {
            var rows = new List<FaceVACSPlugin.ExportResult>
            {
                new FaceVACSPlugin.ExportResult { TimeUtc = DateTime.UtcNow, LastName = "Ivanov", AdditionalInfo = "first line\nsecond line" },
            };
            var csv = new FaceVACSPlugin.ExportCsvAndXls<FaceVACSPlugin.ExportResult>(rows, false).ExportCsv(false);

            Assert.Contains("\"first line\nsecond line\"", csv);
        }

        // Appending the FaceVACS plug-in's CSV to a path that can't be written (a folder) reports the failure.
        [Fact]
        public void FaceVacsCsvExportToFileReportsAFailedWrite()
        {
            var rows = new List<FaceVACSPlugin.ExportResult> { new FaceVACSPlugin.ExportResult { TimeUtc = DateTime.UtcNow } };
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                Assert.False(new FaceVACSPlugin.ExportCsvAndXls<FaceVACSPlugin.ExportResult>(rows, false).ExportCsvToFile(folder, true));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // A new FaceVACS person has the default last name as its last name and the default first name as its first name.
        [Fact]
        public void FaceVacsNewPersonHasDefaultNamesInTheirOwnFields()
        {
            var person = new FaceVACSPlugin.Database.DBPerson();

            Assert.Equal(Localization.Strings.FaceRecognitionPlugin.Catalog.DefaultLastName, person.LastName);
            Assert.Equal(Localization.Strings.FaceRecognitionPlugin.Catalog.DefaultFirstName, person.FirstName);
        }

        // Frames of a picture until the analyst raises a face event for it (the engine answers a frame late).
        private static FaceDetectedNotifyEvent SeeFace(VideoAnalyst analyst, List<FaceDetectedNotifyEvent> events, byte[] picture)
        {
            lock (events) events.Clear();
            var motion = new MotionMap(new short[1, 1], new List<MotionObject>());
            for (var i = 0; i < 100; i++)
            {
                analyst.ProcessFrame(new ImageData(Width, Height, (byte[])picture.Clone(), DateTime.UtcNow, 24, Width * 3), motion, null);
                lock (events)
                    if (events.Count > 0)
                        return events[0];
                Thread.Sleep(50);
            }
            throw new TimeoutException("no face event");
        }

        private static void Cleanup(params string[] dirs)
        {
            foreach (var dir in dirs)
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
        }

        [Fact]
        public void FaceClientPluginRegistersVisualizerMenuItemsAndTheThreeAnalystsClients()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var analystIds = new[]
            {
                new Guid("74C3C7B3-21CC-440D-9AE4-8A041EADC240"), new Guid("F5F3730A-715B-402D-A660-EAAE2832A613"),
                new Guid("BB3B38A2-22D4-41B1-A577-32F2CF109F2B")
            };

            Assert.Contains(registry.Plugins, p => p.Id == new Guid("3DE8200E-69EA-44A4-999E-8AF56770670A"));
            Assert.Equal(analystIds, registry.RTVisualizers.Single(p => p.Key.FullName == "FaceRecognition.Client.Visualizing.FaceVisualizer").Value);
            var buttons = registry.MenuItems.Where(p => p.Key.Namespace == "FaceRecognition.Client.FaceDatabase").ToList();
            Assert.Equal(new[] { "CompleteFaceDatabaseToolPanelButton", "LightFaceDatabaseToolPanelButton" }, buttons.Select(p => p.Key.Name).OrderBy(n => n));
            Assert.All(buttons, p => Assert.Equal(analystIds, p.Value));
            var clients = registry.AnalystClientTypes.Where(t => t.Namespace != null && t.Namespace.StartsWith("FaceRecognition.Client.Configurator")).ToList();
            Assert.Equal(analystIds.OrderBy(id => id), clients.Select(t => t.GUID).OrderBy(id => id));
        }

        private static readonly Assembly Client = typeof(FaceDatabaseDescription).Assembly;

        private sealed class Tools : IPluginAnalystToolSet, IPluginClientToolSet
        {
            public readonly Guid ChannelId = Guid.NewGuid();
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public VideoAnalyst Analyst;
            public ManualResetEventSlim FramesGate;
            public IArchiveEventsReader ArchiveEventsReader { get { return new Archive(Events, FramesGate); } }
            public IPluginsConfigReader ConfigReader { get { return null; } }
            public IImageResizer ImageResizer { get { return null; } }
            public IToStringConverter ToStringConverter { get { return null; } }
            public IInteractionController InteractionController { get { throw new NotSupportedException(); } }
            public bool CanUseDatabase { get { return true; } }
            public bool CanUseReports { get { return true; } }
            public bool CanAccessEditingAnalystPluginsInClient { get { return true; } }
            // The client's command reaches the channel's analyst as the server hands it on.
            public Dictionary<Guid, object> SendChannelsCommand(Guid pluginId, List<Guid> channelIds, object command)
            {
                return channelIds.ToDictionary(id => id, id => pluginId == AnalystId && id == ChannelId ? Analyst.ProcessCommand(command) : null);
            }
            public void SetEventsHandler(Guid subscriberId, Guid channelId, Action<Guid, RawEvent, bool> handler) { }
        }

        // The archive's face events, searched by channel, period and order as the archive does.
        private sealed class Archive : IArchiveEventsReader
        {
            private readonly List<IArchiveEvent> _events;
            private readonly ManualResetEventSlim _framesGate;
            public Archive(List<IArchiveEvent> events, ManualResetEventSlim framesGate = null) { _events = events; _framesGate = framesGate; }
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo>(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { return new List<EventTypeInfo>(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { return new FindUnifiedLogEventsResult(); }
            public Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { return Task.FromResult(new FindUnifiedLogEventsResult()); }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                var found = _events.Where(e => p.SelectedChannels.Contains(e.ChannelId) && e.RawEvent.EventTime >= p.StartTime && e.RawEvent.EventTime <= p.FinishTime);
                found = p.IsSearchFromBegin ? found.OrderBy(e => e.RawEvent.EventTime) : found.OrderByDescending(e => e.RawEvent.EventTime);
                return new FindSpecialEventsResult(null, found.Skip(p.Offset).Take(p.Limit).ToArray());
            }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
            {
                // A frame search answers once the gate is open (the archive still looking, till then).
                _framesGate?.Wait(60000);
                width = height = stride = format = 0;
                bytes = null;
                frameTime = null;
                return false;
            }
        }

        private sealed class ArchivedFace : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory { get { return EventCategories.None; } }
        }

        // A JPEG picture: a bright band across the top or the bottom half.
        private static byte[] BandJpeg(bool top)
        {
            using (var bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                for (var y = 0; y < Height; y++)
                    for (var x = 0; x < Width; x++)
                        bitmap.SetPixel(x, y, (top ? y < Height / 2 : y >= Height / 2) && x > 8 && x < 56 ? Color.FromArgb(220, 220, 220) : Color.FromArgb(30, 30, 30));
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        // The client's own classes, as its screens call them (internal to the client: reached by name).
        private static object RemoteProvider(Tools tools)
        {
            var type = Client.GetType("FaceRecognition.Client.Common.FaceDatabaseRemoteProvider");
            return Activator.CreateInstance(type, new FaceDatabaseDescription(AnalystId, tools.ChannelId, "", ""), tools);
        }

        private static T Call<T>(object target, string method, params object[] args)
        {
            var task = (Task)target.GetType().GetMethod(method).Invoke(target, args);
            if (!task.Wait(60000))
                throw new TimeoutException(method);
            return (T)task.GetType().GetProperty("Result").GetValue(task);
        }

        // The client's exception a refused command turns into.
        private static string Refusal(Action call)
        {
            var ex = Assert.ThrowsAny<Exception>(call);
            while (ex is AggregateException || ex is TargetInvocationException)
                ex = ex.InnerException;
            return ex.GetType().Name;
        }

        private static FindFaceCommandResult FindFace(Tools tools, FindFaceCommand command)
        {
            var type = Client.GetType("FaceRecognition.Client.Report.AsyncCommandSender");
            var sender = Activator.CreateInstance(type, tools, AnalystId, new List<Guid> { tools.ChannelId }, command);
            return (FindFaceCommandResult)Call<Dictionary<Guid, object>>(sender, "GetFindFaceCommandResultAsync", new object[] { null })[tools.ChannelId];
        }

        private static string[] Prepare(VideoAnalyst analyst, bool withSdk)
        {
            var sdkPath = (string)typeof(FaceAnalyst).GetMethod("GetSdkPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(analyst, null);
            var dirs = new[] { sdkPath, Path.Combine("/tmp", sdkPath) };
            Cleanup(dirs);
            if (!withSdk)
                return dirs;
            Directory.CreateDirectory(Path.Combine(sdkPath, "etc"));
            File.WriteAllText(Path.Combine(sdkPath, "etc", "frsdk.cfg"), "FRSDK.Substitutions.INSTALLDIR = MAINDIR\n");
            Directory.CreateDirectory(dirs[1]);
            var chmod = new ProcessStartInfo("sh", "-c \"chmod 777 $DIR\"") { UseShellExecute = false };
            chmod.EnvironmentVariables["DIR"] = dirs[1]; // the Firebird server writes there
            Process.Start(chmod).WaitForExit();
            return dirs;
        }

        private static void Initialize(VideoAnalyst analyst, Tools tools)
        {
            tools.Analyst = analyst;
            analyst.Initialize(tools.ChannelId, tools, new PluginEnvironment
            {
                pluginSettings = new PluginSettings { channelSpecificSettings = new ChannelSettings(), generalSettings = new GeneralSettings() }
            });
        }

        [Fact]
        public void FaceDatabaseCommandsAreAnsweredFromTheStore()
        {
            var analyst = PluginFactory.GetDeviceRegistry().CreateAnalyst(AnalystId);
            var dirs = Prepare(analyst, true);
            var tools = new Tools();
            try
            {
                Initialize(analyst, tools);
                var provider = RemoteProvider(tools);
                var photo = new FacePattern(new ImageCompressed24Bit { Data = BandJpeg(true) }, default(FaceCompressedIndex));
                // Before the channel's first frame there is no analyzer to read a face: the photo editor is refused.
                Assert.Equal("FaceCommandProcessingException", Refusal(() => Call<FindFaceDataCommandResult>(provider, "GetFaceDataAsync", photo)));

                analyst.ProcessFrame(new ImageData(Width, Height, new byte[Width * Height * 3], DateTime.UtcNow, 24, Width * 3),
                    new MotionMap(new short[1, 1], new List<MotionObject>()), null);
                var person = new FaceRecord { LastName = "Petrov" };
                var patterns = new FacePatterns();
                patterns.Array.Add(new FacePattern(new ImageCompressed24Bit { Data = BandJpeg(true) }, new FaceCompressedIndex(null)));
                Assert.False(((FaceCommandResult)analyst.ProcessCommand(new AddPersonCommand(person, patterns, null))).IsCommandFail);

                // The record is kept at once; its photos' indices as the store reloads them from the database (every 20 s).
                var statuses = Call<Dictionary<Guid, List<bool>>>(provider, "GetFaceStatusesAsync");
                Assert.True(statuses.ContainsKey(person.Id));
                for (var wait = Stopwatch.StartNew(); statuses[person.Id].Count == 0 && wait.Elapsed.TotalSeconds < 45; System.Threading.Thread.Sleep(200))
                    statuses = Call<Dictionary<Guid, List<bool>>>(provider, "GetFaceStatusesAsync");
                Assert.Equal(new[] { true }, statuses[person.Id]);
                Assert.False(Call<bool>(provider, "NeedUpdateIndices"));
                var counted = (NeedUpdateIndicesCommandResult)analyst.ProcessCommand(new NeedUpdateIndicesCommand());
                Assert.Equal(1, counted.ValidIndicesCount);
                Assert.Equal(0, counted.InvalidIndicesCount);

                var faceData = Call<FindFaceDataCommandResult>(provider, "GetFaceDataAsync", photo).FaceData;
                Assert.NotNull(faceData.Index);
                Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), faceData.FaceRect);
                var similar = Call<FindSimilarRecordsCommandResult>(provider, "FindSimilarRecordsAsync",
                    new List<FaceCompressedIndex> { new FaceCompressedIndex(faceData.Index, 1), new FaceCompressedIndex(null) }, 90);
                Assert.Contains(person.Id, similar.SimilarRecordsIds);
                var other = Call<FindFaceDataCommandResult>(provider, "GetFaceDataAsync",
                    new FacePattern(new ImageCompressed24Bit { Data = BandJpeg(false) }, default(FaceCompressedIndex))).FaceData;
                Assert.DoesNotContain(person.Id, Call<FindSimilarRecordsCommandResult>(provider, "FindSimilarRecordsAsync",
                    new List<FaceCompressedIndex> { new FaceCompressedIndex(other.Index, 1) }, 90).SimilarRecordsIds);
            }
            finally
            {
                analyst.Dispose();
                Cleanup(dirs);
            }
        }

        [Fact]
        public void FaceReportSearchFindsTheArchivedFacesLikeTheSoughtOne()
        {
            var analyst = PluginFactory.GetDeviceRegistry().CreateAnalyst(AnalystId);
            var dirs = Prepare(analyst, true);
            var tools = new Tools();
            try
            {
                Initialize(analyst, tools);
                analyst.ProcessFrame(new ImageData(Width, Height, new byte[Width * Height * 3], DateTime.UtcNow, 24, Width * 3),
                    new MotionMap(new short[1, 1], new List<MotionObject>()), null);
                var provider = RemoteProvider(tools);
                byte[] Index(bool top) => Call<FindFaceDataCommandResult>(provider, "GetFaceDataAsync",
                    new FacePattern(new ImageCompressed24Bit { Data = BandJpeg(top) }, default(FaceCompressedIndex))).FaceData.Index;
                var sought = Index(true);
                var start = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);
                var indices = new[] { Index(false), sought, null, sought };
                for (var i = 0; i < indices.Length; i++)
                    tools.Events.Add(new ArchivedFace
                    {
                        ChannelId = tools.ChannelId,
                        RawEvent = new FaceDetectedNotifyEvent(start.AddMinutes(i), Guid.Empty, "", false, "", "", "", "", "", new System.Windows.Rect(0, 0, 10, 10),
                            indices[i], 0, 30, FaceGender.Male, null, FaceEmotion.Neutral, 1, Guid.Empty, false, false)
                    });

                // One face asked for, oldest first: the second event; the search goes on past it.
                var first = FindFace(tools, new FindFaceCommand(sought, 1, start, start.AddHours(1), false, new List<Guid> { tools.ChannelId }, 90));
                Assert.False(first.IsCommandFail);
                Assert.Equal(new[] { start.AddMinutes(1) }, first.Faces.Select(f => f.RawEvent.EventTime));
                Assert.True(first.AreEventsLeft);
                Assert.Equal(start.AddMinutes(1).AddTicks(1), first.LastIntervalStartUtc);
                // Asked again from there: the last event, and the period is searched through.
                var rest = FindFace(tools, new FindFaceCommand(sought, 1, first.LastIntervalStartUtc, first.LastIntervalEndUtc, false, new List<Guid> { tools.ChannelId }, 90));
                Assert.Equal(new[] { start.AddMinutes(3) }, rest.Faces.Select(f => f.RawEvent.EventTime));
                Assert.False(rest.AreEventsLeft);
                // Newest first, as many as there are.
                var desc = FindFace(tools, new FindFaceCommand(sought, 25, start, start.AddHours(1), true, new List<Guid> { tools.ChannelId }, 90));
                Assert.Equal(new[] { start.AddMinutes(3), start.AddMinutes(1) }, desc.Faces.Select(f => f.RawEvent.EventTime));
                // A command naming only another channel: that channel's analyst answers it, this one finds nothing.
                Assert.Empty(FindFace(tools, new FindFaceCommand(sought, 25, start, start.AddHours(1), true, new List<Guid> { Guid.NewGuid() }, 90)).Faces);
            }
            finally
            {
                analyst.Dispose();
                Cleanup(dirs);
            }
        }

        // A module that could not start (no engine installed) refuses every command as the client reads it: a licence
        // (module loading) error; the status map is empty.
        [Fact]
        public void ModuleThatFailedToStartRefusesTheCommands()
        {
            var analyst = PluginFactory.GetDeviceRegistry().CreateAnalyst(AnalystId);
            var dirs = Prepare(analyst, false);
            var tools = new Tools();
            try
            {
                Initialize(analyst, tools);
                var provider = RemoteProvider(tools);
                Assert.Empty(Call<Dictionary<Guid, List<bool>>>(provider, "GetFaceStatusesAsync"));
                Assert.Equal("FaceCommandLicenseException", Refusal(() => Call<bool>(provider, "NeedUpdateIndices")));
                Assert.Equal("FaceCommandLicenseException", Refusal(() => Call<FindFaceDataCommandResult>(provider, "GetFaceDataAsync",
                    new FacePattern(new ImageCompressed24Bit { Data = BandJpeg(true) }, default(FaceCompressedIndex)))));
                Assert.Equal("FaceCommandLicenseException", Refusal(() => Call<FindSimilarRecordsCommandResult>(provider, "FindSimilarRecordsAsync",
                    new List<FaceCompressedIndex> { new FaceCompressedIndex(new byte[] { 1 }, 1) }, 90)));
                var found = FindFace(tools, new FindFaceCommand(new byte[] { 1 }, 1, DateTime.MinValue, DateTime.MaxValue, false, new List<Guid> { tools.ChannelId }, 90));
                Assert.True(found.IsModuleLoadingFail);
                Assert.Empty(found.Faces);
            }
            finally
            {
                analyst.Dispose();
                Cleanup(dirs);
            }
        }

        private static string BuildGroupsReport(Dictionary<string, int> facesCountToGroups, int allRecordsCount)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            var exporter = new FaceGroupsReportExporter();
            // The path the save dialog gives; the rest is the exporter's own build step.
            typeof(FaceGroupsReportExporter).GetField("_fullPathFileName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(exporter, path);
            typeof(FaceGroupsReportExporter).GetMethod("GeneratePdfReport", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(exporter, new object[] { facesCountToGroups, allRecordsCount });
            try
            {
                using (var pdf = PdfDocument.Open(path))
                    return string.Join(" ", pdf.GetPages().Select(p => p.Text));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GroupsReportListsEachGroupInOrderWithItsFacesAndTheTotal()
        {
            var text = BuildGroupsReport(new Dictionary<string, int> { { "Staff", 12 }, { "Visitors", 7 } }, 23);
            Assert.Contains("Staff", text);
            Assert.Contains("Visitors", text);
            Assert.True(text.IndexOf("Staff", StringComparison.Ordinal) < text.IndexOf("Visitors", StringComparison.Ordinal));
            Assert.Contains("12", text);
            Assert.Contains("7", text);
            Assert.Contains("23", text);
        }

        // A group name wider than its column is split over lines of the cell, none of its words lost.
        [Fact]
        public void GroupsReportKeepsALongGroupNameWhole()
        {
            var longName = string.Join(" ", Enumerable.Range(1, 40).Select(i => "Department" + i));
            var text = BuildGroupsReport(new Dictionary<string, int> { { longName, 3 } }, 3);
            Assert.Contains("Department1", text);
            Assert.Contains("Department40", text);
        }

        [Fact]
        public void VisitorCsvHoldsTheBreakdownsAndARowAStep()
        {
            var genders = new Dictionary<FaceGender, int> { { FaceGender.Male, 11 }, { FaceGender.Female, 12 } };
            var emotions = new Dictionary<SelectedEmotion, int> { { SelectedEmotion.Positive, 21 }, { SelectedEmotion.Neutral, 22 }, { SelectedEmotion.Negative, 23 } };
            var ages = new Dictionary<SelectedAgeRangeUpperValue, int>
            {
                { SelectedAgeRangeUpperValue.Young, 31 }, { SelectedAgeRangeUpperValue.Adult, 32 },
                { SelectedAgeRangeUpperValue.MiddleAged, 33 }, { SelectedAgeRangeUpperValue.Senior, 34 }
            };
            var result = new BuildVisitorReportCommandResult(new List<int> { 5, 7, 9 }, genders, ages, new List<int> { 1, 2, 3 },
                genders, ages, emotions, emotions, false, Guid.NewGuid(), 1.0);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                VisitorsReportCsvExporter.Export(result, SelectedTimeStep.Hour, new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), path);
                var lines = File.ReadAllLines(path);

                Assert.EndsWith(" 21", lines[0]);
                Assert.Contains(lines, l => l.EndsWith(": 6"));
                // Positive, neutral and negative emotions in that order; the age ranges from 0 up to each bound.
                Assert.Contains(lines, l => l.EndsWith(": 21"));
                Assert.Contains(lines, l => l.EndsWith(": 23"));
                Assert.Equal(2, lines.Count(l => l == "0-18: 31"));
                Assert.Equal(2, lines.Count(l => l == "18-30: 32"));
                Assert.Equal(2, lines.Count(l => l == "30-45: 33"));
                Assert.Equal(2, lines.Count(l => l == "45-100: 34"));
                // One row an hour: the visitors and the unique visitors of that step.
                var rows = lines.Skip(lines.Length - 3).Select(l => l.Split(';')).ToList();
                Assert.Equal(new[] { "5", "7", "9" }, rows.Select(r => r[1]));
                Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r[2]));
                Assert.Equal(TimeSpan.FromHours(1), DateTime.Parse(rows[1][0]) - DateTime.Parse(rows[0][0]));
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static string ThermalJson(float degrees)
        {
            var holder = new CameraBuiltInAnalystSettingsHolder
            {
                CameraBuiltInAnalystsSettings = new List<CameraBuiltInAnalystSettings>
                {
                    new CameraBuiltInAnalystSettings(),
                    new ThermalMeasurementSettings { CameraMaxFaceTemperatureDegreesCelsiusSetting = degrees }
                }
            };
            return JsonConvert.SerializeObject(holder, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
        }

        [Fact]
        public void ChannelsThermalSettingsGiveTheAlarmTemperature()
        {
            var channel = new SecChannel { CameraBuiltInAnalystSettingsJson = ThermalJson(38.2f) };

            Assert.Equal(38.2f, FaceTemperatureUtils.GetMaxFaceTemperatureDegreesCelsius(channel));
            Assert.Equal(37.5f, FaceTemperatureUtils.GetMaxFaceTemperatureDegreesCelsius(new SecChannel()));
        }

        [Fact]
        public void AForeignTypeNameInTheSettingsIsRefusedAndTheDefaultKept()
        {
            var json = ThermalJson(39f).Replace(", Backend\"", ", mscorlib\"");
            var channel = new SecChannel { CameraBuiltInAnalystSettingsJson = json };

            Assert.Contains("mscorlib", json);
            Assert.Equal(37.5f, FaceTemperatureUtils.GetMaxFaceTemperatureDegreesCelsius(channel));
        }

        [Fact]
        public void PdfHoldsARowAFaceWithTheModulesColumns()
        {
            var results = new List<FaceExportResult>
            {
                new FaceExportResult { TimeUtc = new DateTime(2026, 12, 1, 9, 30, 0, DateTimeKind.Utc), LastName = "Ivanov", FirstName = "Petr",
                    Channels = "Entrance", Similarity = "87", Gender = "Malegender" },
                new FaceExportResult { TimeUtc = new DateTime(2026, 12, 1, 9, 45, 0, DateTimeKind.Utc), LastName = "Sidorova", FirstName = "Anna",
                    Channels = "Hall", Similarity = "92", Gender = "Femalegender" },
            };
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                // The light module's report: person columns and similarity, no demographics.
                new PdfFaceReportExporter(results, DateTime.UtcNow, false, false, ClientFaceUtils.LightAnalystId).ExportPdfToFile(path);

                using (var pdf = PdfDocument.Open(path))
                {
                    var text = string.Join(" ", pdf.GetPages().Select(p => p.Text));
                    Assert.Contains("Ivanov", text);
                    Assert.Contains("Sidorova", text);
                    Assert.Contains("Entrance", text);
                    Assert.Contains("92", text);
                    Assert.DoesNotContain("gender", text);
                    Assert.True(text.IndexOf("Ivanov", StringComparison.Ordinal) < text.IndexOf("Sidorova", StringComparison.Ordinal));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A face event read back without its picture (the picture is optional for reading) still becomes the HTTP
        // API's face event, with no picture and its other fields.
        [Fact]
        public void AFaceEventWithoutItsPictureBecomesAnApiEventWithoutAPicture()
        {
            var face = new FaceDetectedNotifyEvent(DateTime.UtcNow, Guid.NewGuid(), null, true, "Petrova", "Anna", null, "Staff, Guests", null,
                new System.Windows.Rect(0.1, 0.1, 0.2, 0.2), null, 0.9, 25, FaceGender.Female, null, FaceEmotion.Happiness, 0.8, Guid.Empty, false, false);
            var dto = (FaceRecognition.Events.Dto.FaceDetectedNotifyEventDto)new FaceRecognition.Events.Converter.FaceEventsToDtoConverter().Convert(face);
            Assert.Null(dto.FaceImageBase64);
            Assert.Equal("Petrova", dto.LastName);
            Assert.Equal(new[] { "Staff", "Guests" }, dto.Groups);
        }

        // The face photos' downloader (111 CroppedPhotoDownloader) lets four requests crop at once and serves the newest
        // waiting one first. A newer request cancelled while it waited leaves its id on top; the older one waiting
        // still gets its answer once the four slots free up.
        [Fact]
        public void PhotoRequestWaitingBehindACancelledOneIsStillAnswered()
        {
            var tools = new Tools { FramesGate = new ManualResetEventSlim() };
            var downloader = CroppedPhotoDownloader.Instance;
            var rect = new FaceRecognition.Common.JsonSerializables.CropRect(0, 0, 1, 1);
            Task<ImageData> Request(CancellationToken token) =>
                downloader.FindCroppedPhotoAsync(tools, tools.ChannelId, DateTime.UtcNow, rect, token);
            var busy = Enumerable.Range(0, 4).Select(i => Request(CancellationToken.None)).ToArray();
            var older = Request(CancellationToken.None);
            var cancel = new CancellationTokenSource();
            var newer = Request(cancel.Token);
            cancel.Cancel();
            Assert.ThrowsAny<Exception>(() => newer.Wait(10000));
            tools.FramesGate.Set();
            Assert.True(Task.WaitAll(busy, 10000));
            Assert.True(older.Wait(10000), "the older request is still waiting");
            Assert.Null(older.Result);
        }

        // The face report's export of identified faces only (111 FaceExportHelper): the period's first face is someone
        // not in the database, so no row is sent before the pages, and the first known face is exported.
        [Fact]
        public void ExportOfIdentifiedFacesKeepsTheFirstKnownFaceAfterAnUnknownOne()
        {
            var tools = new Tools();
            var known = new FaceRecord { LastName = "Petrova" };
            var start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            foreach (var face in new[] { Guid.NewGuid(), known.Id, Guid.NewGuid() })
                tools.Events.Add(new ArchivedFace
                {
                    ChannelId = tools.ChannelId,
                    RawEvent = new FaceDetectedNotifyEvent(start.AddMinutes(tools.Events.Count), face, "", false, "", "", "", "", "",
                        new System.Windows.Rect(0, 0, 10, 10), null, 0.9, 30, FaceGender.Female, null, FaceEmotion.Neutral, 1, Guid.Empty, false, false)
                });
            var rows = new List<FaceExportResult>();
            var options = new FaceRecognition.Client.Report.FaceReportSearchOptions(new RawQueryOptions(), null,
                new FilterParameters(new List<FaceGroup>(), 0, 0));
            var helper = new FaceExportHelper(tools.ArchiveEventsReader, new Dictionary<Guid, FaceRecord> { { known.Id, known } },
                SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { tools.ChannelId }), start, start.AddHours(1),
                options, rows.Add, null, CancellationToken.None);
            Assert.True(helper.ExportAsync().Wait(60000));
            Assert.Equal(new[] { "Petrova" }, rows.Select(r => r.LastName).ToArray());
        }

        // The face report's search by likeness (111 AsyncCommandSender) when handing its command to the channel fails
        // (no analyst there): the wait for the answer ends with the failure instead of polling on.
        [Fact]
        public void FaceSearchWhoseCommandFailsEndsWithTheFailure()
        {
            var tools = new Tools();
            var type = Client.GetType("FaceRecognition.Client.Report.AsyncCommandSender");
            var sender = Activator.CreateInstance(type, tools, AnalystId, new List<Guid> { tools.ChannelId },
                new FindFaceCommand(new byte[1], 1, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, false, new List<Guid> { tools.ChannelId }, 90));
            var answer = (Task)type.GetMethod("GetFindFaceCommandResultAsync").Invoke(sender, new object[] { null });
            var ex = Assert.ThrowsAny<AggregateException>(() => answer.Wait(10000));
            Assert.IsType<NullReferenceException>(ex.InnerException);
        }

        // The face report's filters as FaceReportSettings builds them (QueryOptionsHelper: name, gender, age ranges,
        // emotions) become the WHERE clause of the face events' table on the Firebird 3 server of .ci/run
        // (127.0.0.1:3050, SYSDBA, "masterkey" or FIREBIRD_PASSWORD): rows written the way TrySaveTable writes them,
        // read the way FirebirdArchiveDbManager.FindSpecialEvents reads them (the caller's columns shifted past the 4
        // shared ones). Only identified women named "...ova...", 18 to 30 or over 45, not negative, are found.
        [Fact]
        public void FaceReportFiltersSelectTheMatchingFaceEvents()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "face-recognition-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "777 " + dir).WaitForExit();
            var connection = new FbConnectionStringBuilder
            {
                DataSource = "127.0.0.1", Port = 3050, UserID = "SYSDBA",
                Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey",
                Database = System.IO.Path.Combine(dir, "faces.fdb"),
                Charset = "UTF8", Pooling = false,
            }.ToString();
            FbConnection.CreateDatabase(connection);
            try
            {
                Guid channel = Guid.NewGuid();
                var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    Save(db, Face(channel, time, true, "Petrova", 25, FaceGender.Female, FaceEmotion.Happiness));
                    Save(db, Face(channel, time.AddSeconds(1), true, "Sidorova", 60, FaceGender.Female, FaceEmotion.Neutral));
                    Save(db, Face(channel, time.AddSeconds(2), true, "Annenkova", 35, FaceGender.Female, FaceEmotion.Neutral));
                    Save(db, Face(channel, time.AddSeconds(3), true, "Orlova", 25, FaceGender.Female, FaceEmotion.Sadness));
                    Save(db, Face(channel, time.AddSeconds(4), true, "Ivanova", 12, FaceGender.Male, FaceEmotion.Neutral));
                    Save(db, Face(channel, time.AddSeconds(5), false, "Lvova", 25, FaceGender.Female, FaceEmotion.Neutral));
                    Save(db, Face(channel, time.AddSeconds(6), true, "Ivanov", 25, FaceGender.Female, FaceEmotion.Neutral));

                    var query = QueryOptionsHelper.AddQueryOptionsName(new RawQueryOptions(), "ova", null, null);
                    query = QueryOptionsHelper.AddQueryOptionsFilter(query, SelectedGender.Female,
                        new Dictionary<SelectedAgeRangeUpperValue, bool>
                        {
                            { SelectedAgeRangeUpperValue.Young, false }, { SelectedAgeRangeUpperValue.Adult, true },
                            { SelectedAgeRangeUpperValue.MiddleAged, false }, { SelectedAgeRangeUpperValue.Senior, true },
                        },
                        SelectedEmotion.Positive | SelectedEmotion.Neutral);
                    foreach (var group in query.Comparisons)
                        foreach (var item in group)
                            item.ColIndex += 4;

                    var description = EventCatalog.GetInstance().EventDescriptions[typeof(FaceDetectedNotifyEvent).GUID];
                    FirebirdTable table = ArchiveTableCompiler.CompileSpecialLogTable(ArchiveDbConverter.CompileDefault(description), true);
                    var found = new List<string>();
                    using (var cmd = new FbCommand("", db))
                    using (FbDataReader reader = table.SelectRaw(cmd, query))
                        while (table.ReadRecord(reader))
                        {
                            var face = (FaceDetectedNotifyEvent)ArchiveDbConverter.DecompileToEvent(description, ArchiveTableCompiler.ToArchiveData(table), true).RawEvent;
                            found.Add(face.LastName);
                        }
                    Assert.Equal(new[] { "Petrova", "Sidorova" }, found.OrderBy(n => n).ToArray());
                }
            }
            finally
            {
                FbConnection.DropDatabase(connection);
                System.IO.Directory.Delete(dir, true);
            }
        }

        static CoreEvent Face(Guid channel, DateTime time, bool identified, string lastName, int age, FaceGender gender, FaceEmotion emotion)
        {
            var raw = new FaceDetectedNotifyEvent(time, Guid.NewGuid(), null, identified, lastName, "Anna", null, null, null,
                new System.Windows.Rect(0.1, 0.1, 0.2, 0.2), null, 0.9, age, gender, null, emotion, 0.8, Guid.NewGuid(), false, false);
            return CoreEvent.CreateChannelEvent(channel, raw, null, EventCategories.System);
        }

        // TrySaveTable's steps: create the table on first use, prepare the insert once, write the row.
        static void Save(FbConnection db, CoreEvent coreEvent)
        {
            FirebirdTable row = ArchiveTableCompiler.CompileSpecialLogTable(ArchiveDbConverter.TryConvertToArchiveDbData(coreEvent), true);
            using (var cmd = new FbCommand("", db))
                if (!row.TableExists(cmd))
                    row.CreateTable(cmd);
            using (var tr = db.BeginTransaction())
            {
                using (var cmd = new FbCommand("", db, tr))
                {
                    row.InsertRow(cmd);
                    Assert.True(row.WriteRow(cmd));
                }
                tr.Commit();
            }
        }
    }
}
