/*
 * Models axis-aligned rectangles as lists of border edges and cuts those edges wherever two
 * rectangles overlap. EdgeRectangle builds four indexed sides. ShareBorderWith intersects two
 * rectangles, marks the sides that both lie on along the overlap, then calls SplitEdges on each.
 * SplitEdges asks every unmarked edge to cut itself with Edge.SplitByRectangle. Pieces inherit
 * their parent's side index, so later calls apply the same side mask to fragments, and cuts
 * accumulate in each rectangle's edge list.
 */
using System;
using System.Drawing;
using System.Collections;


/// <summary>
/// An immutable segment whose Index records the side of its owning rectangle it came from: 0 top, 1
/// right, 2 bottom, 3 left.
/// </summary>
public class Edge
{
	public readonly Point	Start;
	public readonly Point	End;
    public readonly int     Index;
    /// <summary>
    /// SplitEdges tests the literal -1 rather than this constant, and an edge with that index is
    /// always split.
    /// </summary>
    public const int        NoIndex = -1;

    public bool		IsDegenerate	{ get {return Start.X == End.X &&
                                               Start.Y == End.Y;}}

    /// <summary>
    /// Points are passed by reference but copied into the readonly fields, so later changes to the
    /// caller's variables don't reach the edge.
    /// </summary>
    public Edge(ref Point start, ref Point end, int index)
    {
        Start    = start;
        End      = end;
        Index    = index;
    }

    public bool		IsHorizontal	{get {return Start.Y == End.Y;} }
    public bool		IsVertical	    {get {return Start.X == End.X;} }

    /// <summary>
    /// Removes the part of this edge that lies on one of rect's border lines within rect's span. It
    /// returns the edge unchanged if it is on no border line, and null if nothing remains. Pieces
    /// run from the smaller to the larger coordinate whatever the original direction, and they keep
    /// Index.
    /// </summary>
    public Edge[]	SplitByRectangle(Rectangle rect)
    {
        int x0 = rect.X, y0 = rect.Y, x1 = rect.Right, y1 = rect.Bottom;

        // The vertical case is tested first, so a zero-length edge sitting on a corner is handled
        // here.
        if ((x0 == Start.X && x0 == End.X) ||
            (x1 == Start.X && x1 == End.X))
        {
            x0 = Start.X;
            int minY = Math.Min(Start.Y, End.Y);
            int maxY = Math.Max(Start.Y, End.Y);

            // For example, edge (10,0)-(10,100) against rect Y=30, Bottom=70 leaves (10,0)-(10,30)
            // and (10,70)-(10,100). When minY equals rect.Y, the upper piece has zero length
            // instead of being dropped.
            if (minY <= rect.Y)
            {
                if (maxY <= rect.Y)
                    return new Edge[]{this};

                else if (maxY <= rect.Bottom)
                {
                    Point p0    = new Point(x0, minY);
                    Point p1    = new Point(x0, rect.Y);
                    return new Edge[]{new Edge(ref p0, ref p1, Index)};
                }
                {
                    Point p0    = new Point(x0, minY);
                    Point p1    = new Point(x0, rect.Y);
                    Point p2    = new Point(x0, rect.Bottom);
                    Point p3    = new Point(x0, maxY);
                    return new Edge[]
                        {
                            new Edge(ref p0, ref p1, Index),
                            new Edge(ref p2, ref p3, Index)
                        };
                }
            }
            else if (minY <= rect.Bottom)
            {
                if (maxY <= rect.Bottom)
                    return null;
                else
                {
                    Point p0    = new Point(x0, rect.Bottom);
                    Point p1    = new Point(x0, maxY);
                    return new Edge[]{new Edge(ref p0, ref p1, Index)};
                }
            }
            // The edge starts below Bottom, so nothing overlaps.
            return new Edge[]{this};
        }
        else if ((y0 == Start.Y && y0 == End.Y) ||
                 (y1 == Start.Y && y1 == End.Y))
        {
            y0 = Start.Y;
            int minX = Math.Min(Start.X, End.X);
            int maxX = Math.Max(Start.X, End.X);

            if (minX <= rect.X)
            {
                if (maxX <= rect.X)
                    return new Edge[]{this};

                else if (maxX <= rect.Right)
                {
                    Point p0    = new Point(minX, y0);
                    Point p1    = new Point(rect.X, y0);
                    return new Edge[]{new Edge(ref p0, ref p1, Index)};
                }
                {
                    Point p0    = new Point(minX, y0);
                    Point p1    = new Point(rect.X, y0);
                    Point p2    = new Point(rect.Right, y0);
                    Point p3    = new Point(maxX, y0);
                    return new Edge[]
                        {
                            new Edge(ref p0, ref p1, Index),
                            new Edge(ref p2, ref p3, Index)
                        };
                }
            }
            else if (minX <= rect.Right)
            {
                if (maxX <= rect.Right)
                    return null;
                else
                {
                    Point p0    = new Point(rect.Right, y0);
                    Point p1    = new Point(maxX, y0);
                    return new Edge[]{new Edge(ref p0, ref p1, Index)};
                }
            }
            return new Edge[]{this};
        }
        return new Edge[]{this};
    }
    public override string		ToString()
    {
        return Start.ToString() + ", " + End.ToString();
    }
}
public class EdgeRectangle
{
    public readonly Rectangle      Bounds;
    private ArrayList              _edges;
    private int                    _id;
    private const int              SideCount = 4;
    /// <summary>
    /// Integer division truncates, so with positive sizes an odd width or height rounds the center
    /// toward X or Y.
    /// </summary>
    public Point                   GetCenter()
    {
        return new Point(Bounds.X + Bounds.Width/2, Bounds.Y + Bounds.Height/2);
    }
    /// <summary>
    /// Returns a new array on each call, so changes to it don't reach the internal list.
    /// </summary>
    public Edge[]                  Edges
        { get { return (Edge[])_edges.ToArray(typeof(Edge));} }
    /// <summary>
    /// Appends without clearing the caller's list. Zero-length edges pass both this test and the
    /// vertical one.
    /// </summary>
    public void                    CollectHorizontalEdges(ArrayList list)
    {
        for(int i = 0; i < _edges.Count; ++i)
        {
            Edge edge = (Edge)_edges[i];
            if (edge.IsHorizontal)
            {
                list.Add(edge);
            }
        }
    }
    public void                    CollectVerticalEdges(ArrayList list)
    {
        for(int i = 0; i < _edges.Count; ++i)
        {
            Edge edge = (Edge)_edges[i];
            if (edge.IsVertical)
            {
                list.Add(edge);
            }
        }
    }
    public int                     Id
    {   
        get {return _id;}
        set {_id = value;}
    }

