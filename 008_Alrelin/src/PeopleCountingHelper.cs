using System;
using System.Linq;

using System.Windows;
using Alrelin.ZalraRo.OpticalFlow.Logic;

/// <summary>
/// Helpers shared by the counting code: sizes, sample points along the counting line, offsets and
/// distances.
/// </summary>
public static class GeometryUtils
{
    /// <summary>
    /// Измерить размер в соответствии с параметром
    /// </summary>
    /// <param name="rect">Размер</param>
    /// <param name="measureType">Параметр измерения</param>
    /// <returns>Измеренное значение</returns>
    public static double GetSize(Size rect, MeasureType measureType)
    {
        // Any MeasureType not listed falls back to Average, the same as MeasureType.Average.
        double h = rect.Height, w = rect.Width;
        switch (measureType)
        {
            case MeasureType.Min: return Math.Min(h, w);
            case MeasureType.Max: return Math.Max(h, w);
            case MeasureType.Average: return (h + w) / 2.0;
            // Euclid is the diagonal of the box, e.g. 3 by 4 gives 5.
            case MeasureType.Euclid: return Math.Sqrt(Math.Pow(h, 2) + Math.Pow(w, 2));
            default: return (h + w) / 2.0;
        }
    }

    /// <summary>
    /// Разбить линию на точки
    /// </summary>
    /// <param name="first">Начало линии</param>
    /// <param name="second">Конец линии</param>
    /// <param name="pixelSpace">Количество точек</param>
    /// <returns>Множество точек</returns>
    public static Point[] InterpolatePoints(Point first, Point second, int pixelSpace)
    {
        // pixelSpace should be at least 2: the step divides by pixelSpace - 1, and 1 gives a
        // single NaN point. Zero gives an empty array; a negative value throws here.
        Point[] line = new Point[pixelSpace];
        // Both ends are included, e.g. (0,0) to (10,0) with 3 points gives 0, 5 and 10.
        double lx = (second.X - first.X) / (pixelSpace - 1), ly = (second.Y - first.Y) / (pixelSpace - 1);
        for (int i = 0; i < pixelSpace; i++)
        {
            line[i].X = (double)(first.X + lx * i);
            line[i].Y = (double)(first.Y + ly * i);
        }
        return line;
    }

    /// <summary>
    /// Вычислить расстояние между двумя точками
    /// </summary>
    /// <param name="p1">Первая точка</param>
    /// <param name="p2">Вторая точка</param>
    /// <returns>Значение расстояния</returns>
    public static double Distance(Point p1, Point p2)
    {
        var distance = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        return distance;
    }

    /// <summary>
    /// Вычислить расстояние между двумя точками
    /// </summary>
    /// <param name="p1">Первая точка</param>
    /// <param name="p2">Вторая точка</param>
    /// <returns>Значение расстояния</returns>
    public static double Distance(FloatPoint p1, FloatPoint p2)
    {
        return Math.Sqrt(Math.Pow((double)(p1.X - p2.X), 2) + Math.Pow((double)(p1.Y - p2.Y), 2));
    }

    /// <summary>
    /// Вычислить расстояние между двумя точками
    /// </summary>
    /// <param name="p1">Первая точка</param>
    /// <param name="p2">Вторая точка</param>
    /// <returns>Значение расстояния</returns>
    public static double Distance(ProjectedPoint p1, ProjectedPoint p2)
    {
        return Math.Sqrt(Math.Pow((double)(p1.X - p2.X), 2) + Math.Pow((double)(p1.Y - p2.Y), 2));
    }

    /// <summary>
    /// Вычислить расстояние между двумя точками
    /// </summary>
    /// <param name="x1">Координата X первой точки</param>
    /// <param name="y1">Координата Y первой точки</param>
    /// <param name="x2">Координата X второй точки</param>
    /// <param name="y2">Координата Y второй точки</param>
    /// <returns>Значение расстояния</returns>
    public static double Distance(int x1, int y1, int x2, int y2)
    {
        return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
    }

    /// <summary>
    /// Получить среднее по координатам
    /// </summary>
    /// <param name="p1">Первая точка</param>
    /// <param name="p2">Вторая точка</param>
    /// <returns>Средняя точка</returns>
    public static FloatPoint Midpoint(FloatPoint p1, FloatPoint p2)
    {
        // Plain float average, so the result may fall between pixels.
        return new FloatPoint() { X = (p1.X + p2.X) / 2f, Y = (p1.Y + p2.Y) / 2f };
    }

    /// <summary>
    /// Получить среднее по координатам
    /// </summary>
    /// <param name="p1">Первая точка</param>
    /// <param name="p2">Вторая точка</param>
    /// <returns>Средняя точка</returns>
    public static ProjectedPoint Midpoint(ProjectedPoint p1, ProjectedPoint p2)
    {
        // Integer division truncates toward zero, e.g. 3 and 4 give 3. The result is cast back to
        // short.
        return new ProjectedPoint() { X = (short)((p1.X + p2.X) / 2), Y = (short)((p1.Y + p2.Y) / 2) };
    }

