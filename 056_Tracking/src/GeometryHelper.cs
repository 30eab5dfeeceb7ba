using System.Drawing;
using Gardalor.Analysis.TrackerNS;

/// <summary>
/// Дополнительные методы для трекера.
/// </summary>
public abstract class TrackerGeometryHelper
{
    private const double MaxAngleDifference = 180.0;
    private const double RadiansToDegrees = 180.0 / System.Math.PI;

    private const double InvalidAngle = -1000; // Неправильное значение угла.

    private const double HalfCircle = 180.0;
    private const double FullCircle = 360.0;

    public static bool IsLinesCross(
        ref Blob     b1,
        ref Blob     b2,
        DetectionRequest rq)
    {
        // Bounding box of the movement segment; a cheap reject against the scaled rectangle before
        // the exact segment test.
        ushort b1minx = System.Math.Min(b1.x, b2.x);
        ushort b1maxx = System.Math.Max(b1.x, b2.x);
        ushort b1miny = System.Math.Min(b1.y, b2.y);
        ushort b1maxy = System.Math.Max(b1.y, b2.y);


        // Any side of the box outside the scaled bounds ends the test with false.
        if (!((b1minx < rq.ScaledRight &&
               b1maxx > rq.ScaledLeft &&
               b1miny < rq.ScaledBottom)) ||
            !(b1maxy > rq.ScaledTop))
            return false;

        ushort x1 = b1.x;
        ushort x2 = b2.x;
        ushort x3, x4;

        ushort y1 = b1.y;
        ushort y2 = b2.y;
        ushort y3, y4;

        // Удостоверимся в том, что масштаб одной и той же линии у всех трекеров:
        x3 = (ushort)rq.Left;
        x4 = (ushort)rq.Right;

        y3 = (ushort)rq.Top;
        y4 = (ushort)rq.Bottom;

        // d is the cross product of the two direction vectors; zero means the movement and the
        // line are parallel.
        double d = (y4 - y3)*(x2 - x1) - (x4 - x3)*(y2 - y1);
        // ta = da/d and tb = db/d are the positions of the crossing along each segment; both must
        // lie in [0, 1] for it to fall inside both.
        double da = (x4 - x3)*(y1 - y3) - (y4 - y3)*(x1 - x3);
        double db = (x2 - x1)*(y1 - y3) - (y2 - y1)*(x1 - x3);

        // Collinear segments count as crossing even when they do not overlap, because only da and
        // db are checked.
        if (d == 0)
        {
            if (da == 0 && db == 0)
                return true; // коллинеарны, возможно совпадающие

            return false; // параллельны и неравны
        }
        else
        {
            double ta = da/d;
            double tb = db/d;
            if (0 <= ta && ta <= 1 && 0 <= tb && tb <= 1)
                return true; // имеет точку пересечения

            return false; // не пересекутся
        }
    }


    /// <summary>
    /// Пересекаются ли объект и прямоугольник.
    /// </summary>
    /// <param name="p1">Первая точка прямоугольника.</param>
    /// <param name="p2">Вторая точка прямоугольника.</param>
    /// <param name="obj">Объект.</param>
    /// <returns>Пересекаются ли объект и прямоугольник.</returns>
    public static bool IsObjectInRect(ref Point p1, ref Point p2, ref Blob obj)
    {
        // The rectangle corners may come in any order; min/max normalises them. The test is
        // strict, so a blob exactly on an edge is outside.
        ushort loX = (ushort) System.Math.Min(p1.X, p2.X);
        ushort hiX = (ushort) System.Math.Max(p1.X, p2.X);

        ushort loY = (ushort) System.Math.Min(p1.Y, p2.Y);
        ushort hiY = (ushort) System.Math.Max(p1.Y, p2.Y);

        return ((loX < obj.x) && (obj.x < hiX) &&
                (loY < obj.y) && (obj.y < hiY));
    }

