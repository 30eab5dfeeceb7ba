/*
 * Declares a native service-browser API in which CreateBrowser takes a callback and returns an
 * opaque browser handle that StartBrowser, StopBrowser and DestroyBrowser then take. Each service
 * that is found reaches managed code through ServiceFoundCallback as three strings: IP address,
 * full service name and TXT record.
 */
using System;

using System.Runtime.InteropServices;

using Basic.Utils;

using System.Timers;



using System.Runtime.CompilerServices;








internal static class BonjourNative
{
  private const string LibraryName = "BonjourLib";
  [System.Runtime.InteropServices.DllImport(@"BonjourLib", EntryPoint = @"CreateBrowser", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern System.IntPtr CreateBrowser(BonjourNative.ServiceFoundCallback callback);

  /// <summary>
  /// Without a MarshalAs attribute the bool result is marshalled as a four-byte Win32 BOOL.
  /// </summary>
  [System.Runtime.InteropServices.DllImport(@"BonjourLib", EntryPoint = @"StartBrowser", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern bool StartBrowser(System.IntPtr browser);

  [System.Runtime.InteropServices.DllImport(@"BonjourLib", EntryPoint = @"StopBrowser", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern bool StopBrowser(System.IntPtr browser);

  [System.Runtime.InteropServices.DllImport(@"BonjourLib", EntryPoint = @"DestroyBrowser", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern int DestroyBrowser(System.IntPtr browser);

  /// <summary>
  /// The delegate passed to CreateBrowser must stay referenced while the browser may call it, or
  /// the garbage collector can free it under the native side.
  /// </summary>
  [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
  public delegate void ServiceFoundCallback(string ipAddr, string fullServiceName, string txtRecord);
}
