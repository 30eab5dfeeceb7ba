using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonTools;
using CommonTools.Algorithms.Tracking;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Action_;
using Gardalor.ScheduledReports;
using Xunit;

namespace Backend.Tests
{
    // The common tools the analysts and reports share: trajectories, geometry, the data queue, safe binary
    // serialization, image tools, perspective, the detection replication engine and the scheduled reports' intervals
    // and summary.
    public class CommonToolsTests
    {
        // Tracking: an object moving steadily is predicted ahead; one standing still is stuck.
        [Fact]
        public void TrajectoryPredictsFromAverageVelocityAndSeesAStuckObject()
        {
            var t0 = new DateTime(2026, 1, 1, 12, 0, 0);
            var moving = new Trajectory();
            for (var i = 0; i < 5; i++)
                moving.AddNode(new TrajectoryNode(new System.Windows.Rect(0.1 * i, 0.2, 0.1, 0.1), t0.AddSeconds(i), null, false), false);
            moving.AddNode(null, true); // a lost frame adds no node

            Assert.Equal(5, moving.Nodes.Count);
            Assert.Equal(1, moving.FramesWithoutUpdate);
            Assert.Equal(0.1, moving.GetAvgVelocity().X, 6);
            var predicted = moving.GetPredictedRect(t0.AddSeconds(6));
            Assert.Equal(0.6, predicted.Left, 6);
            Assert.Equal(0.2, predicted.Top, 6);
            Assert.False(moving.CheckIfTrajectoryIsStuck(3));

            var standing = new Trajectory();
            for (var i = 0; i < 5; i++)
                standing.AddNode(new TrajectoryNode(new System.Windows.Rect(0.5, 0.5, 0.1, 0.1), t0.AddSeconds(i), null, false), false);
            Assert.True(standing.CheckIfTrajectoryIsStuck(3));
        }

        // Line crossing and zone membership, as the alert zones use them.
        [Fact]
        public void GeometryFindsCrossingSegmentsAndPointsInsideAPolygon()
        {
            var a = new System.Windows.Point(0, 0);
            var b = new System.Windows.Point(1, 1);
            Assert.NotEqual(0, GeometryHelpers.SegmentOrientation(a, b, new System.Windows.Point(0, 1), new System.Windows.Point(1, 0)));
            Assert.Equal(0, GeometryHelpers.SegmentOrientation(a, b, new System.Windows.Point(2, 0), new System.Windows.Point(3, 1)));
            Assert.Equal(-GeometryHelpers.SegmentOrientation(a, b, new System.Windows.Point(0, 1), new System.Windows.Point(1, 0)),
                GeometryHelpers.SegmentOrientation(a, b, new System.Windows.Point(1, 0), new System.Windows.Point(0, 1)));

            var square = new[] { new System.Windows.Point(0, 0), new System.Windows.Point(2, 0), new System.Windows.Point(2, 2), new System.Windows.Point(0, 2) };
            Assert.True(GeometryHelpers.IsPointInPolygon(new System.Windows.Point(1, 1), square));
            Assert.False(GeometryHelpers.IsPointInPolygon(new System.Windows.Point(3, 1), square));
        }

        private sealed class Packet : IReferencedData
        {
            public readonly int Number;
            public bool Disposed;
            public Packet(int number) { Number = number; }
            public IReferencedData CreateReferencedCopy() => new Packet(Number);
            public void Dispose() { Disposed = true; }
        }

        // Data queue: first in, first out; over its limit it drops (and disposes) the oldest.
        [Fact]
        public void DataQueueKeepsTheNewestItemsAndDisposesTheDroppedOnes()
        {
            var packets = Enumerable.Range(1, 5).Select(n => new Packet(n)).ToList();
            var queue = new DataQueue<Packet>(3);
            foreach (var packet in packets)
                queue.Enqueue(packet);

            Assert.Equal(3, queue.Count);
            Assert.True(queue.Overload);
            Assert.Equal(2, queue.ShrinkedCnt);
            Assert.True(packets[0].Disposed && packets[1].Disposed);
            Assert.Equal(3, queue.Dequeue().Number);
            Assert.Equal(new[] { 4, 5 }, queue.DequeueAll().Select(p => p.Number));
            Assert.Null(queue.Dequeue(10));
            queue.Dispose();
        }

