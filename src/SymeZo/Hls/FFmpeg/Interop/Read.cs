/*
 * Cdecl read callback type given to CustomIo.Create, taking an opaque pointer and a native buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg.Interop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int Read(IntPtr opaquePtr, IntPtr bufferPtr, int bufferSize);
}
