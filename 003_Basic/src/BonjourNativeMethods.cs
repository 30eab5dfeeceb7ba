/*
 * Declares native bindings for a service browser. CreateBrowser takes a callback and returns a
 * handle, and StartBrowser, StopBrowser and DestroyBrowser each take that handle. The callback
 * receives an address, a full service name and a text record as ANSI strings.
 */
using System;
using System.Runtime.InteropServices;

static class BonjourNativeMethods
{
    private const string LibraryName = "BonjourLib";

    /// <summary>
    /// The returned IntPtr is the handle the other three calls expect.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "CreateBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CreateBrowser(ServiceFoundCallback callback);

    [DllImport(LibraryName, EntryPoint = "StartBrowser", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool StartBrowser(IntPtr browser);

    [DllImport(LibraryName, EntryPoint = "StopBrowser", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool StopBrowser(IntPtr browser);

    [DllImport(LibraryName, EntryPoint = "DestroyBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DestroyBrowser(IntPtr browser);

	/// <summary>
	/// The delegate passed to CreateBrowser must stay referenced from managed code while the
	/// browser can call it, or the garbage collector may collect it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	public delegate void ServiceFoundCallback(string ipAddr, string fullServiceName,  string txtRecord);
}
