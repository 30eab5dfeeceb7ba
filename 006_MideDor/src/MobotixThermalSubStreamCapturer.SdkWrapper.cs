/*
 * Declares the P/Invoke entry point into the native thermal SDK wrapper, along with the three
 * callback signatures it calls back with: a temperature grid, a BGRA frame and a bool stall check.
 */
using System;
using System.Runtime.InteropServices;

internal class MobotixThermalSdk
{
	public delegate void TemperatureCallback(IntPtr temps, uint width, uint height);

	public delegate void BgraFrameCallback(IntPtr bgraImageBytesPointer, uint width, uint height);

	public delegate bool StallCheckCallback();

	private const string SdkWrapperLibraryName = "MobotixThermalSdkWrapper.dll";

	[DllImport(SdkWrapperLibraryName)]
	public static extern int Connect(
		[MarshalAs(UnmanagedType.LPStr)] string host,
		[MarshalAs(UnmanagedType.LPStr)] string user,
		[MarshalAs(UnmanagedType.LPStr)] string pass,
		TemperatureCallback temperaturesDelegate,
		BgraFrameCallback rawJpegDelegate,
		StallCheckCallback indicatorDelegate);
}
