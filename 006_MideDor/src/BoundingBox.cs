/*
 * Stores one box's edges as given and derives its width and height, each rounded to two decimals.
 */
using System;

public class BoundingBox
{
    /// <summary>
    /// Shared by every instance and never set by the constructor.
    /// </summary>
    public static double MinX;
    public static double MaxX;
    public static double MinY;
    public static double MaxY;
    public readonly double X1;
    public readonly double X2;
    public readonly double Y1;
    public readonly double Y2;
    public readonly double Width;
    public readonly double Height;
    public BoundingBox(double xMin, double xMax, double yMin, double yMax)
    {
        X1 = xMin;
        X2 = xMax;
        Y1 = yMin;
        Y2 = yMax;
        Width = Math.Round(xMax - xMin, 2);
        Height = Math.Round(yMax - yMin, 2);
    }
}
