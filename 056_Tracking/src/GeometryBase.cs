using System;
using System.Linq;
using System.Drawing;
using Gardalor;
using Gardalor.Analysis.TrackerNS;

/// <summary>
/// Содержит полезные функции
/// </summary>
public abstract class GeometryBase
{
    // развернутый угол
    private const double StraightAngle = 180;
    // коэф. для правила пересчета углов в градусы
    private const double RadiansToDegrees = (180 / Math.PI);
    // значение на случай, когда углом в треугольнике является нулевой
    private const double ZeroVectorAngle = -1000;

    // половина оборота при перерасчете углов
    private const double HalfTurn = 180;
    // полный оборот при перерасчете углов
    private const double FullTurn = 360;
    /// <summary>
    /// Tests whether the segment from b1 to b2 crosses the line segment of rq, with a cheap
    /// bounding-box rejection first.
    /// </summary>
    public static bool IsLinesCross(
        ref Blob b1,
        ref Blob b2,
        LineRegion rq)
    {
        ushort firstObjectMinX = Math.Min(b1.x, b2.x);
        ushort firstObjectMaxX = Math.Max(b1.x, b2.x);
        ushort firstObjectMinY = Math.Min(b1.y, b2.y);
        ushort firstObjectMaxY = Math.Max(b1.y, b2.y);

        // Strict comparisons: a movement that only touches the region's box on its edge counts as
        // no crossing.
        if (!(firstObjectMinX < rq.MaxX && firstObjectMaxX > rq.MinX &&
            firstObjectMinY < rq.MaxY && firstObjectMaxY > rq.MinY))
        {
            return false;
        }

        ushort l0x1;
        ushort l0x2;
        ushort l0y1;
        ushort l0y2;
        ushort l1x1;
        ushort l1x2;
        ushort l1y1;
        ushort l1y2;

        l0x1 = b1.x;
        l0x2 = b2.x;
        l0y1 = b1.y;
        l0y2 = b2.y;
        // Region coordinates are cast to ushort, so negative or larger values wrap around and
        // distort the test.
        l1x1 = (ushort)rq.X1;
        l1x2 = (ushort)rq.X2;
        l1y1 = (ushort)rq.Y1;
        l1y2 = (ushort)rq.Y2;

        // Differences of ushort values are computed as int, so negative deltas keep their sign
        // before the result becomes double.
        double denom = ((l1y2 - l1y1) * (l0x2 - l0x1) - (l1x2 - l1x1) * (l0y2 - l0y1));
        double ua = ((l1x2 - l1x1) * (l0y1 - l1y1) - (l1y2 - l1y1) * (l0x1 - l1x1));
        double ub = ((l0x2 - l0x1) * (l0y1 - l1y1) - (l0y2 - l0y1) * (l0x1 - l1x1));
        // Parallel segments: they count as crossing only when also collinear (both numerators
        // zero), without checking that they overlap.
        if (denom == 0.0)
        {
            if (ua == 0 && ub == 0)
            {
                return true;
            }
            return false;
        }

        ua /= denom;
        ub /= denom;
        // Both parameters in [0,1] means the intersection lies on both segments, endpoints
        // included.
        if (0 <= ua && ua <= 1 && 0 <= ub && ub <= 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Определяет, лежит ли объект в прямоугольнике.
    /// </summary>
    /// <param name="p1">Первая точка прямоугольника.</param>
    /// <param name="p2">Вторая точка прямоугольника.</param>
    /// <param name="obj">Объект для проверки.</param>
    /// <returns>Объект в прямоугольнике.</returns>
    public static bool IsObjectInRect(ref Point p1, ref Point p2, ref Blob obj)
    {
        // Corners may be given in any order; the object's point must lie strictly inside, so a
        // point on the border is outside.
        ushort firstObjectMinX = (ushort)Math.Min(p1.X, p2.X);
        ushort firstObjectMaxX = (ushort)Math.Max(p1.X, p2.X);
        ushort firstObjectMinY = (ushort)Math.Min(p1.Y, p2.Y);
        ushort firstObjectMaxY = (ushort)Math.Max(p1.Y, p2.Y);
        return (firstObjectMinX < obj.x) && (obj.x < firstObjectMaxX) &&
        (firstObjectMinY < obj.y) && (obj.y < firstObjectMaxY);
    }

    #region Search_Target

    /// <summary>
    /// Returns the vector's direction in degrees, or ZeroVectorAngle (-1000) for a zero vector,
    /// which callers must check before comparing angles.
    /// </summary>
    public static double GetVectorAngle(long x, long y)
    {
        long lhsquare = (x * x) + (y * y);
        if (lhsquare == 0)
            return ZeroVectorAngle;
        // вычисляем гипотенузу
        double h = Math.Sqrt(lhsquare);
        // вычисляем синус угла
        double sinA = (y / h);
        // apcsin возвращает угол в пределах -Pi/2 ..+Pi/2, а мы хотим получить угол в пределах 0..2*Pi
        // преобразуем его в угол в пределах 0..2*Pi
        double x1 = x;
        // вычисляем арксинус
        double ar = Math.Asin(sinA);
        // Quadrant mapping from the arcsine, e.g. (1,1) gives 45, (0,-1) gives 270, (-1,1) gives
        // 135 and (-1,0) gives 180.
        if (sinA >= 0)
        {
            if (x1 >= 0)
            {
                return ar * RadiansToDegrees;
            }
            return ((Math.PI - ar) * RadiansToDegrees);
        }
        if (x1 >= 0)
        {
            return (((2 * Math.PI) + ar) * RadiansToDegrees);
        }
        return ((Math.PI - ar) * RadiansToDegrees);
    }

    /// <summary>
    /// Вычисляет разницу между углами в градусах.
    /// </summary>
    public static double GetAngleDifference(double value1,
            double value2)
    {
        // For values in 0..360, a gap above 180 is measured the short way round, e.g. 350 and 10
        // give 20 instead of 340.
        double difference = Math.Abs(value1 - value2);
        if (difference > StraightAngle)
        {
            if (value1 > HalfTurn)
            {
                value1 -= FullTurn;
                difference = (value2 - value1);
            }
            else
            {
                value2 -= FullTurn;
                difference = (value1 - value2);
            }
        }
        return difference;
    }
    #endregion


    /// <summary>
    /// True when the 2D cross product y1*x2 - y2*x1 is negative, i.e. the second vector lies on one
    /// fixed side of the first.
    /// </summary>
    public static bool IsCrossNegative(int x1, int y1, int x2, int y2)
    {
        // The int products are computed before conversion to double, so large coordinates can
        // overflow.
        double cross =
            (y1 * x2 - y2 * x1);
        return cross < 0;
    }
}
