/*
 * Declares plain value structs for native interop, each with sequential layout packed at 8 bytes
 * except one explicit fixed-size block. Several of them hold raw pointers to other structs here,
 * which lets native memory be walked as chains or buffers. Other structs nest records by value, so
 * their layout is the sum of the inner records.
 */
using System.Runtime.InteropServices;

/// <summary>
/// On a 64-bit process the Next pointer takes 8 bytes, and Id, X and Y take 12 more. The resulting
/// 20 bytes are padded to 24 so that arrays keep the pointer 8-byte aligned.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct TrackedBlob
{
    public Vector2* Next;
    public int Id;
    public float X;
    public float Y;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct IndexedItem
{
    public NativeOptionValue Filter;
    public int Index;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct NodeLink
{
    public TrackedBlob* Target;
    public Vector2 Payload;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct Vector2F
{
    public float X;
    public float Y;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct RegionEntry
{
    public IdOwner Region;
    public VectorGrid* Data;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct ShortPoint
{
    public short X;
    public short Y;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct FrameRecord
{
    public IdOwner Header;
    public NativePairArgs* Buffer;
    public int Length;
    public Cursor* Metadata;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct TrackingEntry
{
    public ElementNode Key;
    public SampleGrid Map;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct TrackingState
{
    public ValueHolder Root;
    public NativePointer Previous;
    public NativePointer Next;
    public MotionVector Meta;
}

/// <summary>
/// On a 64-bit process, 4 padding bytes follow Length so that Data sits at offset 8, giving 16
/// bytes in all. Length is only a count, and nothing here ties it to the memory behind Data.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct SizedBuffer
{
    public int Length;
    public Vector2* Data;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct CountedRef
{
    public int Count;
    public MotionVector* Target;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct SizedEntry
{
    public ValueHolder Key;
    public NativePointer Frame;
    public SizedBuffer Buffer;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct Size2F
{
    public float Width;
    public float Height;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct IndexedItemHolder
{
    public IndexedItem Item;
}

/// <summary>
/// The two int origin fields fill exactly 8 bytes, so Samples starts at offset 8 with no padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct SampleGrid
{
    public int XMin;
    public int YMin;
    public float* Samples;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct ChainedNode
{
    public IdHolder Payload;
    public TrackedBlob* Next;
}

[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct ValueHolder
{
    public NativeIntValue Value;
}

/// <summary>
/// Size fixes the block at 128 bytes, and Tail at offset 124 fills its last four. Bytes 5 through
/// 123 have no field and are zero in a default instance.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size=128, Pack=1)]
public struct ExplicitBlock
{
    [FieldOffset(0)]
    public int Header;

    [FieldOffset(4)]
    public byte Flag;

    [FieldOffset(124)]
    public int Tail;
}

/// <summary>
/// The nested fields are embedded by value, so this header's offsets shift whenever ValueHolder or
/// NativePointer change size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack=8)]
public unsafe struct MaskRecordHeader
{
    public ValueHolder Key;
    public NativePointer Frame;
    public int Rows;
    public int Height;
}
