using System;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    public class ArchiveEngineTests
    {
        // The archive's stream descriptions (what ArchiveManager2 registers for each thinning rule of a channel): a
        // stream is found by its media key over the description indexes 0..2, and lists the layers it is kept in.
        [Fact]
        public void DescriptionRegistryFindsAStreamOverItsIndexes()
        {
            IDownloadRegistry registry = new MediaDescriptionStore();
            var channel = Guid.NewGuid();
            var stream = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, channel);
            var layer = new ThinningLayer(true, 1, 5);
            registry.Register(new ArchiveMediaDescriptionKey(stream, 1), new StoredRecord(new PointD(7, 30), Guid.NewGuid(), "Gate", layer));

            StoredRecord found;
            Assert.True(registry.TryGetEntry(stream, out found));
            Assert.Equal("Gate", found.Label);
            Assert.Same(layer, Assert.Single(registry.GetEntries(stream)));

            var other = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Audio, channel);
            Assert.False(registry.TryGetEntry(other, out found));
            Assert.Same(StoredRecord.EmptyRecord, found);
            Assert.Single(registry.GetCurrentState().Pairs);
        }

        // The thinning throttle of a thinned stream's reading (LayerThrottle over ConfigThinningRuleProvider over the
        // archive's stream descriptions): a thinned layer at 2 fps lets the first frame through, refuses one 0.2 s later
        // and takes one 0.5 s after the last taken; a stretch read to the end of its normalised index is refused; a layer
        // without thinning (an unregistered one reads as disabled) is never throttled.
        [Fact]
        public void ThinnedLayerIsThrottledToItsRequiredFps()
        {
            var registry = new MediaDescriptionStore();
            var stream = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            var thinned = new ArchiveMediaDescriptionKey(stream, 1);
            registry.Register(thinned, new StoredRecord(new PointD(7, 30), Guid.NewGuid(), "Gate", new ThinningLayer(true, 1, 2)));
            var throttle = new LayerThrottle(new ConfigThinningRuleProvider(registry));
            var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

            Assert.True(throttle.ShouldAccept(new ThrottleRequest(thinned, false, time)));
            Assert.False(throttle.ShouldAccept(new ThrottleRequest(thinned, false, time.AddSeconds(0.2))));
            Assert.True(throttle.ShouldAccept(new ThrottleRequest(thinned, false, time.AddSeconds(0.5))));
            Assert.False(throttle.ShouldAccept(new ThrottleRequest(thinned, true, time.AddSeconds(5))));

            var whole = new ArchiveMediaDescriptionKey(stream, 0);
            Assert.True(throttle.ShouldAccept(new ThrottleRequest(whole, false, time)));
            Assert.True(throttle.ShouldAccept(new ThrottleRequest(whole, true, time)));
        }

        // The archive queue's limits from the archive settings: at least 3000 items, 300..10240 MB.
        [Fact]
        public void QueueLimitsAreClampedFromTheSettings()
        {
            ArchiveIoStats limits = ArchiveQueueSizeCalculator.CreateQueueSettings(new ArchiveConfig { ArchiveQueueSize = 1000, ArchiveQueueSizeInMb = 20000 });

            Assert.Equal(3000, limits.GetCount());
            Assert.Equal(10240, limits.GetSizeMegabytes());
        }
    }
}
