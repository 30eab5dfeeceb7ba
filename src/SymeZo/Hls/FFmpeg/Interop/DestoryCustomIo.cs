/*
 * Cdecl callback that native code calls to dispose a custom I/O, given duration, I/O kind,
 * start/end PTS and flags.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg.Interop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int DestoryCustomIo(ref IntPtr customIoPtr, double duration, IoType iotype, long segmentStartUtcPts, long segmentEndUtcPts, int segmentFlags);
}
