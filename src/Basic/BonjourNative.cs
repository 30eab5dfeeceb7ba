/*
 * P/Invoke bindings to the native BonjourLib service browser. CreateBrowser takes a callback and
 * returns a handle, which StartBrowser, StopBrowser and DestroyBrowser then take. The delegate
 * passed to CreateBrowser must stay referenced from managed code until the browser is destroyed,
 * because the garbage collector does not track the native copy of it.
 */
using System;
using System.Runtime.InteropServices;
using Basic.Data;
using Basic.Diagnostics;

namespace Basic
{
    internal static class BonjourNative
        
    {
        private const string LibraryName = "BonjourLib";

        [DllImport(LibraryName, EntryPoint = "CreateBrowser", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateBrowser(BrowserServiceFoundCallback callback);

        [DllImport(LibraryName, EntryPoint = "StartBrowser", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool StartBrowser(IntPtr browser);

        [DllImport(LibraryName, EntryPoint = "StopBrowser", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool StopBrowser(IntPtr browser);

        [DllImport(LibraryName, EntryPoint = "DestroyBrowser", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DestroyBrowser(IntPtr browser);

        /// <summary>
        /// This is declared StdCall with ANSI strings, so the native library must invoke it with
        /// that convention and with narrow strings.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void BrowserServiceFoundCallback(string ipAddr, string fullServiceName, string txtRecord);
    }
}
