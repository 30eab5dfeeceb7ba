/*
 * Supplies geometry helpers and the parameter object for line-based optical flow.
 * OpticalFlowProcessParams holds a line's endpoints, a human size, two flags and a sensitivity. It
 * recomputes its vector count whenever a point or the size is set. GeometryHelpers supplies the
 * distance, midpoint, angle and size measures that this count and the flow code rely on.
 */
using System;
using System.Windows;
using Gardalor.Analysis.TrackerNS;
using PeopleCounting.Server.OpticalFlow.Logic;

public static partial class GeometryHelpers
{
    /// <summary>
    /// Reduces a size to one number; any other MeasureType falls back to the mean. For example, 3 ×
    /// 4 gives 3, 4, 3.5 and 5.
    /// </summary>
    public static double SizeMeasure(Size z, MeasureType mt)
    {
        double height = z.Height;
        double width = z.Width;
        switch (mt)
        {
            case MeasureType.Min:
                return Math.Min(height, width);
            case MeasureType.Max:
                return Math.Max(height, width);
            case MeasureType.Average:
                return (height + width) / 2.0;
            case MeasureType.Euclid:
                return Math.Sqrt(Math.Pow(height, 2) + Math.Pow(width, 2));
            default:
                return (height + width) / 2.0;
        }
    }

    /// <summary>
    /// Both ends are included; e.g. (0,0) to (10,20) with count 3 gives (0,0), (5,10), (10,20).
    /// </summary>
    public static Point[] InterpolatePoints(Point start, Point end, int count)
    {
        Point[] points = new Point[count];
        double stepX = (end.X - start.X) / (count - 1);
        double stepY = (end.Y - start.Y) / (count - 1);
        for (int i = 0; i < count; i++)
        {
            points[i].X = start.X + stepX * i;
            points[i].Y = start.Y + stepY * i;
        }
        return points;
    }

    /// <summary>
    /// Euclidean distance; the overloads differ only in point type, e.g. (0,0) to (3,4) is 5.
    /// </summary>
    public static double Calc(Point p1, Point p2)
    {
        var distance = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        return distance;
    }

    public static double Calc(WinPoint p1, WinPoint p2)
    {
        return Math.Sqrt(Math.Pow((double)(p1.X - p2.X), 2) + Math.Pow((double)(p1.Y - p2.Y), 2));
    }

    public static double Calc(ShortPoint p1, ShortPoint p2)
    {
        return Math.Sqrt(Math.Pow((double)(p1.X - p2.X), 2) + Math.Pow((double)(p1.Y - p2.Y), 2));
    }

    public static double Calc(int x1, int y1, int x2, int y2)
    {
        return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
    }

    public static WinPoint Avg(WinPoint p1, WinPoint p2)
    {
        return new WinPoint() { X = (p1.X + p2.X) / 2.0f, Y = (p1.Y + p2.Y) / 2.0f };
    }

    /// <summary>
    /// Sums as int before halving, so short inputs cannot overflow, and integer division truncates
    /// toward zero: 3 and 4 give 3, while -3 and -4 give -3.
    /// </summary>
    public static ShortPoint MidpointShort(ShortPoint p1, ShortPoint p2)
    {
        return new ShortPoint() { X = (short)((p1.X + p2.X) / 2), Y = (short)((p1.Y + p2.Y) / 2) };
    }

    /// <summary>
    /// Positive when v2 turns counterclockwise from v1 in a y-up frame; with a unit v1 it is v2's
    /// component perpendicular to v1.
    /// </summary>
    public static double CrossProduct(DirectionVector v1, DirectionVector v2)
    {
        double result = v1.X * v2.Y - v1.Y * v2.X;
        return result;
    }

    /// <summary>
    /// Each value is a vector's component across the line, not along it. For example, the line
    /// (0,0)-(10,0) and vector (2,3) give 3. The direction runs from linePoints[0] to
    /// linePoints[vectors.Length − 1], so linePoints needs at least as many entries as vectors.
    /// </summary>
    public static double[] ProjectOnLine(DirectionVector[] vectors, Point[] linePoints)
    {
        int count = vectors.Length;
        double[] projections = new double[count];
        DirectionVector lineDirection = DirectionBetween(linePoints[0], linePoints[count - 1]);
        for (int i = 0; i < count; i++)
        {
            projections[i] = CrossProduct(lineDirection, vectors[i]);
        }
        return projections;
    }

    /// <summary>
    /// Unit vector from p1 to p2, e.g. (0,0) to (3,4) gives (0.6, 0.8).
    /// </summary>
    public static DirectionVector DirectionBetween(Point p1, Point p2)
    {
        double length = Calc(p1, p2);
        return new DirectionVector() { X = (p2.X - p1.X) / length, Y = (p2.Y - p1.Y) / length };
    }

    /// <summary>
    /// Shifts the segment sideways along its direction turned 90°, then interpolates. For example,
    /// (0,0)-(10,0) with offset 2 becomes (0,2)-(10,2); a negative offset shifts it the other way.
    /// </summary>
    public static Point[] OffsetParallelLine(Point p1, Point p2, int count, double offset)
    {
        double length = Calc(p1, p2);
        double offsetX = (p1.Y - p2.Y) * offset / length;
        double offsetY = (p2.X - p1.X) * offset / length;
        Point start = new Point(p1.X + offsetX, p1.Y + offsetY);
        Point end = new Point(p2.X + offsetX, p2.Y + offsetY);
        return InterpolatePoints(start, end, count);
    }

