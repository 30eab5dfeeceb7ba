/*
 * Maps a record header onto a fixed 56-byte sequential layout. Pack=1 keeps every field at its
 * natural byte offset with no padding, so Timestamp sits at offset 12 and PayloadKind at 18.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
public struct PackedRecordHeader {
    
    public byte FirstFlag;
    
    public byte SecondFlag;
    
    public byte ThirdFlag;
    
    public byte FourthFlag;
    
    public int FirstCount;
    
    public int SecondCount;
    
    public uint Timestamp;
    
    public byte FirstCode;
    
    public byte SecondCode;
    
    public ushort PayloadKind;
    
    public int FirstOffset;
    
    public int SecondOffset;
    
    /// <summary>
    /// With Pack=1 this ulong starts at byte offset 28, which is not 8-aligned; default packing
    /// would insert padding before it.
    /// </summary>
    public ulong FirstId;
    
    public ulong SecondId;
    
    public int FirstLength;
    
    public int SecondLength;
    
    public int ThirdLength;
}
