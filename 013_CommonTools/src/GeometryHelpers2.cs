/*
 * Geometry helpers for shapes in normalized coordinates, where most rectangle and polygon code
 * clamps to or checks the [0,1] range, using the WPF Point, Rect and Vector types, with
 * System.Drawing types for pixel rectangles and polygon hit tests. The aliases pick the WPF types
 * wherever both namespaces define a name. The nested Line struct holds a normalized line equation;
 * FitLine and SumOfSquaredDistances use it to fit a line through integer points. The rectangle
 * overlap metrics share RectArea. RectangleSegmentIntersection runs SegmentIntersection against
 * each edge, and that method relies on AreClose, AreCollinear and DotProduct for parallel and
 * degenerate cases.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;

public static class GeometryHelpers2
{
    /// <summary>
    /// Line a·x + b·y + c = 0, kept normalized so that (a, b) has unit length and a·x + b·y + c is
    /// a signed distance. A fixed sign rule gives the same line the same coefficients whatever the
    /// inputs were.
    /// </summary>
    public struct Line
    {
        private double _a;

        private double _b;

        private double _c;

        public double CoefficientA => _a;

        public double CoefficientB => _b;

        public double CoefficientC => _c;

        /// <summary>
        /// Coefficients are normalized at once; if a and b are both near zero, no scaling happens
        /// and only the sign rule is applied.
        /// </summary>
        public Line(double a, double b, double c)
        {
            _a = a;
            _b = b;
            _c = c;
            Normalize();
        }

        /// <summary>
        /// (a, b) is a normal of the direction from point 1 to point 2, and c makes both points
        /// satisfy the equation. For example, (0,0)-(1,0) gives a=0, b=-1, c=0, which the sign rule
        /// turns into 0, 1, 0, that is y = 0.
        /// </summary>
        public Line(double x1, double y1, double x2, double y2)
        {
            _a = y2 - y1;
            _b = x1 - x2;
            _c = (0.0 - x1) * _a - y1 * _b;
            Normalize();
        }

        private void Normalize()
        {
            // The length is tested against Epsilon so that a degenerate (0, 0, c) line is not
            // divided by zero.
            double length = Math.Sqrt(Math.Pow(_a, 2.0) + Math.Pow(_b, 2.0));
            if (Math.Abs(length) > Epsilon)
            {
                _a /= length;
                _b /= length;
                _c /= length;
            }

            // Sign rule: make a positive; if a is about zero make b positive; if both are about
            // zero make c positive. Flipping all three signs keeps the same line.
            if (_a < -Epsilon || (Math.Abs(_a) < Epsilon && _b < -Epsilon) ||
                (Math.Abs(_a) < Epsilon && Math.Abs(_b) < Epsilon && _c < -Epsilon))
            {
                _a = 0.0 - _a;
                _b = 0.0 - _b;
                _c = 0.0 - _c;
            }
        }

        /// <summary>
        /// Direction angle from the slope -a/b, moved into [0, π). A line through (0,0) and (1,1)
        /// has a=0.707, b=-0.707, so atan(1) = π/4. If b is zero the ratio is infinite, Atan gives
        /// ±π/2, and both cases end at π/2.
        /// </summary>
        public double GetAngle()
        {
            double angle = Math.Atan(0.0 - CoefficientA / CoefficientB);
            if (angle < 0.0)
            {
                angle += Math.PI;
            }

            return angle;
        }

        /// <summary>
        /// The struct is passed by value, so Normalize acts on a copy and the caller's line is not
        /// changed.
        /// </summary>
        public static double DistanceToPoint(Line line, double x, double y)
        {
            line.Normalize();
            return Math.Abs(line._a * x + line._b * y + line._c);
        }

        /// <summary>
        /// Positive on the side that the normal (a, b) points to, negative on the other side, zero
        /// on the line.
        /// </summary>
        public static double SignedDistanceToPoint(Line line, double x, double y)
        {
            line.Normalize();
            return line._a * x + line._b * y + line._c;
        }

        /// <summary>
        /// Converts the angle to degrees and accepts angles near 0 or near 180. With a tolerance of
        /// 5, both 2° and 178° count as horizontal.
        /// </summary>
        public static bool IsNearlyHorizontal(Line line, double toleranceDegrees)
        {
            return line.GetAngle() / (Math.PI * 2.0) * 360.0 <= toleranceDegrees || line.GetAngle() / (Math.PI * 2.0) * 360.0 >= 180.0 - toleranceDegrees;
        }
    }

    /// <summary>
    /// Tolerance used by Line.Normalize for near-zero length and for the sign tests.
    /// </summary>
    public const double Epsilon = 1E-07;

    /// <summary>
    /// IsEmpty is true only when all four fields are zero; the product is taken in int arithmetic.
    /// </summary>
    public static int Area(Rectangle rectangle)
    {
        if (rectangle.IsEmpty)
        {
            return 0;
        }

        return rectangle.Width * rectangle.Height;
    }

    public static double Area(Rect rect)
    {
        return rect.Width * rect.Height;
    }

    /// <summary>
    /// Intersection area divided by union area. Two 2×2 squares offset by 1 overlap in 2, and the
    /// union is 4+4-2 = 6, giving 1/3. Disjoint rects return 0 early.
    /// </summary>
    public static double IntersectionOverUnion(Rect first, Rect second)
    {
        var rect = Rect.Intersect(first, second);
        if (rect == Rect.Empty)
        {
            return 0.0;
        }

        var rect_Area = RectArea(first);
        var rect2_Area = RectArea(second);
        var rect3_Area = RectArea(rect);
        return rect3_Area / (rect_Area + rect2_Area - rect3_Area);
    }

    /// <summary>
    /// Twice the overlap over the summed areas. For the same two offset squares this is 2·2/8 =
    /// 0.5, which is higher than the IoU of 1/3.
    /// </summary>
    public static double DiceCoefficient(Rect first, Rect second)
    {
        var rect = Rect.Intersect(first, second);
        if (rect == Rect.Empty)
        {
            return 0.0;
        }

        var rect_Area = RectArea(first);

        var rect2_Area = RectArea(second);
        var rect3_Area = RectArea(rect);
        return 2.0 * rect3_Area / (rect_Area + rect2_Area);
    }

    /// <summary>
    /// Overlap as a share of each rect, taking the larger share. A rect fully inside another gives
    /// 1 whatever the size of the outer one.
    /// </summary>
    public static double MaxOverlapRatio(Rect first, Rect second)
    {
        var rect = Rect.Intersect(first, second);
        if (rect.IsEmpty)
        {
            return 0.0;
        }

        var rect3_Area = RectArea(rect);
        var val = rect3_Area / RectArea(first);
        var val2 = rect3_Area / RectArea(second);
        return Math.Max(val, val2);
    }

    /// <summary>
    /// Scales about the centre and then clamps each side to [0,1], so a clipped result is no longer
    /// centred. For X=0.8, W=0.2 and scale 2, the width of 0.4 gives left 0.7 and right min(1, 1.1)
    /// = 1, so the width is 0.3.
    /// </summary>
    public static Rect ScaleAroundCenter(Rect rect, double widthScale, double heightScale)
    {
        var width = rect.Width * widthScale;
        var centerX = (rect.Right + rect.Left) / 2.0;
        var left = Math.Max(0.0, centerX - width / 2.0);
        var right = Math.Min(1.0, centerX + width / 2.0);
        var height = rect.Height * heightScale;
        var centerY = (rect.Bottom + rect.Top) / 2.0;
        var top = Math.Max(0.0, centerY - height / 2.0);
        var bottom = Math.Min(1.0, centerY + height / 2.0);
        return new Rect(left, top, right - left, bottom - top);
    }

    public static double RectArea(Rect rect)
    {
        return rect.Width * rect.Height;
    }

    /// <summary>
    /// Fits a line through the centroid. A ternary search over the direction angle in [0, π]
    /// compares the summed squared perpendicular distances. ys must have at least as many items as
    /// xs.
    /// </summary>
    private static Line FitLine(System.Collections.Generic.List<int> xs, System.Collections.Generic.List<int> ys, int maxIterations)
    {
        // These are sums for now; they are divided by the count only after the empty check, where
        // an empty list returns the all-zero line.
        double meanX = xs.ConvertAll<double>(x => x).Sum();
        double meanY = ys.ConvertAll<double>(y => y).Sum();
        if (xs.Count == 0)
        {
            return new Line(0.0, 0.0, 0.0);
        }

        meanX /= xs.Count;
        meanY /= ys.Count;
        double low = 0.0;
        double high = Math.PI;
        // Each step keeps two thirds of the interval. Going from π down to 1e-4 takes about 26
        // steps unless maxIterations stops it sooner.
        for (int i = 0; i < maxIterations && Math.Abs(low - high) > 0.0001; i++)
        {
            double angle1 = low + (high - low) / 3.0;
            double angle2 = high - (high - low) / 3.0;
            double error1 = SumOfSquaredDistances(new Line(meanX, meanY, meanX + Math.Cos(angle1), meanY + Math.Sin(angle1)), xs, ys);
            double error2 = SumOfSquaredDistances(new Line(meanX, meanY, meanX + Math.Cos(angle2), meanY + Math.Sin(angle2)), xs, ys);
            // A lower error at angle1 drops the upper third [angle2, high], otherwise the lower
            // third [low, angle1] is dropped.
            if (error1 < error2)
            {
                high = angle2;
            }
            else
            {
                low = angle1;
            }
        }

        // The direction used is cos/sin of the final lower bound, set from the centroid as the
        // line's first point.
        return new Line(meanX, meanY, meanX + Math.Cos(low), meanY + Math.Sin(low));
    }

    /// <summary>
    /// Each term is a squared perpendicular distance, because DistanceToPoint works on a normalized
    /// line.
    /// </summary>
    private static double SumOfSquaredDistances(Line line, System.Collections.Generic.List<int> xs, System.Collections.Generic.List<int> ys)
    {
        int count = xs.Count;
        double sum = 0.0;
        for (int i = 0; i < count; i++)
        {
            int x = xs[i];
            int y = ys[i];
            double distance = Line.DistanceToPoint(line, x, y);
            sum += distance * distance;
        }

        return sum;
    }

    /// <summary>
    /// Parametric test: t1 is the position along the first segment and t2 along the second, with
    /// the denominator being the cross product of their directions.
    /// </summary>
    public static bool SegmentsIntersect(Point start1, Point end1, Point start2, Point end2)
    {
        var x = start1.X;
        var x2 = end1.X;
        var y = start1.Y;
        var y2 = end1.Y;
        var x3 = start2.X;
        var x4 = end2.X;
        var y3 = start2.Y;
        var y4 = end2.Y;
        var denominator = (y4 - y3) * (x2 - x) - (x4 - x3) * (y2 - y);
        var numerator1 = (x4 - x3) * (y - y3) - (y4 - y3) * (x - x3);
        var numerator2 = (x2 - x) * (y - y3) - (y2 - y) * (x - x3);
        // double.Epsilon is the smallest positive double, so this catches only an exactly zero or
        // subnormal denominator, meaning parallel or degenerate segments, which count as not
        // intersecting.
        if (Math.Abs(denominator) < double.Epsilon)
        {
            return false;
        }

        var t1 = numerator1 / denominator;
        // The bounds are strict, so segments that only touch at an endpoint return false.
        if (t1 <= 0.0 || t1 >= 1.0)
        {
            return false;
        }

        var t2 = numerator2 / denominator;
        if (t2 <= 0.0 || t2 >= 1.0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rotates by angle radians about center with the standard rotation matrix. (1,0) turned by π/2
    /// around the origin becomes (0,1), which is counterclockwise when y points up.
    /// </summary>
    public static Point RotatePoint(Point point, double angle, Point center)
    {
        var dx = point.X - center.X;
        var dy = point.Y - center.Y;
        var rotatedX = dx * Math.Cos(angle) - dy * Math.Sin(angle);
        var rotatedY = dx * Math.Sin(angle) + dy * Math.Cos(angle);
        return new Point(center.X + rotatedX, center.Y + rotatedY);
    }

    /// <summary>
    /// Tolerance is checked per axis with strict comparisons, which makes a square box rather than
    /// a circle.
    /// </summary>
    private static bool AreClose(Point first, Point second, double tolerance)
    {
        return Math.Abs(first.X - second.X) < tolerance && Math.Abs(first.Y - second.Y) < tolerance;
    }

    private static double DotProduct(Vector first, Vector second)
    {
        return first.X * second.X + first.Y * second.Y;
    }

    /// <summary>
    /// The cross product is zero for parallel vectors; the tolerance is absolute, not scaled by
    /// vector length.
    /// </summary>
    private static bool AreCollinear(Vector first, Vector second, double tolerance)
    {
        return Math.Abs(Vector.CrossProduct(first, second)) < tolerance;
    }

    /// <summary>
    /// Returns a point shared by both segments or null, with a 1e-05 slack so touching endpoints
    /// count. The parallel and degenerate cases return an endpoint instead of a computed point.
    /// </summary>
    private static Point? SegmentIntersection(Point start1, Point end1, Point start2, Point end2)
    {
        var denominator = (end2.Y - start2.Y) * (end1.X - start1.X) - (end2.X - start2.X) * (end1.Y - start1.Y);
        // Parallel or zero-length segments: a unique parameter cannot be computed, so the code
        // tests whether an endpoint of one lies on the other.
        if (Math.Abs(denominator) < 1E-05)
        {
            var firstIsPoint = AreClose(start1, end1, 1E-05);
            var secondIsPoint = AreClose(start2, end2, 1E-05);
            if (firstIsPoint && secondIsPoint)
            {
                if (!AreClose(start1, start2, 1E-05))
                {
                    return null;
                }

                return start1;
            }

            // Two real segments: first check that start1 lies on the second segment's line. The
            // dot tests then return the first endpoint found between the other segment's ends, in
            // the order start2, end2, start1, end1.
            if (!firstIsPoint && !secondIsPoint)
            {
                if (!AreCollinear(start2 - start1, end2 - start2, 1E-05))
                {
                    return null;
                }

                // start2 lies between start1 and end1 when both vectors point the same way. For
                // (0,0)-(4,0) and (2,0)-(6,0), (2,0)·(2,0) = 4 > 0, so (2,0) is returned.
                if (DotProduct(start2 - start1, end1 - start2) > -1E-05)
                {
                    return start2;
                }

                if (DotProduct(end2 - start1, end1 - end2) > -1E-05)
                {
                    return end2;
                }

                if (DotProduct(start1 - start2, end2 - start1) > -1E-05)
                {
                    return start1;
                }

                if (DotProduct(end1 - start2, end2 - end1) > -1E-05)
                {
                    return end1;
                }

                return null;
            }

            // Only the first segment is a point: it counts if it is on the second segment's line
            // and between start2 and end2.
            if (firstIsPoint)
            {
                if (!AreCollinear(start1 - start2, end2 - start1, 1E-05) || !(DotProduct(start1 - start2, end2 - start1) > -1E-05))
                {
                    return null;
                }

                return start1;
            }

            // Only the second segment is a point: the same test, checked against the first
            // segment.
            if (!AreCollinear(start2 - start1, end1 - start2, 1E-05) || !(DotProduct(start2 - start1, end1 - start2) > -1E-05))
            {
                return null;
            }

            return start2;
        }

        var t1 = ((end2.X - start2.X) * (start1.Y - start2.Y) - (end2.Y - start2.Y) * (start1.X - start2.X)) / denominator;
        var t2 = ((end1.X - start1.X) * (start1.Y - start2.Y) - (end1.Y - start1.Y) * (start1.X - start2.X)) / denominator;
        // Both parameters must lie in [0,1] allowing the slack; the point is rebuilt from t1 along
        // the first segment.
        if (t1 > -1E-05 && t1 < 1.00001 && t2 > -1E-05 && t2 < 1.00001)
        {
            return new Point(start1.X + (end1.X - start1.X) * t1, start1.Y + (end1.Y - start1.Y) * t1);
        }

        return null;
    }

    /// <summary>
    /// Edges are corner1→2→3→4→1, so the corners must be given in order around the shape. The
    /// result is the hit on the first edge in that order, not necessarily the hit nearest
    /// segmentStart.
    /// </summary>
    public static Point? RectangleSegmentIntersection(Point corner1, Point corner2, Point corner3, Point corner4, Point segmentStart, Point segmentEnd)
    {
        var point = SegmentIntersection(segmentStart, segmentEnd, corner1, corner2);
        if (point.HasValue)
        {
            return point;
        }

        point = SegmentIntersection(segmentStart, segmentEnd, corner2, corner3);
        if (point.HasValue)
        {
            return point;
        }

        point = SegmentIntersection(segmentStart, segmentEnd, corner3, corner4);
        if (point.HasValue)
        {
            return point;
        }

        point = SegmentIntersection(segmentStart, segmentEnd, corner4, corner1);
        if (point.HasValue)
        {
            return point;
        }

        return null;
    }

    /// <summary>
    /// GDI+ fill test; a GraphicsPath uses the Alternate (even-odd) fill mode unless set otherwise.
    /// The using block disposes the path.
    /// </summary>
    public static bool IsPointInPolygon(PointF point, System.Collections.Generic.IEnumerable<PointF> polygon)
    {
        using (var graphicsPath = new GraphicsPath())
        {
            graphicsPath.AddPolygon(polygon.Select((PointF p) => new PointF(p.X, p.Y)).ToArray());
            return graphicsPath.IsVisible(new PointF(point.X, point.Y));
        }
    }

    /// <summary>
    /// Checks the polygon and returns its axis-aligned bounds. It throws for null, for fewer than 3
    /// points, for any coordinate outside [0,1], and for zero area.
    /// </summary>
    public static Rect PolygonBoundingBox(System.Collections.Generic.IReadOnlyList<Point> polygonPoints)
    {
        if (polygonPoints == null)
        {
            throw new ArgumentNullException("polygonPoints");
        }

        var count = polygonPoints.Count;
        if (count < 3)
        {
            throw new ArgumentOutOfRangeException("polygonPoints", $"Polygon should have at least 3 points but given {polygonPoints.Count}");
        }

        // Start values of min 1 and max 0 are safe because every accepted point lies in [0,1].
        var minY = 1.0;
        var minX = 1.0;
        var maxY = 0.0;
        var maxX = 0.0;
        var area = 0.0;
        for (int i = 0; i < count; i++)
        {
            var point = polygonPoints[i];
            if (point.X >= 0.0 && point.Y >= 0.0 && point.X <= 1.0 && point.Y <= 1.0)
            {
                if (point.Y < minY)
                {
                    minY = point.Y;
                }

                if (point.Y > maxY)
                {
                    maxY = point.Y;
                }

                if (point.X < minX)
                {
                    minX = point.X;
                }

                if (point.X > maxX)
                {
                    maxX = point.X;
                }

                // Shoelace term. It wraps to point 0 after the last point. For (0.1,0.1),
                // (0.5,0.1), (0.1,0.4) the terms add up to 0.12, giving an area of 0.06.
                var next = polygonPoints[(i + 1) % count];
                area += point.X * next.Y - point.Y * next.X;

                continue;
            }

            throw new ArgumentOutOfRangeException("polygonPoints", $"Point coordinates should lie in range [0;1] but given {point.X:0.00},{point.Y:0.00}");
        }

        area /= 2.0;
        // The sign depends on winding, so the absolute value is tested. Collinear points give zero
        // and are rejected.
        if (Math.Abs(area) <= double.Epsilon)
        {
            throw new ArgumentOutOfRangeException("polygonPoints", "Area of the polygon should be greater than 0");
        }

        var height = maxY - minY;
        var width = maxX - minX;
        return new Rect(minX, minY, width, height);
    }

    /// <summary>
    /// Clips the caller's rect in place to the unit square.
    /// </summary>
    public static void ClampToUnitRect(ref Rect rect)
    {
        if (rect.X < 0.0)
        {
            // Width is reduced before X is reset, because the overhang is read from the old X.
            // X=-0.2, W=0.5 becomes X=0, W=0.3. A rect lying wholly left of 0 gets a negative
            // width, which Rect's setter rejects by throwing.
            rect.Width += rect.X;
            rect.X = 0.0;
        }

        // Uses X after the left clamp: X=0.8, W=0.5 has Right 1.3, so W becomes 0.2.
        if (rect.Right > 1.0)
        {
            rect.Width = 1.0 - rect.X;
        }

        if (rect.Y < 0.0)
        {
            rect.Height += rect.Y;
            rect.Y = 0.0;
        }

        if (rect.Bottom > 1.0)
        {
            rect.Height = 1.0 - rect.Y;
        }
    }
}
