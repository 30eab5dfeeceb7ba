/*
 * Cdecl bindings into the native McLibav decoder library. Nearly every function takes the decoder
 * handle as ref IntPtr, so the native side receives the address of the caller's variable and can
 * overwrite it. CreateEx fills that variable, and later calls pass the same variable back in. The
 * exception is GetPicInfo, which takes the IntPtr by value, so it cannot update the caller's
 * handle.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.PlatformInvoke.FFmpeg;

internal static class FFmpegDecoderNative
{
    private const string LibraryName = "McLibav";

    /// <summary>
    /// Because the handle is passed by ref, the caller's IntPtr variable, not a returned value,
    /// receives whatever the native side writes.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "CreateEX", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CreateEx(ref IntPtr p0, FFmpegCodecId p1);

    [DllImport("McLibav", EntryPoint = "SetOutFrameFormat", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetOutFrameFormat(ref IntPtr p0, SwsFlags p1, FFmpegPixelFormat p2, Int32 p3, Int32 p4);

    [DllImport("McLibav", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
    public static extern int Init(ref IntPtr p0);

    [DllImport("McLibav", EntryPoint = "GetWidth", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetWidth(ref IntPtr p0);

    [DllImport("McLibav", EntryPoint = "GetHeight", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetHeight(ref IntPtr p0);

    [DllImport("McLibav", EntryPoint = "GetOutPixelFormat", CallingConvention = CallingConvention.Cdecl)]
    public static extern FFmpegPixelFormat GetOutPixelFormat(ref IntPtr p0);

    [DllImport("McLibav", EntryPoint = "SetInputBuffer", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetInputBuffer(ref IntPtr p0, IntPtr p1, UInt32 p2);

    [DllImport("McLibav", EntryPoint = "SetExtradataBuffer", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetExtradataBuffer(ref IntPtr p0, IntPtr p1, UInt32 p2);

    [DllImport("McLibav", EntryPoint = "Decode", CallingConvention = CallingConvention.Cdecl)]
    public static extern int Decode(ref IntPtr p0);

    /// <summary>
    /// This returns a signed int, but FillOutBuffer takes a UInt32 length, so a caller must cast
    /// the value, and a negative value would wrap to a very large count.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "GetOutBufferSize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetOutBufferSize(ref IntPtr p0);

    [DllImport("McLibav", EntryPoint = "FillOutBuffer", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 FillOutBuffer(ref IntPtr p0, IntPtr p1, UInt32 p2);

    [DllImport("McLibav", EntryPoint = "FreeDecoder", CallingConvention = CallingConvention.Cdecl)]
    public static extern int FreeDecoder(ref IntPtr p0);

    /// <summary>
    /// With no MarshalAs attribute, the bool return is marshalled as a 4-byte Win32 BOOL, where any
    /// nonzero value reads as true.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "GetPicInfo", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool GetPicInfo(IntPtr p0);

    [DllImport("McLibav", EntryPoint = "GetOriginalWidth", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetOriginalWidth(ref IntPtr p0);

    [DllImport("McLibav", EntryPoint = "GetOriginalHeight", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetOriginalHeight(ref IntPtr p0);
}
