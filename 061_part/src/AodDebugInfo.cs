/*
 * Sequential native layout that GetDebugInfo fills with detector statistics.
 */
using System.Runtime.InteropServices;
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct AodDebugInfo {
    public double MeasuredValue;
    public int ProcessedFrames;
    public int ActiveObjects;
}
