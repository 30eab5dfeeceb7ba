/*
 * Bindings for the native HLS muxer: Create fills muxerPtr from a parameters struct passed by
 * reference, WriteDataPacket hands one packet struct to a created muxer, and Release takes the
 * pointer by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg.Interop
{
    static class HlsMuxer
    {
        private const string DllName = "libFFmpegHls.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "HlsMuxerCreate")]
        public static extern void Create(ref IntPtr muxerPtr, ref UnmanagedHlsMuxerParametrs muxerParametrs);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "HlsMuxerRelease")]
        public static extern void Release(ref IntPtr muxerPtr);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "HlsMuxerWriteDataPacket")]
        public static extern void WriteDataPacket(IntPtr muxerPtr, ref UnmanagedHlsPaketData unmanagedHlsPaketData);
    }
}
