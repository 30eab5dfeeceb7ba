/*
 * Blittable structures and constants passed to the native Bricks library. Each struct marked
 * Sequential with Pack = 8 keeps its fields in declaration order with at most 8-byte alignment, so
 * field order and types must match the native definitions exactly. Several argument structs pair a
 * ValueHolder options block with one or more Image headers. Two of the constants serve as tags for
 * data blocks in Updatable.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


/// <summary>
/// Reordering, inserting or retyping any field shifts every later offset and breaks the match with
/// the native layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeProcessArgs
{
    public ValueHolder Options;
    public Image SourceImage;
    public Image TargetImage;
}

/// <summary>
/// NativeConstants has no instance fields; its constants are compile-time values inlined at each
/// use.
/// </summary>
public struct NativeConstants
{
    public const Int32 Code128 = 128;
    public const Int32 NUMDIRECTIONS = 120;
    public const Int32 Code252645135 = 252645135;
    /// <summary>
    /// Tag given to MarshalHelper.ToDataBlock for the input block in Updatable.Update.
    /// </summary>
    public const Int32 Code284225776 = 284225776;
    /// <summary>
    /// Tag used both to build and to validate the result block in Updatable.GetResult, so both uses
    /// see the same value.
    /// </summary>
    public const Int32 Code536805376 = 536805376;

}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
unsafe public struct NativeContourArgs
{
    public IdHolder Header;
    public int Count;
    /// <summary>
    /// The struct holds only the address of Count entries, not the entries themselves.
    /// </summary>
    public NativeRectEntry* Points;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeFloatValue
{
    public NativeOptionValue Value;
    public float Weight;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeDoubleValue
{
    public IdHolder Header;
    public double Amount;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
unsafe public struct NativeImageArgs
{
    public IdHolder Header;
    public Image* Image;
}

internal static class NativeLibrary
{
    /// <summary>
    /// Same string as the library name written literally in each DllImport of NativeInvokers;
    /// changing this constant does not change those.
    /// </summary>
    public const string DllName = "Bricks.Invokators64.dll";
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeRectEntry
{
    public double Score;
    public MotionVector Rect;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeOptionHolder
{
    public NativeOptionValue Value;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativePointArgs
{
    public ValueHolder Options;
    public Image Frame;
    public SizedBuffer FirstPoints;
    public SizedBuffer SecondPoints;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeUpdateArgs
{
    public ElementNode Input;
    public Image Frame;
    /// <summary>
    /// Flag is one byte after Frame; because Image holds 8-byte members, the struct is padded after
    /// Flag to a multiple of 8 bytes.
    /// </summary>
    public byte Flag;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeDoubleResult
{
    public IdHolder Header;
    public double Value;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeRangeArgs
{
    public ValueHolder Options;
    public Image Frame;
    public double MinValue;
    public double MaxValue;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeIntValue
{
    public int Value;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeOptionValue
{
    public RawValue Options;
    public float Threshold;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativePairArgs
{
    public ShortPoint First;
    public ShortPair Second;
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct NativeOptionsArgs
{
    public ValueHolder Options;
    public Image Frame;
}
