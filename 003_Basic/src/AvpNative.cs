/*
 * Binds a native video library's entry points as cdecl calls, each returning an AviParser.Status
 * code. AvpOpen or AvpOpenMemory yields an opaque handle, and every later call except
 * AvpInitialize takes that handle to read file info, seek or read frames until AvpClose releases
 * it.
 */
using Basic.Parsing.ContentLevel;

using System;

using System.Runtime.InteropServices;



using System.Runtime.CompilerServices;

internal static class AvpNative
{
  private const string LibraryName = "McLibav";
  [System.Runtime.InteropServices.DllImport(@"McLibav", EntryPoint = @"avpInitialize", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern void AvpInitialize();

  /// <summary>
  /// CharSet.Ansi marshals fileName as a narrow string, so characters outside the system code page
  /// can be lost.
  /// </summary>
  [System.Runtime.InteropServices.DllImport(@"McLibav", EntryPoint = @"avpOpen", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern Basic.Parsing.ContentLevel.AviParser.Status AvpOpen(string fileName, out System.IntPtr handle);

  /// <summary>
  /// Only a raw address and an int length cross the boundary, so buffer must point at memory the
  /// garbage collector will not move.
  /// </summary>
  [System.Runtime.InteropServices.DllImport(@"McLibav", EntryPoint = @"avpOpenMemory", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern Basic.Parsing.ContentLevel.AviParser.Status AvpOpenMemory(System.IntPtr buffer, int length, out System.IntPtr handle);

  [System.Runtime.InteropServices.DllImport(@"McLibav", EntryPoint = @"avpClose", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern Basic.Parsing.ContentLevel.AviParser.Status AvpClose(System.IntPtr handle);

  /// <summary>
  /// info is marshalled as AviFileInfo, an int then a double, so the field order must match the
  /// native struct.
  /// </summary>
  [System.Runtime.InteropServices.DllImport(@"McLibav", EntryPoint = @"avpGetFileInfo", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern Basic.Parsing.ContentLevel.AviParser.Status AvpGetFileInfo(System.IntPtr handle, out AviFileInfo info);

  /// <summary>
  /// positionSeconds uses seconds, as DurationSeconds does.
  /// </summary>
  [System.Runtime.InteropServices.DllImport(@"McLibav", EntryPoint = @"avpSeekNearestKeyframe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern Basic.Parsing.ContentLevel.AviParser.Status AvpSeekNearestKeyframe(System.IntPtr handle, double positionSeconds);

  /// <summary>
  /// The frame comes back as a raw pointer and size, so the caller copies frameSize bytes from
  /// frameData itself.
  /// </summary>
  [System.Runtime.InteropServices.DllImport(@"McLibav", EntryPoint = @"avpReadNextVideoFrame", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public static extern Basic.Parsing.ContentLevel.AviParser.Status AvpReadNextVideoFrame(System.IntPtr handle, out System.IntPtr frameData, out int frameSize, out double timestamp);
}
