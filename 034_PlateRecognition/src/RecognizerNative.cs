/*
 * Declares the managed entry points into the native McAutoVit.dll plate recogniser. All of them
 * use the C calling convention and ANSI strings. CreateRecognizer hands back an IntPtr handle, and
 * every setter, ProcessX and DestroyRecognizer take that handle as rec, so the handle must exist
 * before any of them is called. ProcessX returns a plate buffer and its count through ref
 * parameters, and FreePlateX takes that same pointer and count back.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Every signature must match the native export exactly. A wrong parameter type or calling
/// convention corrupts the stack or the arguments, and the compiler does not report it.
/// </summary>
internal static class RecognizerNative
{
    #region loadUnload

    /// <summary>
    /// The LPStr marshalling turns each .NET string into a null-terminated ANSI buffer for the
    /// duration of the call. Characters outside the system code page are replaced during that
    /// conversion.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern bool McLoadModule(
            [MarshalAs(UnmanagedType.LPStr)]string domaindatafilename,
            [MarshalAs(UnmanagedType.LPStr)]string dllpath);

    /// <summary>
    /// Takes only the domain data file name, so the name passed here must equal the one given to
    /// McLoadModule.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern bool McUnLoadModule(
        [MarshalAs(UnmanagedType.LPStr)]string domaindatafilename);

    #endregion

    /// <summary>
    /// A zero IntPtr is the only failure signal visible on the managed side, so callers should
    /// check the handle before passing it on.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CreateRecognizer(
                        uint threadsCount, uint processSequential);

    /// <summary>
    /// Both arguments are raw pointers, so the caller must keep the template memory valid and laid
    /// out as the native side expects while the call runs.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetCountryTemplateEx(
                            IntPtr rec, IntPtr templ);

    #region Settings
    /// <summary>
    /// After this call the handle is never valid again, so no setter or ProcessX may use it
    /// afterwards.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean DestroyRecognizer(
                        IntPtr rec);

    /// <summary>
    /// A Boolean return without MarshalAs is marshalled as a 4-byte Win32 BOOL by default. That
    /// also applies to the returns throughout this class.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetDebugLogging(
                        IntPtr rec,
                        [MarshalAs(UnmanagedType.Bool)]Boolean debugLog);

    /// <summary>
    /// regions is an unmanaged block that the caller must fill and pin. regionsCount tells the
    /// native side how many elements to read from it.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetAnalisedZones(
                        IntPtr rec,
                        Int32 regionsCount,
                        IntPtr regions);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetScaleFactor(
                        IntPtr rec,
                        double symbolsMinScale,
                        double plateScale);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetPlateSizeMax(
                        IntPtr rec,
                        Int32 sizeMax);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetPlateSizeMin(
                        IntPtr rec,
                        Int32 sizeMin);

    /// <summary>
    /// Without MarshalAs this Boolean is still marshalled as a 4-byte BOOL, the same as the
    /// explicit UnmanagedType.Bool in SetDebugLogging.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetPlateExtraAngleAnalise(
                        IntPtr rec,
                        Boolean extraAngle);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetPlateProbabilityMin(
                        IntPtr rec,
                        UInt32 probabilityMin);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetPlateStarMax(
                        IntPtr rec,
                        UInt32 starsMax);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetDynamicOutputFrameCount(
                        IntPtr rec,
                        UInt32 dynamicOutputFrameCount);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetDynamicOutputTimeOut(
                        IntPtr rec,
                        Int64 dynamicOutputTimeOut);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetDynamicDurationWithoutAccess(
                        IntPtr rec,
                        Int64 dynamicDurationWithoutAccess);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetDynamicComparableTimeMax(
                        IntPtr rec,
                        Int64 dynamicComparableTimeMax);

    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean SetDynamicComparableSymbolsMin(
                        IntPtr rec,
                        UInt32 dynamicComparableSymbolsMin);


    #endregion

    /// <summary>
    /// The image is passed as a raw pointer with width, height and stride. A wrong stride makes the
    /// native side read past or misalign the rows. The Int32 result is returned as is, and
    /// platesout and platescount are written by the callee.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 ProcessX(
                        IntPtr rec,
                        IntPtr pimage,
                        Int32 width,
                        Int32 height,
                        UInt32 stride,
                        Int64 timestamp,
                        UInt32 framesFromLost,
                        ref IntPtr platesout,
                        ref Int32 platescount);

    /// <summary>
    /// Pass the platesout and platescount values filled by ProcessX. Passing a different count or
    /// freeing twice hands the native side a mismatched buffer.
    /// </summary>
    [DllImport("McAutoVit.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean FreePlateX(
                        ref IntPtr plates,
                        Int32 platescount);
}
