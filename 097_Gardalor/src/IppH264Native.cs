/*
 * Declares cdecl P/Invoke entry points into the native ippH264Decoder library for H.264 decoding,
 * resizing and YCbCr420-to-BGR conversion, plus three managed helpers. The decoder entry points
 * work on raw pointers to a decoder handle and three buffer handles. InitilizeH264Decoder and its
 * Ex variant take pointers to these four, and DecodeFrame and FreeH264Decoder take the same four,
 * so a caller keeps them together from initialization to release. ResizeImage and
 * ConvertYCbCrToBgr pin managed arrays and forward them to Resize and YCbCr420_To_BGR.
 * ToMpeg4FrameType only maps integer coding types onto an enum.
 */
using System;
using System.Runtime.InteropServices;
using QuabeTec.PlatformInvoke;


public static class IppH264Native
{
    /// <summary>
    /// Every DllImport below resolves against this one library name, so changing it retargets all
    /// entry points at once.
    /// </summary>
    private const string NativeLibraryName = "ippH264Decoder";

    [DllImport(NativeLibraryName, EntryPoint = "Resize", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int Resize(
            byte* src, int srcWidth, int srcHeight, int srcWidthStep,
            byte* dst, int dstWidth, int dstHeight, int dstWidthStep,
            int bytesPerPixel);

    [DllImport(NativeLibraryName, EntryPoint = "InitilizeH264Decoder", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int InitilizeH264Decoder(
        byte* configData, uint configDataSize, IntPtr* handle,
        IntPtr* bufferIppHandle, IntPtr* bufferCpHandle, IntPtr* bufferMemHandle);

    /// <summary>
    /// Same as InitilizeH264Decoder but with a deinterlacing method passed to the native side. The
    /// entry-point names keep their spelling because they must match the exported symbols.
    /// </summary>
    [DllImport(NativeLibraryName, EntryPoint = "InitilizeH264DecoderEx", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int InitilizeH264DecoderEx(
        byte* configData, uint configDataSize, IntPtr* handle,
        IntPtr* bufferIppHandle, IntPtr* bufferCpHandle, IntPtr* bufferMemHandle,
        IppDeinterlacingMethod DeinterlacingMethod);

    [DllImport(NativeLibraryName, EntryPoint = "FreeH264Decoder", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern void FreeH264Decoder(
        IntPtr* handle, IntPtr* bufferIppHandle, IntPtr* bufferCpHandle, IntPtr* bufferMemHandle);

    [DllImport(NativeLibraryName, EntryPoint = "DecodeHeader", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int DecodeHeader(
        byte* bitStreamData, uint bitStreamBytesCount, IntPtr* handle,
        int* outputWidth, int* outputHeight);

    /// <summary>
    /// The decoded picture comes back through pictureIppData as a native pointer rather than in a
    /// managed buffer.
    /// </summary>
    [DllImport(NativeLibraryName, EntryPoint = "DecodeFrame", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int DecodeFrame(
        byte* bitStreamData, uint bitStreamBytesCount, IntPtr* handle,
        IntPtr* bufferIppHandle, IntPtr* bufferCpHandle, IntPtr* bufferMemHandle,
        byte** pictureIppData, uint* outputWidth);

    [DllImport(NativeLibraryName, EntryPoint = "GetFrameWidth", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int GetFrameWidth(IntPtr* handle);

    [DllImport(NativeLibraryName, EntryPoint = "GetFrameHeight", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int GetFrameHeight(IntPtr* handle);

    [DllImport(NativeLibraryName, EntryPoint = "GetRenderWidth", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int GetRenderWidth(IntPtr* handle);

    [DllImport(NativeLibraryName, EntryPoint = "GetRenderHeight", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int GetRenderHeight(IntPtr* handle);

    [DllImport(NativeLibraryName, EntryPoint = "GetRenderColorFormat", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern IppColorFormat GetRenderColorFormat(IntPtr* handle);

    [DllImport(NativeLibraryName, EntryPoint = "GetRenderBytesPerPixel", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int GetRenderBytesPerPixel(IntPtr* handle);

    /// <summary>
    /// Takes the decoder handle and only the first buffer handle, unlike DecodeFrame, which takes
    /// all three.
    /// </summary>
    [DllImport(NativeLibraryName, EntryPoint = "SetRenderFormat", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int SetRenderFormat(IntPtr* handle, IntPtr* bufferIppHandle, int renderWidth, int renderHeight, IppColorFormat format);

    [DllImport(NativeLibraryName, EntryPoint = "YCbCr420_To_BGR", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern int YCbCr420_To_BGR(byte* pSrc, int width, int height, byte* pDst);

    /// <summary>
    /// Pins both arrays only for the duration of the native call and returns its status code
    /// unchanged. Taking &amp;src[0] throws IndexOutOfRangeException for an empty array and
    /// NullReferenceException for null. Array lengths are not checked against the given dimensions
    /// and steps.
    /// </summary>
    public static int ResizeImage(byte[] src, int srcWidth, int srcHeight, int srcWidthStep,
        byte[] dst, int dstWidth, int dstHeight, int dstWidthStep, int bytesPerPixel)
    {
        unsafe
        {
            fixed (byte* _src = &src[0])
            fixed (byte* _dst = &dst[0])
            {
                return IppH264Native.Resize(_src, srcWidth, srcHeight, srcWidthStep,
                                     _dst, dstWidth, dstHeight, dstWidthStep, bytesPerPixel);
            }
        }
    }


    public static Mpeg4FrameTypes ToMpeg4FrameType(int vopCodingType)
    {
        // Each frame kind accepts both its current and its deprecated coding value. For example,
        // DeprecatedB maps to B, and any value outside the six listed maps to Other.
        if (vopCodingType == (int)VopCodingTypes.P || vopCodingType == (int)VopCodingTypes.DeprecatedP)
            return Mpeg4FrameTypes.P;
        if (vopCodingType == (int)VopCodingTypes.B || vopCodingType == (int)VopCodingTypes.DeprecatedB)
            return Mpeg4FrameTypes.B;
        if (vopCodingType == (int)VopCodingTypes.I || vopCodingType == (int)VopCodingTypes.DeprecatedI)
            return Mpeg4FrameTypes.I;
        return Mpeg4FrameTypes.Other;
    }

    public static int ConvertYCbCrToBgr(byte[] pSrc, int width, int height, byte[] pDst)
    {
        // Stays -1 if the native call never completes. Native errors are returned as is, and
        // managed exceptions also yield -1.
        int error = -1;
        try
        {
            unsafe
            {
                // Fixing an array directly gives a null pointer for a null or empty array instead
                // of throwing, so that case reaches the native function.
                fixed (byte* _pSrc = pSrc, _pDst = pDst)
                {
                    error = IppH264Native.YCbCr420_To_BGR(_pSrc, width, height, _pDst);
                }
            }
        }
        catch (Exception e)
        {
            // The exception is logged and swallowed, so callers see only the -1 return code.
            ErrorLogger.LogError(e, "Ошибка при преобразовации цвета из YCbCr420 в BGR24");
            return -1;
        }
        return error;
    }
}
