/*
 * Defines the records passed to and from native code: each is a sequential struct with 8-byte
 * packing, so offsets follow field order and 64-bit pointers and Doubles fall on 8-byte
 * boundaries. Identity travels as BrickIdValue, a single private Int32 wrapped by IdHolder and
 * IdOwner, which most records embed ahead of their payload. Because pointer fields are raw
 * addresses, struct sizes differ between 32-bit and 64-bit processes, and any struct with a
 * pointer needs unsafe code to build or read.
 */
using System;
using System.Runtime.InteropServices;


[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementIndexWeight
{
    public NativeOptionValue Element;
    public Int32 Index;
    public Int32 Weight;
}

/// <summary>
/// The 4-byte Owner is followed on 64-bit by 4 padding bytes, then Data, FirstSegment and
/// LastSegment at offsets 8, 16 and 24, for 32 bytes. On 32-bit there is no padding and the struct
/// is 16 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct BufferRef
{
    public IdOwner Owner;
    public unsafe byte* Data;
    public unsafe ImageSegment* FirstSegment;
    public unsafe ImageSegment* LastSegment;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SegmentSpan
{
    public ElementNode Owner;
    public ImageSegment Frame;
    public BufferRef Start;
    public BufferRef End;
}

/// <summary>
/// Pointer comes first, so on 64-bit Width and Length sit at offsets 8 and 12 for a 16-byte struct,
/// while on 32-bit they sit at 4 and 8 for 12 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct Cursor
{
    public unsafe byte* Pointer;
    public Int32 Width;
    public Int32 Length;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ScaledValue
{
    public IndexedItem Estimation;
    public Single Sensitivity;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IdHolder
{
    public BrickIdValue Id;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct PresetBinding
{
    public IndexedItem Owner;
    public Analysis.Bricks.TrackingPreset Preset;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementWeight
{
    public NativeOptionValue Element;
    public Single Weight;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct Vector2
{
    public Single X;
    public Single Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct RegionSegmentMarker
{
    public ElementNode Owner;
    public ImageSegment Frame;
    public NativePairArgs Marker;
}

/// <summary>
/// Value is private and the struct has no members, so an id is copied whole as an opaque 4-byte
/// value rather than read or set through a field. IdHolder and IdOwner wrap it with this same
/// 4-byte layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct BrickIdValue
{
    private Int32 Value;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementOwner
{
    public NativeOptionValue Element;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NodeRanking
{
    public ValueHolder Node;
    public RegionEntry Ranking;
    public Vector2 Min;
    public Vector2 Max;
    public Int32 Count;
}

/// <summary>
/// This struct shares its layout with ContourSegment and SegmentId: a 4-byte id, 4 padding bytes on
/// 64-bit, then the pointer. That gives 16 bytes on 64-bit and 8 on 32-bit.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SegmentContour
{
    public IdHolder Id;
    public unsafe ImageSegment* Frame;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IdOwner
{
    public BrickIdValue Id;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct OwnerOnly
{
    public IndexedItem Owner;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct OwnerSegment
{
    public ElementNode Owner;
    public ImageSegment Frame;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementNode
{
    public ValueHolder Node;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IndexedOwner
{
    public IdOwner Owner;
    public Int32 Index;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ContourSegment
{
    public IdHolder Id;
    public unsafe ImageSegment* Segment;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct CursorRef
{
    public IdHolder Id;
    public unsafe Cursor* Cursor;
}

/// <summary>
/// Under Pack = 8 a Double keeps its 8-byte alignment, so 4 padding bytes follow the 4-byte Id and
/// Value starts at offset 8, making 16 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct WeightedDouble
{
    public IdHolder Id;
    public Double Value;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct Size2
{
    public Single Width;
    public Single Height;
}

/// <summary>
/// On 64-bit, Id is at 0, Data at 8 after 4 padding bytes, and Length at 16, followed by 4 trailing
/// bytes for 24 in all. On 32-bit the struct is 12 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FloatCursor
{
    public IdHolder Id;
    public unsafe Single* Data;
    public Int32 Length;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct CursorOwner
{
    public IdOwner Owner;
    public unsafe Cursor* Mask;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SegmentBuffer
{
    public ElementNode Owner;
    public ImageSegment Segment;
    public BufferRef Buffer;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct TimedRegion
{
    public NativeOptionValue Element;
    public Double Start;
    public Double End;
    public Int32 Count;
    public unsafe byte* Data;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NodeSegmentPair
{
    public ValueHolder Node;
    public ImageSegment Start;
    public ImageSegment End;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ComparisonBinding
{
    public NativeOptionValue Element;
    public Analysis.Bricks.ComparisonMethod Method;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SegmentId
{
    public IdHolder Id;
    public unsafe ImageSegment* Frame;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NodeSegmentOnly
{
    public ValueHolder Node;
    public ImageSegment Frame;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementFlag
{
    public NativeOptionValue Element;
    public Byte Flag;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NodeSegmentLink
{
    public ValueHolder Node;
    public ImageSegment Frame;
}

/// <summary>
/// Point22, Vector2 and Size2 each hold two Singles in 8 bytes and share one layout, so
/// MotionVector, which pairs a Vector2 with a Point22, is 16 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct Point22
{
    public Single X;
    public Single Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct EdgeVertices
{
    public ValueHolder Node;
    public TrackedBlob Start;
    public TrackedBlob End;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct EdgeLink
{
    public ValueHolder Node;
    public SampleRange First;
    public SampleRange Second;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ShapePoint
{
    public IndexedItem Owner;
    public Single X;
    public Single Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct VertexEdgeRecord
{
    public ValueHolder Node;
    public TrackedBlob Start;
    public TrackedBlob End;
    public ShortPair Offset;
    public Double Min;
    public Double Max;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct Vector3
{
    public Single X;
    public Single Y;
    public Single Z;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FlaggedSegment
{
    public IdOwner Owner;
    public NativePairArgs Marker;
    /// <summary>
    /// No MarshalAs is given, so when the struct is marshaled IsActive takes the default four-byte
    /// Boolean form; changing its type or marshaling changes the native size of the struct.
    /// </summary>
    public Boolean IsActive;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementOnly
{
    public NativeOptionValue Element;
}

/// <summary>
/// Id and Count fill the first 8 bytes, so Colors starts at offset 8 with no padding, giving 16
/// bytes on 64-bit and 12 on 32-bit.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IndexedEntry
{
    public IdHolder Id;
    public Int32 Count;
    public unsafe Vector3* Colors;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementHolder
{
    public NativeOptionValue Element;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct RegionIndex
{
    public ItemHolder Region;
    public Int32 Index;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ApproximationBinding
{
    public NativeOptionValue Element;
    public Analysis.Bricks.ApproximationMode Mode;
    public Analysis.Bricks.ContourSelect Select;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementFlagged
{
    public ValueHolder Node;
    public ImageSegment Frame;
    public Byte Flag;
    public CountedRef Label;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct MotionVector
{
    public Vector2 Position;
    public Point22 Velocity;
}
