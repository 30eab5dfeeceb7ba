/*
 * Describes a frame header as a packed byte layout: Pack=1 removes padding, so four ints and two
 * ushorts span exactly 20 bytes.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
internal struct PackedFrameHeader {
    
    public int FrameType;
    
    public int FrameSize;
    
    public int FrameNumber;
    
    public ushort FrameWidth;
    
    public ushort FrameHeight;
    
    public int FrameChecksum;
}
