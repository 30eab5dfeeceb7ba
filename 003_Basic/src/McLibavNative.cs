/*
 * Binds functions of the native McLibav media parser. The sequence is an initialize call, then
 * opening a file path or a memory buffer to get a parse context handle, then querying file info,
 * seeking to the nearest keyframe and reading video frames, and finally closing the context. Every
 * call except Initialize returns an AviParser.Status.
 */
using System;
using System.Runtime.InteropServices;
using Basic.Parsing.ContentLevel;

internal static class McLibavNative
{
    const string DLL_PATH = "McLibav";

    #region declare external methods

    [DllImport(DLL_PATH, EntryPoint = "avpInitialize", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Initialize();

    /// <summary>
    /// The path is marshaled as an ANSI string.
    /// </summary>
    [DllImport(DLL_PATH, EntryPoint = "avpOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status Open(string path, out IntPtr parseContext);

    [DllImport(DLL_PATH, EntryPoint = "avpOpenMemory", CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status OpenMemory(IntPtr buffer, int bufferLength, out IntPtr parseContext);

    [DllImport(DLL_PATH, EntryPoint = "avpClose", CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status Close(IntPtr parseContext);

    [DllImport(DLL_PATH, EntryPoint = "avpGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status GetFileInfo(IntPtr parseContext, out MediaFileInfo fileInfo);

    [DllImport(DLL_PATH, EntryPoint = "avpSeekNearestKeyframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status SeekNearestKeyframe(IntPtr parseContext, double timestampMs);
    
    /// <summary>
    /// Reports the frame's image pointer, image size and timestamp in milliseconds through out
    /// parameters.
    /// </summary>
    [DllImport(DLL_PATH, EntryPoint = "avpReadNextVideoFrame", CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status ReadNextVideoFrame(IntPtr parseContext, out IntPtr pImage, 
		out int imageSize, out double pTimestampMs);
    #endregion
}