        [Serializable]
        public class NotMarked
        {
            public int Value;
        }

        // Safe binary serialization: marked and listed types come back, any other type is refused.
        [Fact]
        public void BinarySerializerRestoresMarkedTypesAndRefusesOthers()
        {
            var intervals = new List<TimeInterval> { new TimeInterval(DateTime.MinValue.AddHours(8), DateTime.MinValue.AddHours(9)) };
            var restored = BinarySerializer.Deserialize<List<TimeInterval>>(BinarySerializer.Serialize(intervals));
            Assert.Equal(DateTime.MinValue.AddHours(9), restored.Single().TimeTo);

            var bytes = BinarySerializer.Serialize(new NotMarked { Value = 1 });
            Assert.Throws<InsecureTypeDetectedException>(() => BinarySerializer.Deserialize<NotMarked>(bytes));
        }

        // The Try and Safe forms of binary serialization answer null, not an exception, for bytes they cannot read.
        [Fact]
        public void BinarySerializerSafeFormsAnswerNullForUnreadableBytes()
        {
            var unreadable = new byte[] { 1, 2, 3 };
            Assert.Null(BinarySerializer.DeserializeSafe(unreadable));
            Assert.Null(BinarySerializer.TryDeserializeFromBase64(Convert.ToBase64String(unreadable)));
        }

        // Image tools: a 32-bit frame becomes packed 24-bit; a zone blanks what lies outside it.
        [Fact]
        public void ImageToolsConvertTo24BitAndBlankOutsideTheZone()
        {
            var bgra = new byte[] { 1, 2, 3, 255, 4, 5, 6, 255, 7, 8, 9, 255, 10, 11, 12, 255 };
            var image = ImageDataTools.Convert32BitTo24(new ImageData(2, 2, bgra, DateTime.MinValue, 32, 8));
            Assert.Equal(24, image.BitsPerPixel);
            Assert.Equal(6, image.Stride);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, image.Data);
            Assert.Throws<ArgumentOutOfRangeException>(() => ImageDataTools.Convert32BitTo24(image));

            var zone = new GUISDK.ZoneBase(new byte[,] { { 1, 0 }, { 0, 0 } });
            ImageDataTools.ApplyZone(image, zone);
            Assert.Equal(new byte[] { 1, 2, 3, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, image.Data);
        }

        // Image tools: a crop given in fractions of the picture keeps its last column and row, and one reaching past
        // the edge stops at it.
        [Fact]
        public void ImageToolsCropARelativeAreaUpToThePicturesEdge()
        {
            var data = Enumerable.Range(0, 48).Select(i => (byte)i).ToArray();
            var image = new ImageData(4, 4, data, DateTime.MinValue, 24, 12);

            var rightHalf = ImageDataTools.Crop(image, new System.Windows.Rect(0.5, 0, 0.5, 1));
            Assert.Equal(2, rightHalf.Width);
            Assert.Equal(4, rightHalf.Height);
            Assert.Equal(new byte[] { 42, 43, 44, 45, 46, 47 }, rightHalf.Data.Skip(18).Take(6));

            var corner = ImageDataTools.Crop(image, new System.Windows.Rect(0.75, 0.75, 0.5, 0.5));
            Assert.Equal(new byte[] { 45, 46, 47 }, corner.Data);
        }

        // Perspective: the expected object size runs through the two samples (height H at Y up the frame).
        [Fact]
        public void PerspectiveModelRunsThroughItsSamples()
        {
            var model = new PerspectiveModel(new Gardalor.Analysis.PerspectiveSettings { H1 = 0.1, Y1 = 0.2, H2 = 0.3, Y2 = 0.8 });
            Assert.Equal(10, model.ComputeLinearResponse(100, 80), 6);
            Assert.Equal(30, model.ComputeLinearResponse(100, 20), 6);
            Assert.True(ShapeScoring.IsWithinRatio(10, 10, 1, 100, null, 1));
        }

