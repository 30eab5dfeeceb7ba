/*
 * Holds the settings of a counting line for optical-flow tracking and works out how many samples
 * to place along it. FlowTrackerSettings keeps the line's endpoints, a relative human size and
 * flags, and recomputes SampleCount whenever the endpoints or the human size change.
 * GridParameters carries grid width, height and a fixed spacing of 8. LineGridParameters adds the
 * line geometry and applies the same sample rule, bounded by a quality value. processOF is the
 * abstract step that turns settings, two images and a background image into an array of values.
 */
using System;
using System.Linq;
using System.Windows;
using Gardalor.Analysis.TrackerNS;
using Alrelin.ZalraRo.OpticalFlow.Logic;

public class FlowTrackerSettings : IEquatable<FlowTrackerSettings>
{
    protected Point startPoint, endPoint;
    protected Size humanSize;
    protected bool direction;
    protected bool _full;
    protected OpticalFlowSensitivity _sensitivity;
    protected int sampleCount;

    public Point StartPoint
    {
        get => startPoint;
        set
        {
            startPoint = value;
            // SampleCount has no setter, so it is refreshed in each setter that affects it.
            // Direction, ProcessFullFrame and Sensitivity do not change it.
            sampleCount = GetMarkerSize(100);
        }
    }
    public Point EndPoint
    {
        get => endPoint;
        set
        {
            endPoint = value;
            sampleCount = GetMarkerSize(100);
        }
    }
    public Size HumanSize
    {
        // The getter returns the value after NormalizeSize. GetMarkerSize and the constructor read
        // the raw stored humanSize instead.
        get => OpticalFlowOptionsFactory.NormalizeSize(humanSize);
        set
        {
            humanSize = value;
            sampleCount = GetMarkerSize(100);
        }
    }
    public bool Direction
    {
        get => direction;
        set => direction = value;
    }
    public bool ProcessFullFrame
    {
        get => _full;
        set => _full = value;
    }
    public OpticalFlowSensitivity Sensitivity
    {
        get => _sensitivity;
        set => _sensitivity = value;
    }
    public int SampleCount
    {
        get => sampleCount;
    }

    /// <summary>
    /// Scales the line length by 8 over the smaller side of the human size, then clamps the result
    /// to [max/3, max] using integer division. With max 100, a length of 0.5 and a minimum side of
    /// 0.1 give 40. A length of 0.1 gives 8, which is raised to 33.
    /// </summary>
    private int GetMarkerSize(int max)
    {
        double minSize = GeometryUtils.GetSize(humanSize, MeasureType.Min);
        double distance = GeometryUtils.Distance(startPoint, endPoint);
        int markerSize = (int)((8.0 * distance) / minSize);
        return Math.Max(max / 3, Math.Min(max, markerSize));
    }
    public FlowTrackerSettings(Point p1, Point p2, Size humanSizeRel, bool direction, bool processFullFrame, OpticalFlowSensitivity sensitivity)
    {
        startPoint = p1;
        endPoint = p2;
        humanSize = humanSizeRel;
        this.direction = direction;
        _full = processFullFrame;
        sampleCount = GetMarkerSize(100);
        _sensitivity = sensitivity;
    }

    /// <summary>
    /// This explicit implementation is reached only through the IEquatable interface. Compare runs
    /// the same six checks as a public method. HumanSize is compared through its getter, so two raw
    /// sizes that normalize to the same value count as equal.
    /// </summary>
    bool IEquatable<FlowTrackerSettings>.Equals(FlowTrackerSettings other)
    {
        if (other == null)
        {
            return false;
        }
        if (this.StartPoint != other.StartPoint)
            return false;
        if (this.EndPoint != other.EndPoint)
            return false;
        if (this.Direction != other.Direction)
            return false;
        if (this.HumanSize != other.HumanSize)
            return false;
        if (this.ProcessFullFrame != other.ProcessFullFrame)
            return false;
        if (this.Sensitivity != other.Sensitivity)
            return false;
        return true;
    }