    public static double ToRadians(double degrees)
    {
        return degrees * Math.PI / 180.0;
    }

    public static double ToDegrees(double radians)
    {
        return radians / Math.PI * 180.0;
    }

    /// <summary>
    /// Scales relative differences to pixel extents: Δ0.5 on each axis in a 640 × 480 frame gives
    /// 320 &gt; 240, so true. Equal extents give false.
    /// </summary>
    public static bool IsHorizontalDominant(Point p1, Point p2, int width, int height)
    {
        double horizontal = Math.Abs(p1.X - p2.X) * width;
        double vertical = Math.Abs(p1.Y - p2.Y) * height;
        return horizontal > vertical;
    }
}

public class DirectionVector
{
    public double X;
    public double Y;
}

public class OpticalFlowProcessParams : IEquatable<OpticalFlowProcessParams>
{
    protected System.Windows.Point StartPointValue;
    protected System.Windows.Point EndPointValue;
    protected System.Windows.Size HumanSizeValue;
    protected bool DirectionValue;
    protected bool FullFrameFlag;
    protected Gardalor.Analysis.TrackerNS.OpticalFlowSensitivity _sensitivity;
    /// <summary>
    /// Cached vector count. Only the StartPoint, EndPoint and HumanSize setters refresh it.
    /// </summary>
    protected int _dimension;

    public System.Windows.Point StartPoint
    {
        get { return StartPointValue; }
        set { StartPointValue = value; _dimension = CalcDimensionNormalized(100); }
    }

    public System.Windows.Point EndPoint
    {
        get { return EndPointValue; }
        set { EndPointValue = value; _dimension = CalcDimensionNormalized(100); }
    }
    public System.Windows.Size HumanSize
    {
        // Returns the stored size after FlowConstants.InflateSize. The vector count uses the
        // stored value, while equality compares this inflated one.
        get { return FlowConstants.InflateSize(HumanSizeValue); }
        set { HumanSizeValue = value; _dimension = CalcDimensionNormalized(100); }
    }

    public bool Direction
    {
        get { return DirectionValue; }
        set { DirectionValue = value; }
    }

    public bool FullFrameProcessing
    {
        get { return FullFrameFlag; }
        set { FullFrameFlag = value; }
    }

    public Gardalor.Analysis.TrackerNS.OpticalFlowSensitivity Sensitivity
    {
        get { return _sensitivity; }
        set { _sensitivity = value; }
    }
    public int VectorCount
    {
        get { return _dimension; }
    }

    /// <summary>
    /// Eight vectors per smallest human side along the line, clamped to [range/3, range], which is
    /// 33 to 100 for 100. With min side 0.125, distance 1 gives 64, distance 2 gives 128 clamped to
    /// 100, and distance 0.25 gives 16 raised to 33.
    /// </summary>
    private int CalcDimensionNormalized(int dimensionRange)
    {
        double minLength = GeometryHelpers.SizeMeasure(HumanSizeValue, MeasureType.Min);
        var distance = GeometryHelpers.Calc(StartPointValue, EndPointValue);
        var dimension = (int)(8.0 * distance / minLength);
        return System.Math.Max(dimensionRange / 3, System.Math.Min(dimensionRange, dimension));
    }

    /// <summary>
    /// _dimension is computed once here from the stored points and size.
    /// </summary>
    public OpticalFlowProcessParams(Point p1, Point p2, Size humanSizeRel, bool direction, bool processFullFrame, OpticalFlowSensitivity sensitivity)
    {
        StartPointValue = p1;
        EndPointValue = p2;
        HumanSizeValue = humanSizeRel;
        DirectionValue = direction;
        FullFrameFlag = processFullFrame;
        _dimension = CalcDimensionNormalized(100);
        _sensitivity = sensitivity;
    }

    /// <summary>
    /// Same checks as IsEquivalentTo, reached only through an IEquatable reference; _dimension is
    /// not compared.
    /// </summary>
    bool IEquatable<OpticalFlowProcessParams>.Equals(OpticalFlowProcessParams other)
    {
        if (other == null)
            return false;
        if (this.StartPoint != other.StartPoint)
            return false;
        if (this.EndPoint != other.EndPoint)
            return false;
        if (this.Direction != other.Direction)
            return false;
        if (this.HumanSize != other.HumanSize)
            return false;
        if (this.FullFrameProcessing != other.FullFrameProcessing)
            return false;
        if (this.Sensitivity != other.Sensitivity)
            return false;
        return true;
    }


    /// <summary>
    /// Compares every set field by value, with HumanSize in its inflated form; null gives false.
    /// </summary>
    public bool IsEquivalentTo(OpticalFlowProcessParams z)
    {
        if (z == null)
            return false;
        if (this.StartPoint != z.StartPoint)
            return false;
        if (this.EndPoint != z.EndPoint)
            return false;
        if (this.Direction != z.Direction)
            return false;
        if (this.HumanSize != z.HumanSize)
            return false;
        if (this.FullFrameProcessing != z.FullFrameProcessing)
            return false;
        if (this.Sensitivity != z.Sensitivity)
            return false;
        return true;
    }

}

/// <summary>
/// Immutable; the attributes hide the backing fields from the debugger, so only the properties
/// show.
/// </summary>
public class ImageDimensions
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly int _width;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    readonly int _height;

    public int Width => _width;

    public int Height => _height;

    public ImageDimensions(int width, int height)
    {
        _width = width;
        _height = height;
    }
}
