/*
 * Declares a native connect call that reports temperature arrays and BGRA frame buffers through
 * callbacks and takes a boolean cancel callback.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

internal class MobotixThermalSdk
{
	private const string _dllFileName = "MobotixThermalSdkWrapper.dll";

	/// <summary>
	/// ThermalCameraProvider reads this buffer as four bytes per pixel, width times height pixels.
	/// </summary>
	public delegate void FrameCallback(IntPtr bgraImageBytesPointer, UInt32 width, UInt32 height);

	public delegate void TemperatureCallback(IntPtr temps, UInt32 width, UInt32 height);
	public delegate bool CancelCallback();

	[DllImport(_dllFileName, EntryPoint = "Connect")]
	public static extern int Connect(string ipAddress, string login, string password, TemperatureCallback writeTemps, FrameCallback writeFrameBuffer, CancelCallback cancelConnection);
}
