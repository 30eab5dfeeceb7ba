/*
 * Provides the point arithmetic behind trajectory interpolation: straight and Manhattan distances,
 * linear interpolation by time, and an orthogonal path that turns at one elbow point.
 * InterpolateOrthogonal puts its endpoints in time order, asks GetElbowPoint for the corner and
 * the moment it is reached, then runs InterpolateLinear on whichever leg holds the requested time.
 */
using System;
using System.Linq;
using System.Windows;

namespace ClientLib
{
    /// <summary>
    /// Математические расчеты координат 
    /// </summary>
    internal static class TrajectoryMath
    {
        /// <summary>
        /// Расстояние от точки - предка до точки-потомка.
        /// </summary>
        internal static double Distance(Point from, Point to)
        {
            return (from - to).Length;
        }

        /// <summary>
        /// Расстояние по Манхэттену: сумма модулей расстояний
        /// </summary>
        internal static double ManhattanDistance(Point from, Point to)
        {
            return Math.Abs(from.X - to.X) + Math.Abs(from.Y - to.Y);
        }

        /// <summary>
        /// Двигаться из точки from к точке to пропорционально времени atTime внутри интервала fromTime-toTime
        /// </summary>
        internal static Point InterpolateLinear(Point from, Point to, DateTime fromTime, DateTime toTime, DateTime atTime)
        {
            Vector direction = to - from;
            TimeSpan duration = toTime - fromTime;
            TimeSpan elapsed = atTime - fromTime;
            // Zero duration gives the start point, as there is no interval to divide.
            // An atTime outside the interval extrapolates beyond the points.
            if (duration == TimeSpan.FromSeconds(0))
            {
                return from;
            }
            // For example, from (0,0) to (10,0) over 0 s to 10 s, an atTime of 4 s gives (4,0).
            return from + direction * (elapsed.TotalMilliseconds / duration.TotalMilliseconds);
        }

        /// <summary>
        /// The elbow time splits the interval by the first leg's share of the Manhattan length, as
        /// if the object moved at constant speed. For example, from (10,0) to (4,8) over 14 s gives
        /// dx 6, dy 8, ratio 0.75, elbow (4,0) and elbow time 6 s.
        /// </summary>
        internal static TimedPoint GetElbowPoint(Point from, Point to, DateTime fromTime, DateTime toTime)
        {
            double dx = Math.Abs(from.X - to.X);
            double dy = Math.Abs(from.Y - to.Y);
            double ratio;
            Point elbow;
            if (from.X - to.X > 0)
            {
                ratio = dx / dy;
                elbow = new Point(to.X, from.Y);
            }
            else
            {
                ratio = dy / dx;
                elbow = new Point(from.X, to.Y);
            }
            TimeSpan duration = toTime - fromTime;
            DateTime elbowTime;
            // NaN comes from 0/0 when the points coincide. Infinity means the second leg has zero
            // length, so the elbow equals the target.
            if (double.IsNaN(ratio))
            {
                elbowTime = fromTime;
            }
            else if (double.IsInfinity(ratio))
            {
                elbowTime = toTime;
            }
            else
            {
                // The offset is truncated to whole milliseconds.
                elbowTime = fromTime + TimeSpan.FromMilliseconds((int)(ratio * duration.TotalMilliseconds / (ratio + 1)));
            }
            return new TimedPoint { Position = elbow, Time = elbowTime };
        }

        internal static Point InterpolateOrthogonal(Point from, Point to, DateTime fromTime, DateTime toTime, DateTime atTime)
        {
            // The swap hands GetElbowPoint an increasing interval, so the elbow time lies between
            // the two times.
            if (fromTime > toTime)
            {
                Point swapPoint = from;
                from = to;
                to = swapPoint;
                DateTime swapTime = fromTime;
                fromTime = toTime;
                toTime = swapTime;
            }
            Point result;
            TimedPoint elbow = GetElbowPoint(from, to, fromTime, toTime);
            // Times before the elbow use the first leg, others the second, and times outside the
            // interval extrapolate along the chosen leg.
            if (atTime < elbow.Time)
            {
                result = InterpolateLinear(from, elbow.Position, fromTime, elbow.Time, atTime);
            }
            else
            {
                result = InterpolateLinear(elbow.Position, to, elbow.Time, toTime, atTime);
            }
            return result;
        }
    }
}
