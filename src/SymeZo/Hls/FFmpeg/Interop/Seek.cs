/*
 * Cdecl seek callback type for CustomIo.Create, taking an offset and a whence mode and returning a
 * long.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg.Interop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate long Seek(IntPtr opaquePtr, long offset, int whence);
}
