/*
 * Declares native BonjourLib entry points for a service browser: CreateBrowser takes a result
 * callback and returns a handle that the start, stop and destroy calls take.
 */
using System;
using System.Runtime.InteropServices;

internal static class BonjourNativeMethods
{
    private const string LibraryName = "BonjourLib";

    [DllImport(LibraryName, EntryPoint = "CreateBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CreateBrowser(BrowserResultCallback callback);

    [DllImport(LibraryName, EntryPoint = "StartBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool StartBrowser(IntPtr browser);

    [DllImport(LibraryName, EntryPoint = "StopBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool StopBrowser(IntPtr browser);

    [DllImport(LibraryName, EntryPoint = "DestroyBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DestroyBrowser(IntPtr browser);

    /// <summary>
    /// Receives the IP address, full service name and TXT record as ANSI strings, and the delegate
    /// must stay referenced while native code may call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void BrowserResultCallback(string ipAddr, string fullServiceName, string txtRecord);
}
