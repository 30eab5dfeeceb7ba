/*
 * Declares the StdCall entry points of the native dewarping library. An engine first calls one of
 * the three init functions to fill its handle. It then passes that same handle by reference to
 * SetDewarpParams and Process, and finally to Dispose. Process takes a source image, a target
 * image and the parameters, all as structs passed by reference, and returns nothing, so failures
 * show only as exceptions.
 */
#pragma warning disable 1591
using System;
using System.Runtime.InteropServices;

public class DewarpNative
{
    public const string LibraryName = "fed64.dll";

    [DllImport(LibraryName, EntryPoint = "VPInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void VPInit(ref IntPtr p0);

    [DllImport(LibraryName, EntryPoint = "QVInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void QVInit(ref IntPtr p0);

    [DllImport(LibraryName, EntryPoint = "DPInit", CallingConvention = CallingConvention.StdCall)]
    public static extern void DPInit(ref IntPtr p0);

    [DllImport(LibraryName, EntryPoint = "SetDewarpParams", CallingConvention = CallingConvention.StdCall)]
    public static extern void SetDewarpParams(ref IntPtr p0, ref DewarpParams p1);

    [DllImport(LibraryName, EntryPoint = "Process", CallingConvention = CallingConvention.StdCall)]
    public static extern void Process(ref IntPtr p0,
        ref DewarpImage p1, ref DewarpImage p2, ref DewarpParams p3);

    [DllImport(LibraryName, EntryPoint = "Dispose", CallingConvention = CallingConvention.StdCall)]
    public static extern void Dispose(ref IntPtr p0);
}
