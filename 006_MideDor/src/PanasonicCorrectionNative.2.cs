/*
 * Binds a native correction library through P/Invoke using the Cdecl convention. Create receives a
 * bitmap callback and a message callback and returns an IntPtr handle, which each other function
 * takes as its first argument. PlayFile marshals its two strings as UTF-16 because of
 * CharSet.Unicode.
 */
using System;
using System.Runtime.InteropServices;

internal static class PanasonicCorrectionNative
{
    private const string LibraryName = "PanasonicCorrectionLibrary.dll";

    public const int DefaultFlags = 1025;

    /// <summary>
    /// Keep both delegate instances referenced for as long as the handle is in use, because the
    /// marshaller does not root them and a collected delegate would leave native code calling a
    /// freed thunk.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "Create", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr Create(BitmapCallback p0, MessageCallback p1);

    [DllImport(LibraryName, EntryPoint = "Destroy", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Destroy(IntPtr p0);

    [DllImport(LibraryName, EntryPoint = "SetDistortionMode", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDistortionMode(IntPtr p0, MideDor.DevCon.Panasonic.Models.SD.CorrectDistortionMode p1);

    [DllImport(LibraryName, EntryPoint = "SetStabilizationMode", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetStabilizationMode(IntPtr p0, MideDor.DevCon.Panasonic.Models.SD.StabilizationMode p1);

    [DllImport(LibraryName, EntryPoint = "PlayFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern void PlayFile(IntPtr p0, string p1, string p2, int p3);

    [DllImport(LibraryName, EntryPoint = "Stop", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Stop(IntPtr p0);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MessageCallback(string message, int errorCode);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BitmapCallback(IntPtr bitmap, int size);
}
