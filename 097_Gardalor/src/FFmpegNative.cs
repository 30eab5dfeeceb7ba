/*
 * Declares P/Invoke entry points into the native McLibav library for a video decoder, all using
 * the cdecl calling convention. A decoder is an opaque IntPtr handle. Almost every call takes it
 * by ref, so the native side can both read and overwrite the caller's variable. GetPicInfo is the
 * only call that takes it by value, and the two buffer-size helpers take no handle. Input,
 * extradata and packet bytes pass as raw pointers with UInt32 sizes, and plane data comes back
 * through plane and stride arrays that the caller allocates.
 */
using System;
using System.Runtime.InteropServices;

internal static class FFmpegNative
{
    private const string LibraryName = "McLibav";

    /// <summary>
    /// Binds to the native export CreateEX. Passing the handle by ref lets the native code write
    /// the new decoder handle into the caller's variable.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "CreateEX", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CreateDecoder(ref IntPtr decoder, Gardalor.PlatformInvoke.FFmpeg.FFmpegCodecId codecId);
    /// <summary>
    /// Passes the scaling flags, the target pixel format and the output width and height for frames
    /// taken from this decoder.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "SetOutFrameFormat", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetOutFrameFormat(ref IntPtr decoder, Gardalor.PlatformInvoke.FFmpeg.SwsFlags flags, Gardalor.PlatformInvoke.FFmpeg.FFmpegPixelFormat pixelFormat, int width, int height);
    [DllImport("McLibav", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
    public static extern int InitDecoder(ref IntPtr decoder);
    [DllImport("McLibav", EntryPoint = "GetWidth", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetWidth(ref IntPtr decoder);
    [DllImport("McLibav", EntryPoint = "GetHeight", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetHeight(ref IntPtr decoder);
    /// <summary>
    /// The planes and strides arrays are blittable, so they are pinned and the native code writes
    /// directly into them; they must be large enough for the format. The format, width and height
    /// are written back through ref.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "GetDecoderBackBufferUnsafe", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetDecoderBackBufferUnsafe(ref IntPtr decoder, IntPtr[] planes, Int32[] strides, ref Gardalor.PlatformInvoke.FFmpeg.FFmpegPixelFormat pixelFormat, ref int width, ref int height);
    /// <summary>
    /// Needs no decoder handle and computes only from the pixel format and dimensions, so it can
    /// run before any decoder exists.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "CalculateBufferSize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CalculateBufferSize(Gardalor.PlatformInvoke.FFmpeg.FFmpegPixelFormat pixelFormat, int width, int height);
    /// <summary>
    /// Fills the caller's planes and strides arrays with the layout for the given buffer, format
    /// and size, without a decoder handle.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "CalculatePlaneOffsetsAndStrides", CallingConvention = CallingConvention.Cdecl)]
    public static extern int CalculatePlaneOffsetsAndStrides(IntPtr buffer, Gardalor.PlatformInvoke.FFmpeg.FFmpegPixelFormat pixelFormat, int width, int height, IntPtr[] planes, Int32[] strides);
    [DllImport("McLibav", EntryPoint = "GetOutPixelFormat", CallingConvention = CallingConvention.Cdecl)]
    public static extern Gardalor.PlatformInvoke.FFmpeg.FFmpegPixelFormat GetOutPixelFormat(ref IntPtr decoder);
    /// <summary>
    /// The buffer is unmanaged memory owned by the caller and must stay valid for the whole call;
    /// the size is unsigned, so a negative int cast to it becomes a very large value.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "SetInputBuffer", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetInputBuffer(ref IntPtr decoder, IntPtr buffer, UInt32 size);
    [DllImport("McLibav", EntryPoint = "SetExtradataBuffer", CallingConvention = CallingConvention.Cdecl)]
    public static extern int SetExtradataBuffer(ref IntPtr decoder, IntPtr buffer, UInt32 size);
    [DllImport("McLibav", EntryPoint = "Decode", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 Decode(ref IntPtr decoder);
    [DllImport("McLibav", EntryPoint = "SendPacket", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 SendPacket(ref IntPtr decoder, IntPtr buffer, UInt32 size);
    [DllImport("McLibav", EntryPoint = "ReceiveFrame", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ReceiveFrame(ref IntPtr decoder);
    [DllImport("McLibav", EntryPoint = "GetOutBufferSize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetOutBufferSize(ref IntPtr decoder);
    [DllImport("McLibav", EntryPoint = "FillOutBuffer", CallingConvention = CallingConvention.Cdecl)]
    public static extern int FillOutBuffer(ref IntPtr decoder, IntPtr buffer, UInt32 size);
    [DllImport("McLibav", EntryPoint = "FreeDecoder", CallingConvention = CallingConvention.Cdecl)]
    public static extern int FreeDecoder(ref IntPtr decoder);
    /// <summary>
    /// The handle goes by value here, not by ref. The bool return is marshaled by default as a
    /// 4-byte Win32 BOOL.
    /// </summary>
    [DllImport("McLibav", EntryPoint = "GetPicInfo", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool GetPicInfo(IntPtr decoder);
    [DllImport("McLibav", EntryPoint = "GetOriginalWidth", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetOriginalWidth(ref IntPtr decoder);
    [DllImport("McLibav", EntryPoint = "GetOriginalHeight", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetOriginalHeight(ref IntPtr decoder);
}
