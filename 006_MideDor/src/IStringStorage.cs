/*
 * Declares a key-value string store that can also post data to a URL, Cdecl P/Invoke bindings to a
 * native correction library, and a byte-packed frame header. The native calls work through an
 * opaque handle: Create returns it and takes two callbacks, the mode, PlayFile and Stop calls take
 * it, and Destroy releases it.
 */
using System;
using System.Runtime.InteropServices;
using MideDor.DevCon.Panasonic.Models.SD;

public interface IStringStorage
{
	string ReadValueOrDefault(string key, string defaultValue);

	string ReadValue(string key);

	void WriteValue(string key, string value);

	void Remove(string key);

	string PostAndRead(string url, string data);

	void PostAsync(string url, string data);
}

internal static class PanasonicCorrectionNative
{
	private const string LibraryName = "PanasonicCorrectionLibrary.dll";

	public const int LibraryVersionCode = 1025;

	/// <summary>
	/// The caller must keep both delegates referenced until Destroy, because the garbage collector
	/// cannot see the native side's pointers to them.
	/// </summary>
	[DllImport("PanasonicCorrectionLibrary.dll", EntryPoint = "Create", CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr Create(BitmapReadyCallback bitmapReady, ErrorCallback error);

	[DllImport("PanasonicCorrectionLibrary.dll", EntryPoint = "Destroy", CallingConvention = CallingConvention.Cdecl)]
	public static extern void Destroy(IntPtr handle);

	[DllImport("PanasonicCorrectionLibrary.dll", EntryPoint = "SetDistortionMode", CallingConvention = CallingConvention.Cdecl)]
	public static extern void SetDistortionMode(IntPtr handle, CorrectDistortionMode mode);

	[DllImport("PanasonicCorrectionLibrary.dll", EntryPoint = "SetStabilizationMode", CallingConvention = CallingConvention.Cdecl)]
	public static extern void SetStabilizationMode(IntPtr handle, StabilizationMode mode);

	/// <summary>
	/// CharSet.Unicode marshals both strings as UTF-16 wide strings.
	/// </summary>
	[DllImport("PanasonicCorrectionLibrary.dll", EntryPoint = "PlayFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
	public static extern void PlayFile(IntPtr handle, string fileName, string argument, int value);

	[DllImport("PanasonicCorrectionLibrary.dll", EntryPoint = "Stop", CallingConvention = CallingConvention.Cdecl)]
	public static extern void Stop(IntPtr handle);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void BitmapReadyCallback(IntPtr bitmap, int size);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void ErrorCallback(string message, int errorCode);
}

/// <summary>
/// Pack = 1 gives a 20-byte layout: three ints, two ushorts, then ValueD at offset 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct CameraRawFrameHeader
{
	public int ValueA;

	public int ValueB;

	public int ValueC;

	public ushort ShortA;

	public ushort ShortB;

	public int ValueD;
}
