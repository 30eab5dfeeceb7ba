/*
 * Declares the platform-invoke bindings to the native tracker library, one static extern method
 * per exported entry point, all using cdecl and an entry point named like the method. Every
 * binding except the first two takes the channel handle by reference, so the native side can both
 * read and replace it. The class is unsafe because some bindings take raw pointers.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public unsafe class RcoreNativeMethods
{
    /// <summary>
    /// The runtime resolves the library when a binding is first called, so a missing DLL surfaces
    /// there as DllNotFoundException.
    /// </summary>
    public const string LibraryName = "rcore32.dll";

    /// <summary>
    /// A missing entry point throws EntryPointNotFoundException on first call, which
    /// InitializeLibrary rethrows.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "f19", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors f19();
    [DllImport(LibraryName, EntryPoint = "f20", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f20(int code);
    [DllImport(LibraryName, EntryPoint = "f21", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors f21(ref IntPtr handle, ref ChannelOptions options);
    [DllImport(LibraryName, EntryPoint = "f22", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors f22(ref IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "f23", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors f23(ref IntPtr handle, ref ChannelBackParams backOpt);
    [DllImport(LibraryName, EntryPoint = "f24", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors f24(ref IntPtr handle, ref LibChannelParam param);
    [DllImport(LibraryName, EntryPoint = "f1", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors f1(ref IntPtr handle, ref LibResult result);
    [DllImport(LibraryName, EntryPoint = "f2", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f2(ref IntPtr handle, ref GroupsCount cnt);
    [DllImport(LibraryName, EntryPoint = "f3", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f3(ref IntPtr handle, ref GroupDescription dsc, int groupInternalIndex);
    [DllImport(LibraryName, EntryPoint = "f4", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f4(ref IntPtr handle, ref Blob dsc, int groupId, int objectInternalIndex);
    [DllImport(LibraryName, EntryPoint = "f5", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f5(ref IntPtr handle, ref Blob dsc, int groupId, int objectInternalIndex);
    [DllImport(LibraryName, EntryPoint = "f6", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f6(ref IntPtr handle, out int x, out int y);
    /// <summary>
    /// The image is a raw pointer, so the caller must pin the buffer for the call.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "f7", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f7(ref IntPtr handle, void* img, int stride, int len);
    [DllImport(LibraryName, EntryPoint = "f8", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f8(ref IntPtr handle);
    [DllImport(LibraryName, EntryPoint = "f9", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f9(ref IntPtr handle, int pyrNo);
    [DllImport(LibraryName, EntryPoint = "f10", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f10(ref IntPtr handle,int pyrNo);
    /// <summary>
    /// The marshaler pins the Int32 array only while the call runs; the native side must not keep
    /// the pointer afterwards.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "f11", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f11(ref IntPtr handle, Int32[] img,int stride, int len);
    [DllImport(LibraryName, EntryPoint = "f12", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f12(ref IntPtr handle, int x1, int y1, int x2, int y2);
    [DllImport(LibraryName, EntryPoint = "f13", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f13(ref IntPtr handle, ref DetectionInfo info);
    /// <summary>
    /// MDZoneInfo carries a raw map pointer, which ResetDetectionZone keeps valid by making this
    /// call inside a fixed block.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "f14", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f14(ref IntPtr handle, ref MDZoneInfo info);
    [DllImport(LibraryName, EntryPoint = "f15", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f15(ref IntPtr handle);
    /// <summary>
    /// Unlike the channel bindings, these three return MDErrorCode rather than ChannelErrors.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "f16", CallingConvention = CallingConvention.Cdecl)]
    public static extern MDErrorCode f16(ref IntPtr handle, ref MDResultInfo info);
    [DllImport(LibraryName, EntryPoint = "f17", CallingConvention = CallingConvention.Cdecl)]
    public static extern MDErrorCode f17(ref IntPtr handle, ref MDZoneDetectionInfo info);
    [DllImport(LibraryName, EntryPoint = "f18", CallingConvention = CallingConvention.Cdecl)]
    public static extern MDErrorCode f18(ref IntPtr handle, ref MDObjectInfo info);
    /// <summary>
    /// Both the buffer and its length are raw pointers, so the caller supplies pinned memory for
    /// each.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "f30", CallingConvention = CallingConvention.Cdecl)]
    public static extern void f30(ref IntPtr handle, byte* img, int* len);
}