    /// <summary>
    /// Черновой вариант сравнения задачи на подсчет
    /// </summary>
    /// <param name="a">Другая задача на подсчет</param>
    /// <returns>true - задачи совпадают</returns>
    public bool Compare(FlowTrackerSettings a)
    {
        if (a == null)
        {
            return false;
        }
        if (this.StartPoint != a.StartPoint)
            return false;
        if (this.EndPoint != a.EndPoint)
            return false;
        if (this.Direction != a.Direction)
            return false;
        if (this.HumanSize != a.HumanSize)
            return false;
        if (this.ProcessFullFrame != a.ProcessFullFrame)
            return false;
        if (this.Sensitivity != a.Sensitivity)
            return false;
        return true;
    }
}

/// <summary>
/// Derived classes supply sampleCount. In the base class it stays 0, and spacing is always 8.
/// </summary>
public abstract class GridParameters
{
    protected readonly int graySampleWidth;
    protected readonly int gridHeight;
    protected int sampleCount;
    protected int spacing;
    public int GridWidth
    {
        get => graySampleWidth;
    }
    public int GridHeight
    {
        get => gridHeight;
    }
    public int SampleCount
    {
        get => sampleCount;
    }
    public int Spacing
    {
        get => spacing;
    }
    protected GridParameters(int width, int height)
    {
        graySampleWidth = width;
        gridHeight = height;
        spacing = 8;
    }
}

/// <summary>
/// Adds nothing to the base, so its SampleCount stays 0.
/// </summary>
public class SimpleGridParameters : GridParameters
{
    public SimpleGridParameters(int width, int height)
        : base(width, height)
    {
    }
}

public class LineGridParameters : GridParameters
{
    private readonly Point _A, _B;
    private readonly Size _s;
    private readonly bool _isDirection;
    private Size resSize;
    private readonly double humanSize;
    private readonly double minLocalMeasure; // Наименьший линейный размер
    public Point StartPoint
    {
        get => _A;
    }
    public Point EndPoint
    {
        get => _B;
    }
    public Size HumanSize
    {
        get => _s;
    }
    public bool Direction
    {
        get => _isDirection;
    }
    /// <summary>
    /// These hiding properties read the same fields as the base ones, so the result is the same
    /// whatever the static type.
    /// </summary>
    public new int GridWidth
    {
        get => graySampleWidth;
    }
    public new int GridHeight
    {
        get => gridHeight;
    }
    public new int SampleCount
    {
        get => sampleCount;
    }
    public new int Spacing
    {
        get => spacing;
    }
    public Size FrameSize
    {
        get => resSize;
    }
    public double HumanSizePx
    {
        get => humanSize;
    }
    public double MinDimension
    {
        get => minLocalMeasure;
    }

    /// <summary>
    /// Same rule as in FlowTrackerSettings, with quality as the upper bound. For quality 60 the
    /// count lies between 20 and 60.
    /// </summary>
    private int GetMarkerSize(int max)
    {
        double minSize = GeometryUtils.GetSize(_s, MeasureType.Min);
        double distance = GeometryUtils.Distance(_A, _B);
        int markerSize = (int)((8.0 * distance) / minSize);
        return Math.Max(max / 3, Math.Min(max, markerSize));
    }

    public LineGridParameters(Point pointA, Point pointB, Size humanSizeRel, bool direction,
            int quality, int width, int height, double humanSizePx)
                : base(width, height)
    {
        _A = pointA; _B = pointB;
        _s = humanSizeRel;
        _isDirection = direction;
        humanSize = humanSizePx;
        // MinDimension is the smaller side of the relative human size, as in GetMarkerSize.
        minLocalMeasure = GeometryUtils.GetSize(humanSizeRel, MeasureType.Min);
        resSize = _s;
        // Runs after _A, _B and _s are assigned, because GetMarkerSize reads all three.
        sampleCount = GetMarkerSize(quality);
    }
}

public abstract class processOF
{
    /// <summary>
    /// The caller passes two frames and a background image together with the line settings, and the
    /// implementation returns one array of doubles.
    /// </summary>
    public abstract double[] Track(FlowTrackerSettings task, Gardalor.ImageData img1, Gardalor.ImageData img2, Gardalor.Analysis.BackgroundImage bgimg);
}
