/*
 * Declares the native entry points and callback signatures of a correction library. Create returns
 * an IntPtr handle built from an image callback and an error callback, and every other function
 * takes that handle as its first argument, so Create must succeed before any of them are called.
 */
using System.Runtime.InteropServices;
using MideDor.DevCon.Panasonic.Models.SD;

internal static class PanasonicCorrectionNative {
    
    private const string LibraryName = "PanasonicCorrectionLibrary.dll";
    
    public const int DefaultBufferSize = 1025;
    
    /// <summary>
    /// Both delegates are marshaled to native function pointers, so the caller must keep them
    /// referenced for as long as native code may invoke them, or the garbage collector can collect
    /// them.
    /// </summary>
    [DllImport(LibraryName, EntryPoint="Create", CallingConvention=CallingConvention.Cdecl)]
    public static extern System.IntPtr Create(ImageCallback p0, ErrorCallback p1);
    
    [DllImport(LibraryName, EntryPoint="Destroy", CallingConvention=CallingConvention.Cdecl)]
    public static extern void Destroy(System.IntPtr p0);
    
    [DllImport(LibraryName, EntryPoint="SetDistortionMode", CallingConvention=CallingConvention.Cdecl)]
    public static extern void SetDistortionMode(System.IntPtr p0, CorrectDistortionMode p1);
    
    [DllImport(LibraryName, EntryPoint="SetStabilizationMode", CallingConvention=CallingConvention.Cdecl)]
    public static extern void SetStabilizationMode(System.IntPtr p0, StabilizationMode p1);
    
    /// <summary>
    /// CharSet.Unicode marshals both string arguments as UTF-16 wide strings, unlike
    /// ErrorCallback's default ANSI string.
    /// </summary>
    [DllImport(LibraryName, EntryPoint="PlayFile", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
    public static extern void PlayFile(System.IntPtr p0, string p1, string p2, int p3);
    
    [DllImport(LibraryName, EntryPoint="Stop", CallingConvention=CallingConvention.Cdecl)]
    public static extern void Stop(System.IntPtr p0);
    
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ErrorCallback(string message, int errorCode);
    
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ImageCallback(System.IntPtr bitmap, int size);
}
