/*
 * Counts crossings of the zone's line from successive motion frames. ProcessFrame resizes each
 * frame to the motion map and gathers the clusters that are large enough as timestamped samples.
 * Existing tracks then claim their best-matching samples, tracks that cross or go stale are
 * counted and removed, and each unclaimed sample starts a new track. Tracks persist in _clusters
 * between calls, so frames must arrive in time order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Alrelin.ZalraRo.ClusterTracking;

public class MotionTracker
{
    private readonly IntrusionZone _zone;

    private Size _frameSize;

    private DateTime _currentTimestamp;

    /// <summary>
    /// Newest tracks sit at the front because StartClusters inserts at index 0, while
    /// CountCrossings walks from the back, so older tracks claim samples first.
    /// </summary>
    private readonly List<TrackCluster> _clusters = new List<TrackCluster>();

    /// <summary>
    /// Grows to the longest track removed so far and is used to preallocate each new track's sample
    /// list.
    /// </summary>
    private int _clusterCapacity = 6;

    private int _sampleCapacity = 1;

    public MotionTracker(AlertSettings settings)
    {
        _zone = new IntrusionZone(settings);
    }

    public GridCell ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage background)
    {
        if (motionMap.Width == 0 || motionMap.Height == 0) return new GridCell();

        var mapSize = new Size(motionMap.Width, motionMap.Height);
        var resized = ImageResizer.Resize(image, mapSize, IppScaleQuality.NearestNeighbor);

        // The default 0x0 size differs from any non-empty map, so the zone is also set up on the
        // first frame.
        if (mapSize != _frameSize)
            UpdateSize(resized.Size);

        // Set before CountCrossings, which measures track staleness against it.
        _currentTimestamp = image.Timestamp;

        var samples = CollectSamples(resized, motionMap, background);
        GridCell counts = CountCrossings(samples);

        // Runs after CountCrossings because TryExtend removes claimed samples from the list, so
        // only unclaimed samples seed new tracks.
        StartClusters(samples);

        return counts;
    }

    private void UpdateSize(Size size)
    {
        _frameSize = size;
        _zone.UpdateZone(size);
    }

    private List<TimedSample> CollectSamples(ImageData image, MotionMap motionMap, BackgroundImage background)
    {
        DateTime timestamp = image.Timestamp;

        var samples = new List<TimedSample>(_sampleCapacity);

        var pipeline = new DetectionPipeline();

        for (var d = 0; d < motionMap.MotionObjectsCount; d++)
        {
            var mo = motionMap.motionObjects[d];
            var rect = mo.GetRect();
            var region = new MotionRegion(rect);

            var found = pipeline.FindClusters(d, image, motionMap, (DetectionCallback) region, 15, background);
            foreach (var q in found)
            {
                if (q.Area >= _zone.ZoneArea)
                {
                    var sample = new TimedSample(q, d, timestamp);
                    samples.Add(sample);
                }
            }
        }

        // Only grows, so the next list is preallocated for the busiest frame seen.
        if (samples.Count > _sampleCapacity)
            _sampleCapacity = samples.Count;

        return samples;
    }

    private GridCell CountCrossings(List<TimedSample> samples)
    {
        long[] b = new long[3];

        // Walks backwards so that RemoveAt(c), and MergeSimilar's removals below c, never shift
        // entries that have not yet been visited.
        for (var c = _clusters.Count - 1; c >= 0; c--)
        {
            var cluster = _clusters[c];

            var extended = TryExtend(cluster, samples);
            var direction = cluster.Direction;
            var crossed = (short) direction != 0;
            // A track is dropped once it crosses, or when it took no sample and its last sample is
            // more than 500 ms older than this frame.
            bool remove = crossed || (!extended && (_currentTimestamp - cluster.LastTimestamp).TotalMilliseconds > 500);

            // The direction value is also the index into b. The crossing track and any merged
            // companions add one people estimate.
            if (crossed) b[(short) direction] += MergeSimilar(ref c);

            if (!remove) continue;

            _clusters.RemoveAt(c);
            if (cluster.Count > _clusterCapacity)
                _clusterCapacity = cluster.Count;
        }

        return new GridCell
        {
            X = b[(short) CrossDirection.FirstDirection],
            Y = b[(short) CrossDirection.SecondDirection],
        };
    }

    private bool TryExtend(TrackCluster cluster, List<TimedSample> samples)
    {
        bool c = false;

        // Starts at the cost MatchCost returns for samples that are not newer than the track, so
        // those samples are never chosen.
        double bestCost = 5.8;
        int bestIndex = -1;

        for (int d = 0; d < samples.Count; d++)
        {
            var e = samples[d];
            double cost = cluster.MatchCost(e);
            if (cost < bestCost)
            {
                bestCost = cost;
                bestIndex = d;
            }
        }

        // Only the cheapest sample is tested. It is accepted at a cost of 2.9 or less, then
        // removed so that no other track claims it.
        if (bestCost <= 2.9)
        {
            cluster.Add(samples[bestIndex]);
            samples.RemoveAt(bestIndex);
            c = true;
        }

        return c;
    }

    /// <summary>
    /// Removes every newer track below index that has at least six samples and moves with the
    /// crossing track, adding its mean area. Each removal shifts the crossing track down one slot,
    /// so decrementing index keeps both it and the caller's loop aligned.
    /// </summary>
    private long MergeSimilar(ref int index)
    {
        var cluster = _clusters[index];

        int count = 1;

        double totalArea = cluster.MeanArea;

        for (int b = index - 1; b >= 0; b--)
        {
            var d = _clusters[b];
            if (d.Count >= 6 && cluster.MovesWith(d))
            {
                count++;
                totalArea += d.MeanArea;

                _clusters.RemoveAt(b);
                index--;
            }
        }

        return EstimatePeople(totalArea, count);
    }

    /// <summary>
    /// Takes the first of five area bins that the area falls below, or 5 if it falls below none,
    /// then clamps the result between half the cluster count and the count. For example, bin 3 with
    /// 8 clusters gives 4, and bin 0 with one cluster gives 0.
    /// </summary>
    private long EstimatePeople(double area, int clusterCount)
    {
        long people = -1;

        for (int i = 0; i < 5; i++)
            if (area < IntrusionZone.SpeedBinAreas[i])
            {
                people = i;
                break;
            }

        if (people == -1) people = 5;

        if (people > clusterCount) people = clusterCount;
        if (people < clusterCount / 2) people = clusterCount / 2;

        return people;
    }

    private void StartClusters(List<TimedSample> samples)
    {
        var created = new List<TrackCluster>(samples.Count);

        foreach (TimedSample d in samples)
        {
            var cluster = new TrackCluster(_clusterCapacity, d, _zone);
            created.Add(cluster);
        }

        _clusters.InsertRange(0, created);
    }
}
