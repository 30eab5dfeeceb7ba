/*
 * Sequential-layout frame index and timestamp, filled by native GetFileInfo calls.
 */
using System.Runtime.InteropServices;
using Basic.Parsing.ContentLevel;

/// <summary>
/// AviFileInfo
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct FrameInfo
{
    public int FrameIndex;
    public double Timestamp;
}
