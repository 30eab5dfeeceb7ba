/*
 * Declares native McLibav functions for reading video from a file or from memory through an opaque
 * handle. Open yields the handle, which the info, seek, frame-read and close calls then take, and
 * each call except Initialize returns an AviParser.Status.
 */
using System;
using System.Runtime.InteropServices;
using Basic.Parsing.ContentLevel;

/// <summary>
/// Объявление дополнительных функций из mcLibav.dll.
/// </summary>
internal static class LibavNativeMethods
{
    private const string LibraryName = "McLibav";

    [DllImport(LibraryName, EntryPoint = "avpInitialize", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Initialize();

    /// <summary>
    /// The file name is marshalled as an ANSI string.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "avpOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status Open(string fileName, out IntPtr handle);

    [DllImport(LibraryName, EntryPoint = "avpOpenMemory", CallingConvention = CallingConvention.Cdecl)]
    public static extern
        AviParser.Status OpenMemory(IntPtr data, int size, out IntPtr handle);

    [DllImport(LibraryName, EntryPoint = "avpClose", CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status Close(IntPtr handle);

    [DllImport(LibraryName, EntryPoint = "avpGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
    public static extern
        AviParser.Status GetFileInfo(IntPtr handle, out FrameInfo info);

    [DllImport(LibraryName, EntryPoint = "avpSeekNearestKeyframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern
        AviParser.Status SeekNearestKeyframe(IntPtr handle, double position);

    /// <summary>
    /// Returns the frame as a native pointer with its size and timestamp. The bytes stay in native
    /// memory unless the caller copies them.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "avpReadNextVideoFrame", CallingConvention = CallingConvention.Cdecl)]
    public static extern
        AviParser.Status ReadNextVideoFrame(
            IntPtr handle, out IntPtr frameData, out int frameSize, out double timestamp);
}
