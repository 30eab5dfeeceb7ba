/*
 * Moves a point along an L-shaped path between two positions over a time interval. SamplePoint
 * puts the interval in forward order, CalculateIntermediateNodeManhattan picks the corner and the
 * moment it is reached, and InterpolatePoint moves linearly along whichever leg holds the instant.
 * Leg durations are proportional to leg lengths, so the speed is equal on both legs.
 */
using System;
using System.Windows;

static class ObvoVikTrajectoryAlgorithm
{
    internal static Point InterpolatePoint(Point begin, Point end, DateTime beginInstant, DateTime endInstant, DateTime instant)
    {
        Vector vect = end - begin;

        TimeSpan span = endInstant - beginInstant;
        TimeSpan curSpan = instant - beginInstant;

        // A zero span would divide by zero below; the matching endpoint is returned directly instead.
        if (span == TimeSpan.FromSeconds(0))
        {
            return curSpan < TimeSpan.Zero ? begin : end;
        }

        // The fraction is not clamped, so an instant outside the interval lands beyond the
        // endpoints.
        return begin + vect * (curSpan.TotalMilliseconds / span.TotalMilliseconds);
    }

    internal static TimedPoint CalculateIntermediateNodeManhattan(Point begin, Point end, DateTime beginInstant, DateTime endInstant)
    {
        double dx = Math.Abs(begin.X - end.X);
        double dy = Math.Abs(begin.Y - end.Y);

        double part;
        Point localNode;

        // Moving left goes horizontally first, otherwise vertically first. part is the first leg's
        // length over the second's, so the corner time is T*part/(part+1). Example: (10,0) to
        // (0,5) over 3000 ms gives part 2, corner (0,0) at 2000 ms.
        if (begin.X - end.X > 0)
        {
            part = dx / dy;
            localNode = new Point(end.X, begin.Y);
        }
        else
        {
            part = dy / dx;
            localNode = new Point(begin.X, end.Y);
        }

        // NaN means the two points coincide and infinity means the second leg is empty; in both
        // cases the corner is reached at endInstant.
        if (double.IsNaN(part) || double.IsInfinity(part))
        {
            return new TimedPoint() { Position = localNode, Time = endInstant };
        }

        return new TimedPoint() { 
            Position = localNode, 
            Time = beginInstant + TimeSpan.FromMilliseconds((int)(part * (endInstant - beginInstant).TotalMilliseconds / (part + 1)))
        };
    }

    internal static Point SamplePoint(Point begin, Point end, DateTime beginInstant, DateTime endInstant, DateTime instant)
    {
        if (beginInstant > endInstant)
        {
            var tempPoint = begin;
            begin = end;
            end = tempPoint;
            var tempDateTime = beginInstant;
            beginInstant = endInstant;
            endInstant = tempDateTime;
        }

        var intermediateNode = CalculateIntermediateNodeManhattan(begin, end, beginInstant, endInstant);

        if (instant < intermediateNode.Time)
        {
            return InterpolatePoint(begin, intermediateNode.Position, beginInstant, intermediateNode.Time, instant);
        }
        else
        {
            return InterpolatePoint(intermediateNode.Position, end, intermediateNode.Time, endInstant, instant);
        }
    }
}
