using System.Collections.Generic;
using System.Linq;
using System.Windows;

/// <summary>
/// The bounding box of a zone's polygon (points in 0..1 of the frame): the smallest rectangle holding every point.
/// </summary>
internal static class PolygonBoundsHelper
{
    public static Rect GetBoundingBox(IEnumerable<Point> points)
    {
        var list = points.ToList();
        if (list.Count == 0)
            return Rect.Empty;
        return new Rect(new Point(list.Min(p => p.X), list.Min(p => p.Y)), new Point(list.Max(p => p.X), list.Max(p => p.Y)));
    }
}
