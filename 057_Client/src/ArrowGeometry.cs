using System;
using System.Windows;

/// <summary>
/// The arrow the 3D counting overlay draws across its counting line: from the line's middle, square to the line, with two
/// head strokes at the given angle. The overlay draws the strokes from the tip (l) to the tail (k) and to the head's ends (m, n).
/// </summary>
internal static class ArrowGeometry
{
    /// <summary>The arrow's length as a share of the smaller side of the drawing region.</summary>
    private const double LengthShare = 0.08;

    /// <summary>The head strokes' length as a share of the arrow's length.</summary>
    private const double HeadShare = 0.4;

    /// <summary>
    /// k: the tail (the line's middle), l: the tip, m and n: the ends of the head strokes, o and p: the line's ends.
    /// </summary>
    public static void GetArrowPoints(double headAngle, Size size, Point first, Point second,
        ref Point k, ref Point l, ref Point m, ref Point n, ref Point o, ref Point p)
    {
        var along = second - first;
        if (along.Length > 0)
            along.Normalize();
        var normal = new Vector(along.Y, -along.X);
        var length = Math.Min(size.Width, size.Height) * LengthShare;

        o = first;
        p = second;
        k = new Point((first.X + second.X) / 2, (first.Y + second.Y) / 2);
        l = k + normal * length;
        var back = -normal * (length * HeadShare);
        m = l + Rotate(back, headAngle);
        n = l + Rotate(back, -headAngle);
    }

    private static Vector Rotate(Vector v, double angle)
    {
        var cos = Math.Cos(angle);
        var sin = Math.Sin(angle);
        return new Vector(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
    }
}
