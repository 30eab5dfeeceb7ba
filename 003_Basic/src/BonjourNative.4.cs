/*
 * Declares native BonjourLib entry points around a browser handle: create it with a found-service
 * callback, then start, stop and destroy it.
 */
using System;
using System.Runtime.InteropServices;

internal static class BonjourNative
{
    private const string LibraryName = "BonjourLib";

    [DllImport(LibraryName, EntryPoint = "CreateBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CreateBrowser(ServiceFoundCallback callback);

    [DllImport(LibraryName, EntryPoint = "StartBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool StartBrowser(IntPtr browser);

    [DllImport(LibraryName, EntryPoint = "StopBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool StopBrowser(IntPtr browser);

    [DllImport(LibraryName, EntryPoint = "DestroyBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DestroyBrowser(IntPtr browser);

    /// <summary>
    /// The callback uses StdCall with ANSI strings while the exports use Cdecl, and the delegate
    /// given to CreateBrowser must stay referenced while native code can call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void ServiceFoundCallback(string ipAddr, string fullServiceName, string txtRecord);
}
