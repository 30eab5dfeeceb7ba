using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ShelfFullness.Common;

/// <summary>
/// Класс с некоторыми методами проверок корректности полигонов.
/// </summary>
class ZoneGeometryChecker
{
    /// <summary>
    /// Пороговое значение для минимального размера полигона.
    /// </summary>
    private const double MinImageDimension = 70;

    /// <summary>
    /// Пороговое значение для минимальной площади полигона.
    /// </summary>
    private const double MinImageArea = 70 * 70;

    /// <summary>
    /// Метод, проверяющий, отсутствует ли изображение пустой полочки.
    /// </summary>
    public bool IsEmptyShelfImageMissing(ShelfZone shelf)
    {
        return shelf.EmptyShelfImage == null;
    }

    /// <summary>
    /// Метод, проверяющий, соответствует ли изображение требуемому минимальному размеру.
    /// </summary>
    public bool IsTooSmall(ShelfZone shelf)
    {
        Size sizeOfValidRectangle = GetSizeOfValidRectangle(shelf);
        bool widthIsSmall = sizeOfValidRectangle.Width < MinImageDimension;
        bool heightIsSmall = sizeOfValidRectangle.Height < MinImageDimension;
        // Points are normalized to 0..1, so the area is scaled by width times height; e.g. 0.01 on
        // a 1920x1080 image gives 20736 pixels.
        bool areaIsSmall = GetAreaOfContour(shelf.Contour.Points.ToList()) * shelf.SourceImageSize.Width * shelf.SourceImageSize.Height < MinImageArea;
        return widthIsSmall || heightIsSmall || areaIsSmall;
    }

    /// <summary>
    /// Метод, проверяющий, не слишком ли различаются по величине стороны полигона.
    /// </summary>
    public bool HasInvalidSideRatio(ShelfZone shelf)
    {
        // Scaled to pixels first so the ratio reflects real side lengths on a non-square image.
        List<Point> points = shelf.Contour.Points.Select(t => new Point(t.X * shelf.SourceImageSize.Width, t.Y * shelf.SourceImageSize.Height)).ToList();
        var sideLengths = new List<double>();
        for (int i = 0; i < points.Count - 1; i++)
        {
            double length = Point.Subtract(points[i + 1], points[i]).Length;
            sideLengths.Add(length);
        }

        // Closing side from the last point back to the first.
        double lastLength = Point.Subtract(points[points.Count - 1], points[0]).Length;
        sideLengths.Add(lastLength);
        // Fails when the longest side exceeds five times the shortest; a zero-length side makes
        // the ratio infinite and fails too.
        return sideLengths.Max() / sideLengths.Min() > 5;
    }

    /// <summary>
    /// Метод, вычисляющий в пикселях размер описанного вокруг полигона прямоугольника.
    /// </summary>
    private Size GetSizeOfValidRectangle(ShelfZone shelf)
    {
        Rect rectOfEnclosedCircle = PolygonBoundsHelper.GetBoundingBox(shelf.Contour.Points);
        // Casting truncates, so 69.9 pixels becomes 69 and counts as too small.
        int sourceImageWidth = (int)(rectOfEnclosedCircle.Width * shelf.SourceImageSize.Width);
        int sourceImageHeigth = (int)(rectOfEnclosedCircle.Height * shelf.SourceImageSize.Height);
        return new Size(sourceImageWidth, sourceImageHeigth);
    }

    /// <summary>
    /// Метод, вычисляющий площадь полигона.
    /// </summary>
    private double GetAreaOfContour(List<Point> points)
    {
        if (points.Count == 0)
        {
            return 0;
        }

        Point previous = points.First();
        Point first = previous;
        double area = 0;
        for (int i = 1; i < points.Count; i++)
        {
            Point current = points[i];
            // Shoelace formula; the absolute value at the end makes the result independent of
            // point order direction.
            area += current.X * previous.Y - previous.X * current.Y;
            previous = current;
        }
        area += first.X * previous.Y - previous.X * first.Y;
        return Math.Abs(area / 2);
    }
}
