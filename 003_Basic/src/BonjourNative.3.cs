/*
 * Imports a native browser lifecycle from the library named by DllName. CreateBrowser takes a
 * callback and returns a handle, which is then passed to StartBrowser, StopBrowser and
 * DestroyBrowser.
 */
using System;
using System.Runtime.InteropServices;

internal static class BonjourNative {
	private const string DllName = "BonjourLib";

	[DllImport(DllName, EntryPoint = "CreateBrowser", CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr CreateBrowser(ServiceFoundCallback callback);

	[DllImport(DllName, EntryPoint = "StartBrowser", CallingConvention = CallingConvention.Cdecl)]
	public static extern bool StartBrowser(IntPtr browser);

	[DllImport(DllName, EntryPoint = "StopBrowser", CallingConvention = CallingConvention.Cdecl)]
	public static extern bool StopBrowser(IntPtr browser);

	[DllImport(DllName, EntryPoint = "DestroyBrowser", CallingConvention = CallingConvention.Cdecl)]
	public static extern int DestroyBrowser(IntPtr browser);

	/// <summary>
	/// Native code must call this delegate with StdCall and ANSI strings. Any instance passed to
	/// CreateBrowser must stay referenced while native code can still call it, or the garbage
	/// collector may reclaim it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
	public delegate void ServiceFoundCallback(string ipAddr, string fullServiceName, string txtRecord);
}
