/*
 * Declares the P/Invoke entry points of ThreeDiVi.Invoke.dll, all with the cdecl calling
 * convention. They fall into three groups: starting and stopping the service, creating, running
 * and removing a capturer, and loading, saving, comparing and removing an index. Six functions
 * return a uint code, which the loader treats as failure when nonzero; the other three return
 * nothing. Handles come back as IntPtr out parameters, and the matching remove function takes the
 * same handle back. Saving an index takes a BufferAllocator callback that receives an int size and
 * returns an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

static class NativeMethods
{
    private const string LibraryName = "ThreeDiVi.Invoke.dll";

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_init_service")]
    public static extern uint ThreediviInitService([In][MarshalAs(UnmanagedType.LPStr)] string dllPath, [In][MarshalAs(UnmanagedType.LPStr)] string configPath);

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_remove_service")]
    public static extern void ThreediviRemoveService();

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_create_capturer")]
    public static extern uint ThreediviCreateCapturer(string configFile, out IntPtr capturer);

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_analyse")]
    public static extern uint ThreediviAnalyse(IntPtr capturer, IntPtr data, int width, int height, out IntPtr result, out int resultCount, bool flag);

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_remove_capturer")]
    public static extern void ThreediviRemoveCapturer(IntPtr capturer);

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_remove_index")]
    public static extern void ThreediviRemoveIndex(IntPtr index);

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_load_index")]
    public static extern uint ThreediviLoadIndex(IntPtr data, int size, out IntPtr index);

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_save_index")]
    public static extern uint ThreediviSaveIndex(IntPtr index, BufferAllocator allocator);

    [DllImport("ThreeDiVi.Invoke.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "threedivi_compare_indexes")]
    public static extern uint ThreediviCompareIndexes(IntPtr first, IntPtr second, out double score);

    /// <summary>
    /// Cdecl here makes the marshalled function pointer use the same calling convention as the
    /// imports.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr BufferAllocator(int size);
}
