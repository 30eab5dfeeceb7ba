/*
 * Motion-tracking helpers: vector arithmetic on tracked points, a projective point mapping,
 * range-checked probabilities held in a tree of nodes tied to MotionTrack targets, and direction
 * wrappers that keep a normalized vector and a discrete direction type in step. Lists of
 * TrackedPosition feed EndSegmentVectors, which measures the first and last step of a path.
 * ProbabilityTreeNode passes every assigned value through ProbabilityValidator. DirectionBase and
 * its two subclasses convert between vectors and enum types through DirectionMath, and re-derive
 * the type whenever the vector is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.Analysis.Probability;

public class TrajectoryVectors
{
    /// <summary>
    /// Returns the displacement from p1 to p2, so the result points toward p2; WPF Point
    /// subtraction yields a Vector.
    /// </summary>
    public static Vector VectorBetween(Point p1, Point p2)
    {
        return p2 - p1;
    }

    /// <summary>
    /// Gives the first and last displacement of a path. For (0,0),(1,1),(3,1), start is (1,1) and
    /// end is (2,0); with exactly two points both outputs are the same vector.
    /// </summary>
    public static void EndSegmentVectors(List<TrackedPosition> pointInfos, out Vector start, out Vector end)
    {
        // A null list is handled like an empty one; with fewer than two points no displacement
        // exists, so both outputs fall back to UnitX.
        int pointCount = pointInfos == null ? 0 : pointInfos.Count;
        if (pointCount == 0 || pointCount == 1)
        {
            start = end = UnitX;
            return;
        }

        start = VectorBetween(pointInfos[0].Position, pointInfos[1].Position);

        end = VectorBetween(pointInfos[pointInfos.Count - 2].Position, pointInfos[pointInfos.Count - 1].Position);
    }

    /// <summary>
    /// Fallback direction for paths too short to measure; Vector is a struct, so each output
    /// receives a copy and changing an output leaves this field untouched.
    /// </summary>
    public static Vector UnitX = new Vector(1, 0);
}

public partial class HomographyTransform
{
    const int dim = 4;
    const int sizeMatrix = 9;

    private readonly double[,] _matrix = new double[3, 3];
    private readonly Point[] _pnts1;
    private readonly Point[] _pnts2;

    public HomographyTransform(Point[] psrc, Point[] pdst)
    {
        _pnts1 = psrc;
        _pnts2 = pdst;
        CalculateMatrix();
    }

    /// <summary>
    /// Applies the 3x3 matrix in homogeneous coordinates and divides by the third row, mapping (x,
    /// y) to (xr/div, yr/div); it relies on _matrix as prepared by the CalculateMatrix call in the
    /// constructor. When div is zero, double division yields infinity or NaN rather than throwing.
    /// </summary>
    public Point Transform(Point pnt)
    {
        double div = _matrix[2, 0] * pnt.X + _matrix[2, 1] * pnt.Y + _matrix[2, 2];
        double xr = _matrix[0, 0] * pnt.X + _matrix[0, 1] * pnt.Y + _matrix[0, 2];
        double yr = _matrix[1, 0] * pnt.X + _matrix[1, 1] * pnt.Y + _matrix[1, 2];

        double x = xr / div;
        double y = yr / div;

        return new Point(x, y);
    }
}

public static class ModelConstants
{
    public static readonly double DefaultWeight = 1 / 10.0;                                   
    public static readonly float speedVectorPartOfFootprintSize = 1 / 5.0f;
    public static readonly float TimeStep = 1 / 30f;
}

public class TrackedPosition
{
    private MotionObject target;
    
    private DateTime t;
    private Point position;

    public MotionObject Target
    {
        get { return target; }
    }
    public DateTime Time
    {
        get { return t; }
    }
    public Point Position
    {
        get { return position; }
    }

    public TrackedPosition(MotionObject target, DateTime t, Point p)
    {
        this.target = target;
        this.t = t;
        this.position = p;
    }
}

public static class ProbabilityValidator
{
    static void InDoIt(float val)
    {
        throw new Exception(String.Format("Невероятное значение вероятности - {0:F3}", val));
    }

    /// <summary>
    /// Throws for any value below 0 or above 1; both ends are accepted, and NaN passes because
    /// every comparison with NaN is false.
    /// </summary>
    public static void ValidateProbability(float val)
    {
        if (val < 0 || val > 1 )
            InDoIt(val);
    }
}

/// <summary>
/// Node tied to a MotionTrack, holding a probability and a likelihood that are range-checked on
/// every assignment; each node knows its parent, and AddChild is the only member here that creates
/// children.
/// </summary>
public class ProbabilityTreeNode
{
    protected ProbabilityTreeNode parent;
    protected MotionTrack target;
    protected float probability;
    protected float _pc;
    protected List<ProbabilityTreeNode> consequenceList;

    public ProbabilityTreeNode Parent
    {
        get { return parent; }
    }

    public MotionTrack Target
    {
        get { return target; }
    }

    public float Probability
    {
        get { return probability; }
        set 
        {
            ProbabilityValidator.ValidateProbability(value);
            probability = value; 
        }
    }

    public float Likelihood
    {
        get { return _pc; }
        set 
        { 
            ProbabilityValidator.ValidateProbability(value);
            _pc = value; 
        }
    }

    /// <summary>
    /// Null until the first AddChild call, then a read-only view over the live child list, so
    /// children added later show through an existing view.
    /// </summary>
    public ReadOnlyCollection<ProbabilityTreeNode> Children
    {
        get 
        {
            if (consequenceList == null)
                return null;

            return consequenceList.AsReadOnly(); 
        }
    }

    /// <summary>
    /// Builds the child with this node as parent, which keeps the parent link and the child list
    /// consistent; the list is allocated on first use.
    /// </summary>
    public ProbabilityTreeNode AddChild(MotionTrack target)
    {
        if (consequenceList == null)
            consequenceList = new List<ProbabilityTreeNode>();

        var cons = new ProbabilityTreeNode(this, target);

        consequenceList.Add(cons);

        return cons;
    }

    public ProbabilityTreeNode(ProbabilityTreeNode parent, MotionTrack target)
    {
        this.parent = parent;
        this.target = target;
    }
}

/// <summary>
/// Holds the top node of a tree, created with a null parent; its Parent property returns that top
/// node itself.
/// </summary>
public class ProbabilityRootNode
{
    protected ProbabilityTreeNode parent;

    public ProbabilityTreeNode Parent
    {
        get { return parent; }
    }

    public ProbabilityRootNode( MotionTrack target)
    {
        parent = new ProbabilityTreeNode(null, target);
    }
}

/// <summary>
/// Keeps a direction vector that is normalized on every assignment, then lets the subclass
/// recompute its discrete descriptor from it.
/// </summary>
public abstract class DirectionBase
{
    protected Vector direction;

    protected abstract void UpdateDescriptor();

    public Vector Direction
    {
        get { return direction; }
        // Normalizing before UpdateDescriptor means subclasses always classify a unit-length
        // vector. The vector constructor runs this setter, so the override executes before the
        // subclass constructor body.
        set
        {
            direction = value;
            direction.Normalize();

            UpdateDescriptor();
        }
    }

    protected DirectionBase() {}

    protected DirectionBase(Vector dir)
    {
        Direction = dir;
    }

}

/// <summary>
/// Pairs a vector with a CameraDirectionType: setting the vector classifies it into a type, and
/// setting the type replaces the vector with that type's axis vector.
/// </summary>
public class CameraDirection : DirectionBase
{
    private CameraDirectionType _dtype;

    public CameraDirectionType Type
    {
        get { return _dtype; }
        // Writes the field directly instead of going through Direction, so UpdateDescriptor does
        // not run and the chosen type is kept as given rather than re-derived from the vector.
        set
        {
            _dtype = value;
            direction = CameraDirectionToVector(_dtype);
        }
    }

    public CameraDirection(CameraDirectionType dtype)
    {
        Type = dtype;
    }

    public CameraDirection(Vector dir) : base(dir) {}

    protected override void UpdateDescriptor()
    {
        _dtype = VectorToCameraDirection(direction);
    }

    /// <summary>
    /// The enum value is the index DirectionMath picks from the vector's angle, and
    /// CameraDirectionToVector sends that same index back through GetAxisVector.
    /// </summary>
    public static CameraDirectionType VectorToCameraDirection(Vector dir)
    {
        return (CameraDirectionType)DirectionMath.GetUnitVectorIndexDependsOnAngle(dir);
    }

    public static Vector CameraDirectionToVector(CameraDirectionType dtype)
    {
        return DirectionMath.GetAxisVector((int)dtype);
    }
}

/// <summary>
/// Same vector-to-type pairing as CameraDirection but with PlanDirectionType, plus comparisons
/// between two types through their axis vectors.
/// </summary>
public class PlanDirection : DirectionBase
{
    private PlanDirectionType _dtype;

    public PlanDirectionType Type
    {
        get { return _dtype; }
        set
        {
            _dtype = value;
            direction = PlanDirectionToVector(_dtype);
        }
    }

    public static PlanDirectionType VectorToPlanDirection(Vector dir)
    {
        return (PlanDirectionType) DirectionMath.GetUnitVectorIndexDependsOnAngle(dir);
    }

    public static Vector PlanDirectionToVector(PlanDirectionType dtype)
    {
        return DirectionMath.GetAxisVector((int)dtype);
    }

    public PlanDirection(PlanDirectionType dtype)
    {
        Type = dtype;
    }

    public PlanDirection(Vector dir) : base(dir) { }

    protected override void UpdateDescriptor()
    {
        _dtype = VectorToPlanDirection(direction);
    }

    /// <summary>
    /// Vector.Multiply with two vectors returns their dot product, here of the two types' axis
    /// vectors.
    /// </summary>
    public static double ComputeDotProduct(PlanDirectionType a, PlanDirectionType b)
    {
         var ad = PlanDirectionToVector(a);
         var bd = PlanDirectionToVector(b);

        return Vector.Multiply(ad, bd);
    }

    /// <summary>
    /// True only when the dot product is exactly zero; CompareTo makes an exact comparison with no
    /// tolerance for rounding.
    /// </summary>
    public static bool AreVectorsRegularAndEqual(PlanDirectionType a, PlanDirectionType b)
    {
        if (ComputeDotProduct(a, b).CompareTo(0) == 0)
            return true;
        else
            return false;
    }

    /// <summary>
    /// True only when the dot product is exactly -1, again compared without tolerance.
    /// </summary>
    public static bool AreOppositeDirections(PlanDirectionType a, PlanDirectionType b)
    {
        if (ComputeDotProduct(a, b).CompareTo(-1) == 0)
            return true;
        else
            return false;
    }
}