    /// <summary>
    /// Получить векторное произведение двух векторов
    /// </summary>
    /// <param name="a">Первый вектор</param>
    /// <param name="b">Второй вектор</param>
    /// <returns>Значение векторного произведения</returns>
    public static double CrossProduct(Vector2 a, Vector2 b)
    {
        // This is the z part of the 2D cross product, not a cosine. With a unit vector a it is the
        // signed perpendicular length of b, positive on one side of a and negative on the other.
        var cos = a.X * b.Y - a.Y * b.X;
        return cos;
    }

    /// <summary>
    /// Получить расстояния до линии между точкой и множеством проекций точек линии на вектор
    /// </summary>
    /// <param name="points">Проекции точек, которые строят отрезок</param>
    /// <param name="line">Множество точек</param>
    /// <returns>Множество расстояний от проекций точек каждая до прямой</returns>
    public static double[] GetMultiDistance(Vector2[] points, System.Windows.Point[] line)
    {
        int count = points.Length;
        double[] distances = new double[count];
        // The direction runs from line[0] to line[points.Length - 1], so line needs at least as
        // many entries as points.
        Vector2 nise = UnitDirection(line[0], line[count - 1]);
        for (int i = 0; i < count; i++)
        {
                // Because nise has length 1, each value is the signed distance of that vector from
                // the line direction.
                distances[i] = CrossProduct(nise, points[i]);
        }
        return distances;
    }

    /// <summary>
    /// Построить вектор с длиной = 1
    /// </summary>
    /// <param name="a">Начало вектора</param>
    /// <param name="b">Конец вектора</param>
    /// <returns>Вектор длины = 1</returns>
    public static Vector2 UnitDirection(System.Windows.Point a, System.Windows.Point b)
    {
        // If a and b coincide the length is 0 and both parts become NaN.
        var lenght = GeometryUtils.Distance(a, b);
        return new Vector2()
        {
            X = (b.X - a.X) / lenght,
            Y = (b.Y - a.Y) / lenght
        };
    }

    /// <summary>
    /// Получить ортогональные к АВ точки равномерно разбившие C2 по всем точкам
    /// AB || CD
    /// </summary>
    /// <param name="a">Начало прямой 1</param>
    /// <param name="b">Конец прямой 1</param>
    /// <param name="count">Количество нужных точек</param>
    /// <param name="distanceBetween">Расстояние между прямыми</param>
    /// <returns>Множество нужных точек</returns>
    public static Point[] OffsetPoints(Point a, Point b, int count, double distanceBetween)
    {
        var distance = Distance(a, b);
        // (v1, v2) is AB turned a quarter turn and scaled to distanceBetween. For example,
        // a=(0,0), b=(10,0) and distanceBetween 2 give (0,2), so C=(0,2) and D=(10,2).
        var v1 = (a.Y - b.Y) * distanceBetween / distance;
        var v2 = (b.X - a.X) * distanceBetween / distance;
        Point c = new Point(a.X + v1, a.Y + v2);
        Point d = new Point(b.X + v1, b.Y + v2);
        // The offset line is sampled with the same InterpolatePoints rule, so count should be at
        // least 2.
        return InterpolatePoints(c, d, count);
    }

    /// <summary>
    /// Перевести градусы в радианы
    /// </summary>
    /// <param name="angle">угол в градусах</param>
    /// <returns>Угол в радианах</returns>
    public static double ToRadians(double angle)
    {
        return angle * Math.PI / 180;
    }

    /// <summary>
    /// Перевести радианы в градусы
    /// </summary>
    /// <param name="angle">угол в радианах</param>
    /// <returns>Угол в градусах</returns>
    public static double ToDegrees(double angle)
    {
        return angle / Math.PI * 180;
    }

    /// <summary>
    /// Расстояние больше по X или по Y
    /// </summary>
    /// <param name="p1">Точка 1</param>
    /// <param name="p2">Точка 2</param>
    /// <returns>Булевый ответ</returns>
    public static bool IsWidthBigger(System.Windows.Point p1, System.Windows.Point p2, int w, int h)
    {
        // The point deltas are scaled by frame width and height, so the points are in relative
        // units. For example, deltas 0.1 and 0.1 in a 1920 by 1080 frame give 192 against 108.
        double deltaX = Math.Abs(p1.X - p2.X) * w;
        double deltaY = Math.Abs(p1.Y - p2.Y) * h;
        // A tie returns false.
        return deltaX > deltaY ? true : false;
    }
}

public class Vector2
{
    public double X;
    public double Y;
}
