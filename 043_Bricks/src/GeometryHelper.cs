/*
 * Returns 0 when segments p1-p2 and p3-p4 miss, found by a bounding-box rejection and then a check
 * that each segment's endpoints lie on opposite sides of, or on, the other's line; touching counts
 * as a hit.
 */
using Gardalor;
using System.Windows;


public static class GeometryHelper
{
    static bool AreBoundsDisjoint(Point p1, Point p2, Point p3, Point p4)
    {
        Rect rc = new Rect(p1, p2);
        Rect ec = new Rect(p3, p4);
        return !rc.IntersectsWith(ec);
    }


    static bool StraddlesLine(Point p1, Point p2, Point p3, Point p4)
    {
        Vector v1 = p3 - p1;
        Vector v2 = p4 - p1;
        Vector v = p2 - p1;
        double m1 = Vector.CrossProduct(v1, v);
        double m2 = Vector.CrossProduct(v2, v);
        return m1 * m2 <= 0;
    }


    public static int CheckSegmentIntersection(Point p1, Point p2, Point p3, Point p4)
    {
        if (AreBoundsDisjoint(p1, p2, p3, p4))
        {
            return 0;
        }

        if (!StraddlesLine(p1, p2, p3, p4) || !StraddlesLine(p3, p4, p1, p2))
        {
            return 0;
        }

        Vector v1 = p2 - p1;
        Vector v2 = p4 - p3;
        // The sign of the second direction against the first; parallel or collinear overlap gives
        // 1.
        return (Vector.CrossProduct(v1, v2) >= 0) ? 1 : -1;
    }
}
