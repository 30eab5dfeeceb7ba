using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FaceRecognition.Client.Common;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;
using FaceRecognition.Settings;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part face13 (issue 42): the face client's database commands (111 FaceDatabaseRemoteProvider) and the face report's
    // search by likeness (111 AsyncCommandSender's FindFaceCommand) reach the channel's face analyst (075 FaceAnalyst,
    // loaded by the host) through the tool set, and its executors answer them from the face database (Firebird) and
    // the archive.
    [Collection("Environment.ExitCode")]
    public class Face13Tests
    {
        private const int Width = 64, Height = 48;
        private static readonly Guid AnalystId = new Guid("a202c213-5e53-4ba0-93a3-a761274bcba8");
        private static readonly Assembly Client = typeof(FaceDatabaseDescription).Assembly;

        private sealed class Tools : IPluginAnalystToolSet, IPluginClientToolSet
        {
            public readonly Guid ChannelId = Guid.NewGuid();
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public VideoAnalyst Analyst;
            public IArchiveEventsReader ArchiveEventsReader { get { return new Archive(Events); } }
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
            public Archive(List<IArchiveEvent> events) { _events = events; }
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

        // A picture: a bright band across the top or the bottom half.
        private static byte[] Jpeg(bool top)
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

        private static void Cleanup(string[] dirs)
        {
            foreach (var dir in dirs)
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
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
                var photo = new FacePattern(new ImageCompressed24Bit { Data = Jpeg(true) }, default(FaceCompressedIndex));
                // Before the channel's first frame there is no analyzer to read a face: the photo editor is refused.
                Assert.Equal("FaceCommandProcessingException", Refusal(() => Call<FindFaceDataCommandResult>(provider, "GetFaceDataAsync", photo)));

                analyst.ProcessFrame(new ImageData(Width, Height, new byte[Width * Height * 3], DateTime.UtcNow, 24, Width * 3),
                    new MotionMap(new short[1, 1], new List<MotionObject>()), null);
                var person = new FaceRecord { LastName = "Petrov" };
                var patterns = new FacePatterns();
                patterns.Array.Add(new FacePattern(new ImageCompressed24Bit { Data = Jpeg(true) }, new FaceCompressedIndex(null)));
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
                    new FacePattern(new ImageCompressed24Bit { Data = Jpeg(false) }, default(FaceCompressedIndex))).FaceData;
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
                    new FacePattern(new ImageCompressed24Bit { Data = Jpeg(top) }, default(FaceCompressedIndex))).FaceData.Index;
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
                    new FacePattern(new ImageCompressed24Bit { Data = Jpeg(true) }, default(FaceCompressedIndex)))));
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
    }
}