        private sealed class Record : ITimestampedDetection
        {
            public Record(Guid key, DateTime timestamp) { Detection = new NewPrimaryKey(key); Timestamp = timestamp; }
            public IDetectedObject Detection { get; }
            public DateTime Timestamp { get; }
        }

        private sealed class MemoryStore : ITrajectoryStore
        {
            public readonly List<ITimestampedDetection> Records = new List<ITimestampedDetection>();
            public DateTime GetTimestamp() => Records.Count == 0 ? DateTime.MinValue : Records.Max(r => r.Timestamp);
            public int GetCount() => Records.Count;
            public IEnumerable<IDetectedObject> GetDetections() => Records.Select(r => r.Detection).ToList();
            public void AddObjects(IEnumerable<ITimestampedDetection> detections) => Records.AddRange(detections);
            public void RemoveObjects(IEnumerable<ITimestampedDetection> detections)
            {
                var keys = detections.Select(d => d.Detection).ToList();
                Records.RemoveAll(r => keys.Contains(r.Detection));
            }
            public void UpdateDetections(IEnumerable<IDetectedObject> objects)
            {
                var keys = objects.ToList();
                Records.RemoveAll(r => keys.Contains(r.Detection));
            }
            public int GetIndexAt(DateTime time) => Records.Count(r => r.Timestamp >= time);
            public IEnumerable<ITimestampedDetection> GetObjectsInRange(DateTime time, int offset, int count)
                => Records.Where(r => r.Timestamp >= time).OrderBy(r => r.Timestamp).Skip(offset).Take(count).ToList();
        }

        private sealed class Session : ISession
        {
            public readonly MemoryStore Store = new MemoryStore();
            public bool IsOpen { get; private set; }
            public bool TryOpen() { IsOpen = true; return true; }
            public void Close() { IsOpen = false; }
            public void Dispose() { IsOpen = false; }
        }

        private sealed class Storage : IStorageProvider
        {
            public IEnumerable<RepositoryEntry> GetEntries() => new[] { new RepositoryEntry("detections", 0) };
            public ITrajectoryStore OpenStore(string name, ISession session) => ((Session)session).Store;
        }

        private sealed class Log : IMcLogger
        {
            private readonly List<string> _lines = new List<string>();
            // A copy: the engine's thread goes on logging while the test reads.
            public List<string> Lines { get { lock (_lines) return new List<string>(_lines); } }
            public string Name => "test";
            public void LogInfo(string info) { lock (_lines) _lines.Add(info); }
            public void LogError(string info) { lock (_lines) _lines.Add("ERROR " + info); }
            public void LogException(Exception e, string info) { lock (_lines) _lines.Add("ERROR " + info + " " + e); }
            public void LogDebug(string info) { }
            public void LogDebugException(Exception ex, string info) { }
            public void LogInfoException(Exception ex, string info) { }
        }

        // Replication: the engine's first cycle copies the secondary's new records into the primary
        // and deletes there what the secondary no longer has.
        [Fact]
        public void ReplicationEngineCopiesNewRecordsAndDropsDeletedOnes()
        {
            var t0 = new DateTime(2026, 1, 1, 12, 0, 0);
            var primary = new Session();
            var secondary = new Session();
            var gone = new Record(Guid.NewGuid(), t0);
            primary.Store.Records.Add(gone);
            for (var i = 0; i < 60; i++)
                secondary.Store.Records.Add(new Record(Guid.NewGuid(), t0.AddSeconds(i)));

            var log = new Log();
            var engine = new ReplicationEngine(new Storage(), primary, secondary, log, Guid.NewGuid());
            using (var done = new ManualResetEvent(false))
            {
                engine.ReplicationCompleted += () => done.Set();
                engine.Prepare();
                Assert.True(done.WaitOne(10000), string.Join("\n", log.Lines));
                engine.Finish();
            }

            Assert.Equal(60, primary.Store.Records.Count);
            Assert.DoesNotContain(gone, primary.Store.Records);
            Assert.Equal(secondary.Store.GetTimestamp(), primary.Store.GetTimestamp());
            Assert.DoesNotContain(log.Lines, l => l.StartsWith("ERROR"));
        }

