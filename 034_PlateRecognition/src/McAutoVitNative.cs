/*
 * Declares the P/Invoke entry points into a native plate-recognition library, all using the cdecl
 * calling convention. Module load and unload take a path, while every other call except
 * CreateRecognizer takes the opaque handle it returns. A caller creates a recognizer for a frame
 * size, configures it through the setters, runs ProcessX per frame, and destroys the handle when
 * finished. ProcessX reports plates through a pointer and count passed by ref, and FreePlateX
 * takes that same pointer and count back.
 */
using System.Runtime.InteropServices;
internal static class McAutoVitNative {
    /// <summary>
    /// Both strings are marshalled as LPStr, so the native side receives null-terminated ANSI
    /// copies rather than UTF-16 text.
    /// </summary>
    [DllImport("McAutoVit.dll", EntryPoint = "McLoadModule", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool LoadModule([MarshalAs(UnmanagedType.LPStr)] string modulePath, [MarshalAs(UnmanagedType.LPStr)] string options);
    
    [DllImport("McAutoVit.dll", EntryPoint = "McUnLoadModule", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool UnloadModule([MarshalAs(UnmanagedType.LPStr)] string modulePath);
    
    [DllImport("McAutoVit.dll", EntryPoint = "CreateRecognizer", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint CreateRecognizer(uint width, uint height);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetCountryTemplateEx", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetCountryTemplateEx(nint handle, nint countries);
    
    [DllImport("McAutoVit.dll", EntryPoint = "DestroyRecognizer", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool DestroyRecognizer(nint handle);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetDebugLogging", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetDebugLogging(nint handle, [MarshalAs(UnmanagedType.Bool)] bool enabled);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetAnalisedZones", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetAnalisedZones(nint handle, int zoneCount, nint zones);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetScaleFactor", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetScaleFactor(nint handle, double scaleX, double scaleY);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetPlateSizeMax", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetPlateSizeMax(nint handle, int size);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetPlateSizeMin", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetPlateSizeMin(nint handle, int size);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetPlateExtraAngleAnalise", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetPlateExtraAngleAnalise(nint handle, bool enabled);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetPlateProbabilityMin", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetPlateProbabilityMin(nint handle, uint probability);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetPlateStarMax", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetPlateStarMax(nint handle, uint count);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetDynamicOutputFrameCount", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetDynamicOutputFrameCount(nint handle, uint count);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetDynamicOutputTimeOut", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetDynamicOutputTimeOut(nint handle, long timeout);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetDynamicDurationWithoutAccess", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetDynamicDurationWithoutAccess(nint handle, long duration);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetDynamicComparableTimeMax", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetDynamicComparableTimeMax(nint handle, long time);
    
    [DllImport("McAutoVit.dll", EntryPoint = "SetDynamicComparableSymbolsMin", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool SetDynamicComparableSymbolsMin(nint handle, uint count);
    
    [DllImport("McAutoVit.dll", EntryPoint = "ProcessX", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ProcessX(nint handle, nint image, int width, int height, uint pixelFormat, long timestamp, uint frameNumber, ref nint plates, ref int plateCount);
    
    [DllImport("McAutoVit.dll", EntryPoint = "FreePlateX", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool FreePlateX(ref nint plates, int plateCount);
}
