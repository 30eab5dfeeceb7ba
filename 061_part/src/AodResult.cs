/*
 * Filled by GetAodResult and passed back through ClearAodResult once read.
 */
using System.Runtime.InteropServices;
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct AodResult {
    public int ObjectCount;
    /// <summary>
    /// Each pointer covers ObjectCount entries; the box and id arrays use four ints and sixteen
    /// bytes per object.
    /// </summary>
    public unsafe int* BoundingBoxes;
    public unsafe long* Durations;
    public unsafe byte* ObjectIdBytes;
    public unsafe int* EventTypes;
}