    /// <summary>
    /// Нахождение арктангенса в градусах.
    /// </summary>
    /// <param name="x">удлинение по горизонтали.</param>
    /// <param name="y">удлинение по вертикали.</param>
    public static double ComputeAngleDegrees(long x, long y)
    {
        // Zero vector has no direction, so InvalidAngle (-1000) is returned; callers must check
        // for it before comparing angles.
        long ss = x*x + y*y;
        if (ss == 0)
            return InvalidAngle;

        double s = System.Math.Sqrt(ss);
        double sinF = y/s;
        double xD = x;

        // Asin yields -90..90; the branches below map it by quadrant using the sign of x. Example:
        // x=0, y=1 gives 90; x=1, y=0 gives 0.
        double Angle = System.Math.Asin(sinF);
        if (sinF >= 0)
        {
            if (xD >= 0)
            {
                return Angle*RadiansToDegrees;
            }
            else // xD < 0
            {
                return (System.Math.PI - Angle)*RadiansToDegrees;
            }
        }
        else // sinF < 0
        {
            if (xD >= 0)
            {
                return (2.0*System.Math.PI + Angle)*RadiansToDegrees;
            }
            else // xD < 0
            {
                return (System.Math.PI - Angle)*RadiansToDegrees;
            }
        }
    }

    /// <summary>
    /// Найти разницу между двумя углами.
    /// </summary>
    /// <param name="ang1">Первый угол</param>
    /// <param name="ang2">Второй угол</param>
    /// <returns>Разница между углами</returns>
    public static double AngleDifference(double ang1, double ang2)
    {
        // Difference wraps over 360 so it never exceeds 180. Example: 350 and 10 give |340| > 180,
        // ang1 becomes -10, and the result is 20.
        double diff = System.Math.Abs(ang1 - ang2);
        if (diff > MaxAngleDifference)
        {
            if (ang1 > HalfCircle)
            {
                ang1 -= FullCircle;
                diff = ang2 - ang1;
            }
            else
            {
                ang2 -= FullCircle;
                diff = ang1 - ang2;
            }
        }
        return diff;
    }

    /// <summary>
    /// Вычисляет векторное произведение вектора [с точкой началом в (x1, y1) и концом в (x2, y2)] и вектора
    /// [с началом в (x1, y1) и концом в (x3, y3)].
    /// Если произведение положительно, то минимальный угол, на который нужно поворачивать первый вектор, 
    /// чтобы его направление совпало с направлением второго вектора, идёт против часовой стрелки, считая что ось
    /// X направлена горизонтально вправо, а ось Y - вертикально вниз (в привычном для компьютерных изображений
    /// направлении).
    /// Если произведение отрицательно - то по часовой.
    /// </summary>
    /// <param name="x1">Координаты первой точки - начала этих двух векторов</param>
    /// <param name="y1">Координаты первой точки - начала этих двух векторов</param>
    /// <param name="x2">Координаты второй точки - конца первого вектора</param>
    /// <param name="y2">Координаты второй точки - конца первого вектора</param>
    /// <returns>Если произведение положительно, то минимальный угол, на который нужно поворачивать первый вектор, 
    /// чтобы его направление совпало с направлением второго вектора, идёт против часовой стрелки, считая что ось
    /// X направлена горизонтально вправо, а ось Y - вертикально вниз (в привычном для компьютерных изображений
    /// направлении).
    /// Если произведение отрицательно - то по часовой.</returns>
    public static bool IsLeftOfLine(
        int x1,
        int y1,
        int x2,
        int y2)
    {
        // сначала вычислим <первый вектор, повёрнутый на 90 градусов против часовой стрелки>*<второй вектор>
        // это равно (-(y2-y1))*(x3-x1)+(x2-x1)*(y3-y1) (координаты вектора преобразуются в декартовы)
        // но можно вычислять, не используя x3, y3:
        double x = y1*x2 - y2*x1; // = (0 - (y2-y1))*x1 + (x2-x1)*0
        return x < 0; // = -((-(y2-y1))*(x3-x1)+(x2-x1)*(y3-y1))
    }
}
