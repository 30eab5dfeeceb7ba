using System.Collections.Generic;
using System.Windows;

/// <summary>
/// The bounding box of a zone's polygon (points in 0..1 of the frame): the smallest rectangle holding every point.
/// </summary>
internal static class PolygonBoundsHelper
{
    public static Rect GetBoundingBox(IEnumerable<Point> points)
    {
        var bounds = Rect.Empty;
        foreach (var point in points)
            bounds.Union(point);
        return bounds;
    }
}
