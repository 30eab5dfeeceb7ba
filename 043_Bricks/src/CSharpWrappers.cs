/*
 * Declares plain data records for exchange with native code. Each struct uses sequential layout
 * with 8-byte packing, so field offsets follow declaration order. Several records embed IdHolder,
 * Cursor or ImageSegment by value, so a change to one of those types moves every later field in
 * the records that embed it.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct MatchingBinding
{
    public NativeOptionValue Owner;
    public Analysis.Bricks.ShapeMatchingMethod Method;
}

/// <summary>
/// On a 64-bit process, Id takes 4 bytes and 4 padding bytes push Contour to offset 8. Index then
/// sits at 16 and is followed by 4 more padding bytes, so the struct is 24 bytes; on 32-bit it is
/// 12.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ContourLink
{
    public IdHolder Id;
    public unsafe NodeLink* Contour;
    public Int32 Index;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IdCount
{
    public IdHolder Id;
    public Int32 Count;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct EdgeRef
{
    public IdOwner Owner;
    public unsafe SampleRange* Map;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementShort
{
    public NativeOptionValue Element;
    public Int16 LinedRectHitTestMode;
}

/// <summary>
/// Two Int16 fields need no padding and make 4 bytes in all, so ShortPair adds exactly 4 bytes
/// where LabelledSegment and ColouredSpan embed it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ShortPair
{
    public Int16 X;
    public Int16 Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct TrackedCursor
{
    public ValueHolder Node;
    public Cursor Cursor;
    public MotionVector Motion;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct VectorGrid
{
    public Int32 Columns;
    public Int32 Rows;
    public unsafe Size2* Cells;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct LabelledSegment
{
    public ValueHolder Node;
    public ImageSegment Frame;
    public ShortPoint Colour;
    public ShortPair Offset;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct RangeMotion
{
    public IndexedItem Owner;
    public Point22 Start;
    public Point22 End;
    public Double Speed;
    public Double Tolerance;
    public Double Scale;
    public Analysis.Bricks.SODMotionAnalyseMode Mode;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NodeSegment
{
    public ValueHolder Node;
    public ImageSegment Frame;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ColouredSpan
{
    public ValueHolder Node;
    public ImageSegment Frame;
    public ShortPoint Colour;
    public ShortPair Offset;
    public Double Weight;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementFloat
{
    public NativeOptionValue Element;
    public Single Value;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct RawValue
{
    public Int32 Value;
}

/// <summary>
/// Both fields are 4 bytes, so Weight sits at offset 4 and the struct is 8 bytes with no padding,
/// the same layout as IdCount.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct WeightedId
{
    public IdHolder Id;
    public float Weight;
}