        // Replication: records the primary already shares with the secondary stay in the primary while the
        // secondary's newer records are copied after them.
        [Fact]
        public void ReplicationEngineKeepsTheRecordsBothStoresAlreadyHold()
        {
            var t0 = new DateTime(2026, 1, 1, 12, 0, 0);
            var primary = new Session();
            var secondary = new Session();
            for (var i = 0; i < 60; i++)
            {
                var record = new Record(Guid.NewGuid(), t0.AddSeconds(i));
                secondary.Store.Records.Add(record);
                if (i < 30)
                    primary.Store.Records.Add(record);
            }

            var log = new Log();
            var engine = new ReplicationEngine(new Storage(), primary, secondary, log, Guid.NewGuid());
            using (var done = new ManualResetEvent(false))
            {
                engine.ReplicationCompleted += () => done.Set();
                engine.Prepare();
                Assert.True(done.WaitOne(10000), string.Join("\n", log.Lines));
                engine.Finish();
            }

            Assert.Equal(60, primary.Store.Records.Count);
            Assert.All(secondary.Store.Records, r => Assert.Contains(r, primary.Store.Records));
            Assert.DoesNotContain(log.Lines, l => l.StartsWith("ERROR"));
        }

    
        [Fact]
        public void ReportIntervalsAreCutAtMidnightMergedWhereTheyOverlapAndSorted()
        {
            DateTime day = DateTime.MinValue;
            var intervals = new List<TimeInterval>
            {
                new TimeInterval(day.AddHours(22), day.AddHours(2)),
                new TimeInterval(day.AddHours(10.5), day.AddHours(12)),
                new TimeInterval(day.AddHours(1), day.AddHours(3)),
                new TimeInterval(day.AddHours(10), day.AddHours(11)),
            };

            var normalized = new TimeIntervalNormalizer(intervals).GetNormalizedIntervals();

            Assert.Equal(new[] { "00:00-03:00", "10:00-12:00", "22:00-24:00" },
                normalized.Select(i => i.TimeFrom.ToString("HH:mm") + "-" + (i.TimeTo == day.AddDays(1) ? "24:00" : i.TimeTo.ToString("HH:mm"))).ToArray());
            Assert.Equal(4, intervals.Count);
        }

        private sealed class Settings : IScheduledReportSettings
        {
            public ReportPeriod Period { get; set; }
            public ScheduledReportType ScheduledReportType { get; set; }
            public List<TimeInterval> Intervals { get; set; }
        }

        // A scheduled report's summary: the plug-in's name, the count of periods and the span shown up to
        // the last whole minute of the period (its end minus one minute), in local time.
        [Fact]
        public void ReportSummaryCountsThePeriodsAndEndsAMinuteBeforeThePeriodEnd()
        {
            var end = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc);
            var day = new DateTime(2026, 3, 1);
            var settings = new Settings
            {
                Period = new ReportPeriod(end, TimeSpan.FromHours(6)),
                ScheduledReportType = ScheduledReportType.HtmlTable,
                Intervals = new List<TimeInterval> { new TimeInterval(day.AddHours(9), day.AddHours(18)) },
            };

            string summary = ReportTextBuilder.GetSummary(settings, "Counter");

            Assert.StartsWith("<font face=\"Open Sans\" color=\"black\"><b>Counter.</b><br><br>", summary);
            // No language loaded: the localized words come back as their keys.
            Assert.Contains(" 6 Common.Action.HoursLower ", summary);
            Assert.Contains($" {end.AddHours(-6).ToLocalTime():g}", summary);
            Assert.Contains($" {end.AddMinutes(-1).ToLocalTime():g}", summary);
            Assert.DoesNotContain($" {end.ToLocalTime():g}", summary);
            Assert.EndsWith("</font><br><br>", summary);
        }
    }
}
