/*
 * Holds one track of timestamped samples and scores how well a new sample would continue it.
 * MatchCost extrapolates the track at constant velocity from its last two samples. It then
 * combines a feature distance with the speed of the prediction error, measured along and across
 * the zone's crossing line. Add keeps a running mean area and re-evaluates the crossing direction,
 * and MovesWith compares two tracks by interpolating one at the other's sample times.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Alrelin.ZalraRo.ClusterTracking;

internal sealed class TrackCluster
{
    /// <summary>
    /// Within the shown code, samples are added only after MatchCost, which rejects any sample not
    /// newer than the last one. Timestamps therefore strictly increase, and Velocity never divides
    /// by zero.
    /// </summary>
    private readonly List<TimedSample> _samples;

    private readonly IntrusionZone _zone;

    /// <summary>
    /// Tallies how many segments between consecutive samples crossed the line in each direction.
    /// </summary>
    private int _firstCrossings;

    private int _secondCrossings;

    private double _meanArea;

    public int Count { get { return _samples.Count; } }

    public double MeanArea { get { return _meanArea; } }

    public DateTime LastTimestamp
    {
        get { return _samples[_samples.Count - 1].Timestamp; }
    }

    public DateTime FirstTimestamp
    {
        get { return _samples[0].Timestamp; }
    }

    /// <summary>
    /// Stays NoCross until EvaluateDirection reports a direction. Any other value makes
    /// MotionTracker count the track and drop it.
    /// </summary>
    private CrossDirection _direction = CrossDirection.NoCross;

    public TrackCluster(int capacity, TimedSample first, IntrusionZone zone)
    {
        _samples = new List<TimedSample>(capacity)
        {
            first
        };
        _meanArea = first.Target.Area;

        _zone = zone;
    }

    public double MatchCost(TimedSample sample)
    {
        // Returns the rejection cost, which also guarantees that delta below is positive.
        if (sample.Timestamp <= LastTimestamp) return 5.8;

        TimedSample last = _samples[Count - 1];
        double featureDistance;

        featureDistance = FeatureDistance(last.Target, sample.Target);

        DateTime t = sample.Timestamp;

        Point predicted = PredictPosition(t);

        // Dividing the prediction error by the time gap turns it into an error speed, so the same
        // miss costs less after a longer gap. For example, a miss of 4 along the line over 0.5 s
        // gives an alongSpeed of 8.
        double delta = (t - LastTimestamp).TotalSeconds;
        double d1 = predicted.X - sample.Target.CenterX;
        double d2 = predicted.Y - sample.Target.CenterY;

        Vector n = new Vector(d1, d2);

        double along, across;
        _zone.CrossingLine.ProjectVector(n, out along, out across);

        double alongSpeed = Math.Abs(along) / delta;
        double acrossSpeed = Math.Abs(across) / delta;

        double cost = featureDistance * 0.15
            + alongSpeed * _zone.InverseScale.Along
            + acrossSpeed * _zone.InverseScale.Across;

        return cost;
    }

    private static double FeatureDistance(ClusterPixels a, ClusterPixels b)
    {
        double x1 = a.Feature1;
        double y1 = a.Feature2;
        double z1 = a.Feature3;

        double x2 = b.Feature1;
        double y2 = b.Feature2;
        double z2 = b.Feature3;

        return DistanceCalculator.Distance(x1, y1, z1, x2, y2, z2);
    }

    private Point PredictPosition(DateTime time)
    {
        double d1 = (time - LastTimestamp).TotalSeconds;
        TimedSample last = _samples[Count - 1];

        double lastX = last.Target.CenterX;
        double lastY = last.Target.CenterY;
        TimedSample previous = null;

        // A single sample gives no velocity, so its position is the prediction.
        if (Count == 1) return new Point(lastX, lastY);

        previous = _samples[Count - 2];

        Vector velocity = Velocity(previous, last);
        return new Point(lastX + velocity.X * d1, lastY + velocity.Y * d1);
    }

    private Vector Velocity(TimedSample from, TimedSample to)
    {
        double delta = (to.Timestamp - from.Timestamp).TotalSeconds;
        double d1 = to.Target.CenterX - from.Target.CenterX;
        double d2 = to.Target.CenterY - from.Target.CenterY;
        return new Vector(d1 / delta, d2 / delta);
    }

    public void Add(TimedSample sample)
    {
        // Uses the old Count, so it must run before the list grows. For example, a mean of 100
        // over 3 samples plus an area of 140 gives (140 + 300) / 4 = 110.
        _meanArea = (sample.Target.Area + _meanArea * Count) / (Count + 1);

        _samples.Add(sample);

        // After Add there are at least two samples, which EvaluateDirection needs.
        _direction = EvaluateDirection();
    }

    /// <summary>
    /// Every new segment adds to a tally, but a direction is reported only when the track has six
    /// samples, its newest point is at least Proximity.LineDistance from the line, and one tally
    /// leads. For example, 2 first against 1 second gives FirstDirection, while a tie gives
    /// NoCross.
    /// </summary>
    private CrossDirection EvaluateDirection()
    {
        double previousX = _samples[Count - 2].Target.CenterX;
        double previousY = _samples[Count - 2].Target.CenterY;
        double lastX = _samples[Count - 1].Target.CenterX;
        double lastY = _samples[Count - 1].Target.CenterY;

        var direction = _zone.CrossingLine.GetCrossDirection(previousX, previousY, lastX, lastY);
        if (direction == CrossDirection.FirstDirection) _firstCrossings++;
        else if (direction == CrossDirection.SecondDirection) _secondCrossings++;

        if (Count < 6) return CrossDirection.NoCross;

        if (IsNearLine()) return CrossDirection.NoCross;

        if (_firstCrossings > _secondCrossings) return CrossDirection.FirstDirection;
        if (_secondCrossings > _firstCrossings) return CrossDirection.SecondDirection;

        return CrossDirection.NoCross;
    }

    private bool IsNearLine()
    {
        ClusterPixels target = _samples[Count - 1].Target;
        double x = target.CenterX;
        double y = target.CenterY;
        double distance = Math.Abs(_zone.CrossingLine.SignedDistance(x, y));

        return distance < _zone.Proximity.LineDistance;
    }

    /// <summary>
    /// The two tracks must start within 1.3 s of each other. At each of this track's sample times,
    /// the other track's interpolated position must then lie within Proximity along and across the
    /// line. A sample of the other track at the same instant with a different Index rejects the
    /// match.
    /// </summary>
    public bool MovesWith(TrackCluster other)
    {
        double delta = Math.Abs((FirstTimestamp - other.FirstTimestamp).TotalSeconds);

        if (delta > 1.3) return false;

        var line = _zone.CrossingLine;

        foreach (var sample in _samples)
        {
            TimedSample match;

            var position = other.InterpolatePosition(sample.Timestamp, out match);
            if (match != null && sample.Index != match.Index) return false;

            var offset = new Vector(
                position.X - sample.Target.CenterX,
                position.Y - sample.Target.CenterY
            );

            double across, along;
            line.ProjectVector(offset, out along, out across);

            if (Math.Abs(along) > _zone.Proximity.Along
                || Math.Abs(across) > _zone.Proximity.Across) return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the first segment that ends after time, clamped to the last segment, so times outside
    /// the track are extrapolated along the first or last segment. For example, with samples at 0,
    /// 1 and 2 s, a time of 1.5 s or 3 s uses the 1 to 2 s segment.
    /// </summary>
    private Point InterpolatePosition(DateTime time, out TimedSample exact)
    {
        exact = null;

        int i;
        for (i = 1; i < _samples.Count; i++)
            if (_samples[i].Timestamp > time)
            {
                break;
            }

        if (i >= Count) i = Count - 1;

        // A single sample gives no velocity, so its position is used for every time.
        if (Count == 1)
        {
            if (_samples[0].Timestamp == time) exact = _samples[0];
            return new Point(_samples[0].Target.CenterX, _samples[0].Target.CenterY);
        }

        TimedSample previous = _samples[i - 1];
        TimedSample next = _samples[i];

        // Reports a sample taken exactly at time so that MovesWith can compare Index values.
        if (previous.Timestamp == time) exact = previous;
        else if (next.Timestamp == time) exact = next;

        double delta = (time - previous.Timestamp).TotalSeconds;

        Vector velocity = Velocity(previous, next);

        return new Point(
            previous.Target.CenterX + velocity.X * delta,
            previous.Target.CenterY + velocity.Y * delta
        );
    }

    public CrossDirection Direction
    {
        get { return _direction; }
    }
}
