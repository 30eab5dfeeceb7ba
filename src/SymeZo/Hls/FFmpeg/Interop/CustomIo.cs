/*
 * Cdecl P/Invoke bindings for native custom I/O contexts in libFFmpegHls.dll. Create builds a
 * context from a factory pointer, a write flag and managed read, write and seek callbacks, and
 * Release frees it. The opaque calls store and fetch a pointer held in the context. The caller
 * must keep the delegates passed to Create referenced while native code may call them, because
 * marshalling does not keep them alive.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg.Interop
{
    static class CustomIo
    {
        private const string DllName = "libFFmpegHls.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIOCreate")]
        public static extern void Create(IntPtr factoryPtr, ref IntPtr contextPtr, int writeFlag, [MarshalAs(UnmanagedType.FunctionPtr)]Read readCallback, [MarshalAs(UnmanagedType.FunctionPtr)] Write writeCallback, [MarshalAs(UnmanagedType.FunctionPtr)] Seek seekCallback);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIORelease")]
        public static extern void Release(ref IntPtr contextPtr);

        //при создании контекста указатель на объект копируется в контекст
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIOSetManagedOpaque")]
        public static extern void SetOpaque(ref IntPtr contextPtr, ref IntPtr opaquePtr);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIOGetManagedOpaque")]
        public static extern void GetOpaque(ref IntPtr contextPtr, ref IntPtr opaquePtr);


        /// <summary>
        /// The two test entry points take a context, an unmanaged buffer pointer and a byte count.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIOTestRead")]
        public static extern void TestReadPacketAvIoCustomContetx(IntPtr contextPtr, IntPtr pTestArray, uint nSize);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CustomIOTestWrite")]
        public static extern void TestWritePacketAvIoCustomContext(IntPtr contextPtr, IntPtr pTestArray, uint nSize);


    }
}
