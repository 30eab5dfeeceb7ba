/*
 * Static geometry helpers for track analysis. One tests whether a blob's move between two
 * positions crosses a configured line segment, and another makes a strict point-in-rectangle test.
 * The others give a vector angle in degrees, the short difference between two angles, and which
 * side of a vector a point lies on. They share no state.
 */
using System;
using System.Drawing;
using System.Linq;
using Gardalor.Analysis.TrackerNS;

public abstract class GeometryHelper
{
    private const double HalfTurnGgrad = 180.0;
    private const double RadToGgrad = 180 / Math.PI;
    private const double MagicNegativeSpeed = -1000.0;
    private const double ArctanRangeCheckingGgrad = 180.0;
    private const double AngleRangeCheckingGgrad = 360.0;

    public static bool IsLinesCross(ref Blob b1, ref Blob b2, LineCrossParams rq)
    {
        ushort cb1 = Math.Min(b1.x, b2.x);
        ushort cb2 = Math.Max(b1.x, b2.x);
        ushort cb3 = Math.Min(b1.y, b2.y);
        ushort cb4 = Math.Max(b1.y, b2.y);

        // Quick reject: the pair's bounding box must overlap the line's box,
        // otherwise the exact test below is skipped.
        if (!((uint) cb2 >= rq.Left && (uint) cb1 <= rq.Right && (uint) cb4 >= rq.Top && (uint) cb3 <= rq.Bottom))
            return false;

        ushort blobStartX = b1.x;
        ushort blobEndX = b2.x;
        ushort lineStartX, lineEndX;
        ushort blobStartY = b1.y;
        ushort blobEndY = b2.y;

        lineStartX = (ushort) rq.StartX;
        lineEndX = (ushort) rq.EndX;
        ushort lineStartY = (ushort) rq.StartY;
        ushort lineEndY = (ushort) rq.EndY;

        // Parametric intersection of segment b1→b2 with the line: s is the position along the blob
        // segment and t along the line, and both in [0,1] means they meet, endpoints included. For
        // example, blob (10,10)→(20,20) and line (10,20)→(20,10) give denom −200 and both
        // numerators −100, so s = t = 0.5.
        double denom = (lineEndY - lineStartY) * (blobEndX - blobStartX) - (lineEndX - lineStartX) * (blobEndY - blobStartY);
        double numLine = (lineEndX - lineStartX) * (blobStartY - lineStartY) - (lineEndY - lineStartY) * (blobStartX - lineStartX);
        double numBlob = (blobEndX - blobStartX) * (blobStartY - lineStartY) - (blobEndY - blobStartY) * (blobStartX - lineStartX);

        //отрезки паралллельны
        if (denom == 0)
        {
            // A zero denominator means the segments are parallel; both numerators being zero means
            // they are collinear, which counts as a crossing.
            if (numLine == 0 && numBlob == 0)
                return true;
            else
                return false;
        }
        else
        {
            double s = numLine / denom;
            double t = numBlob / denom;

            if (0 <= s && s <= 1 && 0 <= t && t <= 1)
                return true;
            else
                return false;
        }
    }

    public static bool IsObjectInRect(ref Point p1, ref Point p2, ref Blob obj)
    {
        ushort rect_left = (ushort) Math.Min(p1.X, p2.X);
        ushort rect_right = (ushort) Math.Max(p1.X, p2.X);
        ushort rect_top = (ushort) Math.Min(p1.Y, p2.Y);
        ushort rect_bottom = (ushort) Math.Max(p1.Y, p2.Y);
        // The comparisons are strict, so a point on the rectangle's edge is outside.
        return (rect_left < obj.x) && (obj.x < rect_right) && (rect_top < obj.y) && (obj.y < rect_bottom);
    }

    //Вычисление угла вектора (x,y), градусы [0,360) 
    public static double GetVectorAngle(long x, long y)
    {
        double alength = x * x + y * y;
        // A zero vector has no direction and yields −1000 instead of an angle.
        if (alength == 0)
            return MagicNegativeSpeed;
        double length = Math.Sqrt(alength);
        double sin = y / length;
        double x1 = x;
        double a = Math.Asin(sin);
        // Asin gives a in [−90°, 90°], and the signs of x and y pick a, 180°−a or 360°+a; for
        // example, (−1,−1) gives a = −45° and so 225°.
        if (sin >= 0)
        {
            if (x1 >= 0)
            {
                //0 - 90
                return a*RadToGgrad; //a
            }
            else
            {
                //90-180
                return ((Math.PI) - a)*RadToGgrad;
            }
        }
        else
        {
            if (x1 >= 0)
            {
                //270-360
                return ((Math.PI * 2) + a) * RadToGgrad;
            } 
            else
            {
                //180-270
                return ((Math.PI)-a) * RadToGgrad;
            }
        }
    }

    public static double GetAngleDifference(double angle1, double angle2)
    {
        double diff = Math.Abs(angle1 - angle2);

        // A gap over 180° is measured the short way by shifting the larger angle down by 360°:
        // 350° and 10° become −10° and 10°, giving 20°.
        if (diff > ArctanRangeCheckingGgrad)
        {
            if (angle1 > ArctanRangeCheckingGgrad)
            {
                angle1 -= AngleRangeCheckingGgrad;
                diff = angle2 - angle1;
            }
            else
            {
                angle2 -= AngleRangeCheckingGgrad;
                diff = angle1 - angle2;
            }
        }

        return diff;
    }

    // проверка ориентации: конец_вектора-начало_вектора-произвольная_точка.
    public static bool IsOnRightSide(int o_x, int o_y, int p_x, int p_y)
    {
        // This is the negated cross product, so true means o_x·p_y − o_y·p_x is positive, and
        // collinear points return false. For example, o=(1,0), p=(0,1) gives −1, so true.
        double sign = o_y * p_x - p_y * o_x;
        return sign < 0;
    }
}
