/*
 * Declares interop data structs: an address-and-length buffer pair, a fixed 24-byte value record
 * and a record pairing two parts.
 */
using System;
using System.Runtime.InteropServices;

internal struct BufferHandle
{
    public IntPtr Address;
    public uint Length;
}

[StructLayout(LayoutKind.Explicit)]
internal struct PackedValue
{
    [FieldOffset(0)]
    public ushort Kind;
    [FieldOffset(4)]
    public uint RawBits;
    /// <summary>
    /// LowWord and HighWord share the four bytes of RawBits, so writing either one changes RawBits;
    /// bytes 2 and 3 after Kind are never assigned.
    /// </summary>
    [FieldOffset(4)]
    public ushort LowWord;
    [FieldOffset(6)]
    public ushort HighWord;
    [FieldOffset(8)]
    public uint Sequence;
    [FieldOffset(12)]
    public int Left;
    [FieldOffset(16)]
    public int Top;
    [FieldOffset(20)]
    public uint Flags;
}

internal struct InputRecord
{
    public InputHeader Primary;
    public InputData Secondary;
}
