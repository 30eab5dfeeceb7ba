/*
 * Cdecl callback given to Factory.Create that returns a custom I/O for a named output through
 * customIoPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg.Interop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int ProduceCustomIo(ref IntPtr customIoPtr, IntPtr namePtr, IoType iotype);
}
