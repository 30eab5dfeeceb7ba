/*
 * Declares value types whose memory layout is fixed by StructLayout, so field offsets are set by
 * declaration order and alignment rather than left to the runtime. Most use Sequential with Pack =
 * 8: each field is aligned to its own size, capped at 8 bytes, and padding fills the gaps, so
 * inserting or reordering a field shifts every later offset. Small wrappers around an int, or an
 * int plus a float, are nested as the leading field of larger records, so changing one of them
 * moves fields in every record built on it. Pointer fields take 8 bytes in a 64-bit process and 4
 * in a 32-bit one; the offsets given below assume 64-bit.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Width and Height are doubles, so padding after Bounds brings Width up to the next multiple of 8
/// bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SpriteState
{
    public HeaderRef Header;
    public NativeResult Start;
    public NativeResult End;
    public ShortPair Bounds;
    public double Width;
    public double Height;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IndexedKey
{
    public IdWrapper Key;
    public int Count;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct WeightedPoint
{
    public IntSlot Key;
    public float X;
    public float Y;
}

/// <summary>
/// On 64-bit, Key fills bytes 0 to 3, then 4 bytes of padding put Source at 8, Length at 16 and
/// Target at 24, giving 32 bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct PointerSlot
{
    public IdWrapper Key;
    public PairedSlot* Source;
    public int Length;
    public ByteBuffer* Target;
}

/// <summary>
/// On 64-bit, Header takes 4 bytes and is padded to 8 because Buffer holds a pointer, so Buffer
/// sits at 8 to 23 and Pair at 24 to 39, giving 40 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ElementRef
{
    public HeaderRef Header;
    public ByteBuffer Buffer;
    public MixedPair Pair;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IdWrapper
{
    public IntHandle Id;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct EdgePair
{
    public HeaderRef Header;
    public ByteSpan First;
    public ByteSpan Second;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SegmentRecord
{
    public BaseRef Key;
    public ByteSpan Data;
    public BytePointerRecord Start;
    public BytePointerRecord End;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct DoublePoint3
{
    public FloatSlot Header;
    public double X;
    public double Y;
    public double Z;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SegmentLink
{
    public BaseRef Key;
    public ByteSpan Data;
    public BytePointerRecord Record;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct NodeRef
{
    public NodeId Id;
    public ByteSpan* Data;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct NodeLink
{
    public NodeId Header;
    public NativeResult* Reference;
}

/// <summary>
/// Has the same two-float, 8-byte layout as ScalePair, FloatVectorTwo and FloatVector2, but C#
/// treats them as distinct types, so one cannot be assigned to another without a copy or pointer
/// cast.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FloatPair
{
    public float X;
    public float Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct TimedValue
{
    public double Time;
    public MixedPair Value;
}

/// <summary>
/// The one private int gives this wrapper the size and alignment of an int, 4 bytes, and no C# code
/// outside the type can read or set it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IntHandle
{
    private int handle;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NodeWeight
{
    public NodeId Header;
    public double Weight;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IntBox
{
    public int Handle;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ScalePair
{
    public float X;
    public float Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct EdgeSlot
{
    public BaseRef Key;
    public ByteSpan Data;
}

/// <summary>
/// Key is an IntSlot of 12 bytes, From sits at 12 and To at 20; Time needs 8-byte alignment, so 4
/// padding bytes put it at 32, with Speed at 40 and Scale at 48 before Mode.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct MotionSample
{
    public IntSlot Key;
    public FloatVector2 From;
    public FloatVector2 To;
    public double Time;
    public double Speed;
    public double Scale;
    public Analysis.Bricks.SODMotionAnalyseMode Mode;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FloatRange
{
    public float Min;
    public float Max;
}

/// <summary>
/// On 64-bit, Id is padded from 4 to 8 bytes, then Data, Start and End each take 8, ending at 32
/// bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct BytePointerRecord
{
    public IdWrapper Id;
    public byte* Data;
    public ByteSpan* Start;
    public ByteSpan* End;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ContourRecord
{
    public HeaderRef Header;
    public PointerPair Contour;
    public FloatRange FirstRange;
    public FloatRange SecondRange;
    public int Count;
}

/// <summary>
/// On 64-bit, Bytes takes bytes 0 to 7, Offset 8 to 11 and Length 12 to 15, with no padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct ByteBuffer
{
    public byte* Bytes;
    public int Offset;
    public int Length;
}

/// <summary>
/// Only constants, and no instance fields; const values are copied into callers at compile time, so
/// code in other assemblies keeps the old values until it is rebuilt.
/// </summary>
public struct MagicValues
{
    public const int LargeSize = 128;
    public const int SmallSize = 120;
    public const int BitMaskLow = 252645135;
    public const int BitMaskHigh = 284225776;
    public const int BitMaskCombined = 536805376;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FlaggedSlot
{
    public BaseRef Key;
    public ByteSpan Data;
    public byte Flag;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NodeId
{
    public IntHandle Id;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ScaledSlot
{
    public IntSlot Key;
    public float Scale;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct PairedSlot
{
    public ShortVector Pair;
    public ShortPair Extra;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ShortSlot
{
    public FloatSlot Header;
    public short Value;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct BaseRef
{
    public HeaderRef Header;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct FloatPointerRecord
{
    public NodeId Id;
    public float* Values;
    public int Count;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct DoubleRef
{
    public FloatSlot Header;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct TimedRef
{
    public NodeId Header;
    public double Time;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct MatchingRecord
{
    public FloatSlot Header;
    public Analysis.Bricks.ShapeMatchingMethod Method;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ShortPair
{
    public short X;
    public short Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ValueRef
{
    public IntSlot Key;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FloatSlot
{
    public IntWrapper Id;
    public float Value;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ApproximationRecord
{
    public FloatSlot Header;
    public Analysis.Bricks.ApproximationMode Approximation;
    public Analysis.Bricks.ContourSelect Selection;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IntWrapper
{
    public int Handle;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct ScaledPointer
{
    public int X;
    public int Y;
    public ScalePair* Pointer;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ContourSlot
{
    public HeaderRef Header;
    public ByteSpan Data;
    public byte Flag;
    /// <summary>
    /// Nested holds a pointer, so it is 8-byte aligned: after Flag at 40 it starts at 48, making
    /// the struct 64 bytes on 64-bit.
    /// </summary>
    public CountedPointer Nested;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ShortVector
{
    public short X;
    public short Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct IntSlot
{
    public FloatSlot Header;
    public int Index;
}

/// <summary>
/// Pack = 1 with Size = 128 fixes the struct at exactly 128 bytes; Tail at 124 covers the last four
/// bytes, and bytes 5 to 123 belong to no field.
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 1, Size = 128)]
public struct ExplicitLayoutBlock
{
    [FieldOffset(0)]
    public int Left;

    [FieldOffset(4)]
    public byte Flag;

    [FieldOffset(124)]
    public int Tail;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct PointerArrayRecord
{
    public NodeId Header;
    public int Count;
    public TimedValue* Items;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct TargetRef
{
    public NodeId Header;
    public ByteSpan* Target;
}

/// <summary>
/// No StructLayout attribute is given, but C# lays structs out sequentially by default; TimeSpan
/// holds one long, so Amount lands at 8 and the struct is 16 bytes.
/// </summary>
public struct TimedDouble
{
    public TimeSpan Timestamp;
    public double Amount;
}

/// <summary>
/// On 64-bit, Pointer is at 0, then Offset, Length and Stride at 8, 12 and 16; Tag needs 8-byte
/// alignment, so it moves from 20 to 24, giving 32 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct ByteSpan
{
    public byte* Pointer;
    public int Offset;
    public int Length;
    public int Stride;
    public ulong Tag;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FloatVectorTwo
{
    public float X;
    public float Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct PointerPair
{
    public IdWrapper Id;
    public ScaledPointer* Pointer;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SpanRecord
{
    public HeaderRef Header;
    public ByteSpan First;
    public ByteSpan Second;
    public MixedPair Pair;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct MixedPair
{
    public FloatRange Pair;
    /// <summary>
    /// Both members are pairs of floats, so this is 16 bytes with 4-byte alignment and no padding.
    /// </summary>
    public FloatVector2 Extra;
}

/// <summary>
/// Count at 0 is followed by 4 padding bytes so that Items starts at 8 on 64-bit.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct CountedPointer
{
    public int Count;
    public MixedPair* Items;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FloatVector2
{
    public float X;
    public float Y;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct FlagSlot
{
    public FloatSlot Header;
    public byte Flag;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ComparisonSlot
{
    public FloatSlot Header;
    public Analysis.Bricks.ComparisonMethod Method;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct HeaderRef
{
    public IntBox Value;
}

/// <summary>
/// After Header and padding, Data fills 8 to 39, Range 40 to 43 and Pair 44 to 47, so Weight falls
/// on 48 with no extra padding, totalling 56 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct LongRecord
{
    public HeaderRef Header;
    public ByteSpan Data;
    public ShortVector Range;
    public ShortPair Pair;
    public double Weight;
}
