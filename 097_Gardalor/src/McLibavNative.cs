/*
 * Declares Cdecl P/Invoke bindings into the native McLibav library for a decoder. The decoder is
 * created for a codec, given an output frame format, fed input and extradata buffers, decoded,
 * queried for size and format, copied out and freed. Every call except GetPicInfo takes the
 * decoder handle by ref, so native code may read and overwrite the caller's variable.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.PlatformInvoke.FFmpeg;

internal static class McLibavNative
{
	private const string LibraryName = "McLibav";
	

	/// <summary>
	/// The handle variable is passed by ref so the native side can store the created decoder in it.
	/// The int result is passed back unchanged.
	/// </summary>
	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int CreateEX(ref IntPtr decoder, FFmpegCodecId codecId);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int SetOutFrameFormat(ref IntPtr decoder,  SwsFlags flags, FFmpegPixelFormat pixelFormat, int width, int height );
	
	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int Init(ref IntPtr decoder);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetWidth(ref IntPtr decoder);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetHeight(ref IntPtr decoder);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern FFmpegPixelFormat GetOutPixelFormat(ref IntPtr decoder);

	/// <summary>
	/// SetInputBuffer and SetExtradataBuffer take raw pointers with uint sizes, so the caller must
	/// pin managed arrays or copy them to unmanaged memory for the duration of the call.
	/// </summary>
	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int SetInputBuffer(ref IntPtr decoder, IntPtr buffer, uint bufferSize);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int SetExtradataBuffer(ref IntPtr decoder, IntPtr extra, uint extraSize);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int Decode(ref IntPtr decoder);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetOutBufferSize(ref IntPtr decoder);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int FillOutBuffer(ref IntPtr decoder, IntPtr data, uint size);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int FreeDecoder(ref IntPtr decoder);

	/// <summary>
	/// GetPicInfo is the only call that takes the handle by value. Its bool return uses default
	/// marshaling as a 4-byte Win32 BOOL.
	/// </summary>
	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern bool GetPicInfo(IntPtr decoder);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetOriginalWidth(ref IntPtr decoder);

	[DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetOriginalHeight(ref IntPtr decoder);
}
