/*
 * Declares the StdCall entry points of the native dewarp library. Each of the six Init calls
 * writes a new handle through its ref argument. SetDewarpParams, Process and
 * ConvertCartesianToPolar then work on that handle, and Dispose frees it. The managed engines call
 * them in that order.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Class wrapper for the unmanaged library: fed64
/// </summary>
public class FeCpp
{
    /// <summary>
    /// Every DllImport here resolves against this name, so the library must be loadable under it
    /// when the first call is made.
    /// </summary>
    public const string DllName = "fed64.dll";

    [DllImport(DllName, EntryPoint = "VPInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void VPInit(ref IntPtr handle);

    [DllImport(DllName, EntryPoint = "WPInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void WPInit(ref IntPtr handle);

    [DllImport(DllName, EntryPoint = "WWPInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void WWPInit(ref IntPtr handle);

    [DllImport(DllName, EntryPoint = "QVInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void QVInit(ref IntPtr handle);

    [DllImport(DllName, EntryPoint = "DPInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void DPInit(ref IntPtr handle);

    [DllImport(DllName, EntryPoint = "CPInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void CPInit(ref IntPtr handle);

    /// <summary>
    /// Stores parameters on the native engine, apart from those passed to each Process call.
    /// </summary>
    [DllImport(DllName, EntryPoint = "SetDewarpParams", CallingConvention = CallingConvention.StdCall)]
    public static extern void SetDewarpParams(ref IntPtr handle, ref DewarpParams dewarpParams);

    /// <summary>
    /// Both NativeImage arguments carry raw pixel pointers, so their buffers must stay valid for
    /// the whole call.
    /// </summary>
    [DllImport(DllName, EntryPoint = "Process", CallingConvention = CallingConvention.StdCall)]
    public static extern void Process(ref IntPtr handle, ref NativeImage inImage, ref NativeImage outImage, ref DewarpParams dewarpParams);

    /// <summary>
    /// Returns the struct by value; the engines that override GetImageCoordsFromCartesianForWall
    /// forward to it directly.
    /// </summary>
    [DllImport(DllName, EntryPoint = "ConvertCartesianToPolar", CallingConvention = CallingConvention.StdCall)]
    public static extern PolarCoordinate ConvertCartesianToPolar(ref IntPtr handle, float x, float y);

    /// <summary>
    /// Takes the handle by ref, as the Init calls do; the managed caller skips this when the handle
    /// is zero.
    /// </summary>
    [DllImport(DllName, EntryPoint = "Dispose", CallingConvention = CallingConvention.StdCall)]
    public static extern void Dispose(ref IntPtr handle);
}
