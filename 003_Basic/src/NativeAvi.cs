/*
 * Declares the native entry points of the McLibav AVI parser. Opening a file by name or a memory
 * block hands back a handle through an out parameter; that handle is then passed to the file-info,
 * seek and frame-reading calls and finally released with AvpClose. Every call except AvpInitialize
 * reports an AviParser.Status.
 */
using System;
using System.Runtime.InteropServices;
using Basic.Parsing.ContentLevel;
using AviParser = Basic.Parsing.ContentLevel.AviParser;

// ReSharper disable once CheckNamespace
internal static class NativeAvi
{
	private const string LibraryName = "McLibav";

	[DllImport("McLibav", EntryPoint = "avpInitialize", CallingConvention = CallingConvention.Cdecl)]
	public static extern void AvpInitialize();

	/// <summary>
	/// The file name is marshalled as an ANSI string.
	/// </summary>
	[DllImport("McLibav", EntryPoint = "avpOpen", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
	public static extern AviParser.Status AvpOpen(string fileName, out IntPtr handle);

	[DllImport("McLibav", EntryPoint = "avpOpenMemory", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status AvpOpenMemory(IntPtr data, int size, out IntPtr handle);

	[DllImport("McLibav", EntryPoint = "avpClose", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status AvpClose(IntPtr handle);

	[DllImport("McLibav", EntryPoint = "avpGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status AvpGetFileInfo(IntPtr handle, out AviFileInfo fileInfo);

	[DllImport("McLibav", EntryPoint = "avpSeekNearestKeyframe", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status AvpSeekNearestKeyframe(IntPtr handle, double time);

	/// <summary>
	/// Frame bytes come back as a raw pointer plus a size, so the caller must copy them out with
	/// Marshal before using them.
	/// </summary>
	[DllImport("McLibav", EntryPoint = "avpReadNextVideoFrame", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status AvpReadNextVideoFrame(IntPtr handle, out IntPtr frameData, out int frameSize, out double frameTime);
}
