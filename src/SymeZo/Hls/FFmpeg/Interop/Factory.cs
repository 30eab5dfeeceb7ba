/*
 * Bindings that create and release a native custom I/O factory. Create registers the managed
 * produce and destroy callbacks together with a pointer to an ANSI playlist name. The caller
 * allocates and frees that string, and must keep both delegates referenced while the factory
 * exists.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg.Interop
{
    // customIoPtr -> CustomIo
    static class Factory
    {
        private const string DllName = "libFFmpegHls.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIoFactoryCreate")]
        public static extern void Create(ref IntPtr customIoFactory, [MarshalAs(UnmanagedType.FunctionPtr)] ProduceCustomIo produceCustomIo, [MarshalAs(UnmanagedType.FunctionPtr)] DestoryCustomIo destoryCustomIo, IntPtr playListNameAnsiPtr);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIoFactoryRelease")]
        public static extern void Release(ref IntPtr customIoFactory);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIoFactoryTestCreateCustomIo")]
        public static extern void TestCreateCustomIo(IntPtr factory);




    }
}