    public EdgeRectangle(Rectangle bounds, int id)
    {
        _id                         = id;
        Bounds                      = bounds;
        _edges                      = new ArrayList();
        // Corners run clockwise on screen from the top-left, giving edge indexes 0 top, 1 right, 2
        // bottom, 3 left, the bit order ShareBorderWith uses.
        Point[] corners             = new Point[SideCount];

        corners[0] = new Point(Bounds.X, Bounds.Y);
        corners[1] = new Point(Bounds.Right, Bounds.Y);
        corners[2] = new Point(Bounds.Right, Bounds.Bottom);
        corners[3] = new Point(Bounds.X, Bounds.Bottom);
        
        _edges.Add(new Edge(ref corners[0], ref  corners[1], 0));
        _edges.Add(new Edge(ref corners[1], ref  corners[2], 1));
        _edges.Add(new Edge(ref corners[2], ref  corners[3], 2));
        _edges.Add(new Edge(ref corners[3], ref  corners[0], 3));
    }
    /// <summary>
    /// Rebuilds the edge list: flagged sides stay whole, every other edge is replaced by the pieces
    /// SplitByRectangle leaves, and an edge returning null vanishes.
    /// </summary>
    public void                    SplitEdges(ref Rectangle rect, BitArray sharedSides)
    {
        ArrayList result = new ArrayList();
        Edge[] parts;
        foreach (Edge edge in _edges)
        {
            if (edge.Index != -1 && sharedSides[edge.Index] == true)
            {
                result.Add(edge);
            }
            else
            {
                parts = edge.SplitByRectangle(rect);
                if (parts != null)
                {
                    foreach (Edge part in parts)
                    {
                        result.Add(part);
                    }
                }
            }
        }
        _edges = result;
    }
    /// <summary>
    /// Returns false and leaves both rectangles untouched when the overlap has zero width or
    /// height, which includes rectangles that only touch. Otherwise it trims both and returns true.
    /// </summary>
    public bool                    ShareBorderWith(EdgeRectangle other)
    {
        Rectangle intersection = Bounds;
        intersection.Intersect(other.Bounds);
        if (intersection.Width == 0 || intersection.Height == 0)
            return false;
        // A bit is set only where the intersection and both rectangles lie on the same line, so
        // one mask fits both rectangles.
        BitArray sharedSides = new BitArray(SideCount);
        if (intersection.Y == Bounds.Y && intersection.Y == other.Bounds.Y)
        {
            sharedSides[0] = true;
        }
        if (intersection.Right == Bounds.Right && intersection.Right == other.Bounds.Right)
        {
            sharedSides[1] = true;
        }
        if (intersection.Bottom == Bounds.Bottom && intersection.Bottom == other.Bounds.Bottom)
        {
            sharedSides[2] = true;
        }
        if (intersection.X == Bounds.X && intersection.X == other.Bounds.X)
        {
            sharedSides[3] = true;
        }
        // Example: this (0,0,100,100) and other (50,0,100,100) intersect in (50,0,50,100), which
        // flags top and bottom. This rectangle's right edge and other's left edge shrink to
        // zero-length pieces at y 0.
        SplitEdges(ref intersection, sharedSides);
        other.SplitEdges(ref intersection, sharedSides);   
        return true;
    }
}
