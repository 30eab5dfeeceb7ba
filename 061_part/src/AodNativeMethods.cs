/*
 * Declares the stdcall entry points of the native detector library, each taking the detector
 * handle by reference. The analyst treats a nonzero int return as failure. It calls InitAOD once
 * per zone, SetStartParams on the first frame, Process on every frame, then GetAodResult followed
 * by ClearAodResult for each successful read, and Dispose at shutdown. GetDebugInfo fills an
 * AodDebugInfo for the given handle.
 */
using System.Runtime.InteropServices;
public class AodNativeMethods {
    public const string LibraryName = @"aod64.dll";
    [DllImport(@"aod64.dll", EntryPoint = @"InitAOD", CallingConvention = CallingConvention.StdCall)]
    public static extern int InitAOD(ref nint detector);
    [DllImport(@"aod64.dll", EntryPoint = @"SetStartParams", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetStartParams(ref nint detector, ref AodStartParams startParams);
    [DllImport(@"aod64.dll", EntryPoint = @"Process", CallingConvention = CallingConvention.StdCall)]
    public static extern int Process(ref nint detector, ref AodFrameData frame);
    [DllImport(@"aod64.dll", EntryPoint = @"GetAODResult", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetAodResult(ref nint detector, ref AodResult result);
    [DllImport(@"aod64.dll", EntryPoint = @"ClearAODResult", CallingConvention = CallingConvention.StdCall)]
    public static extern void ClearAodResult(ref nint detector, ref AodResult result);
    [DllImport(@"aod64.dll", EntryPoint = @"Dispose", CallingConvention = CallingConvention.StdCall)]
    public static extern void Dispose(ref nint detector);
    [DllImport(@"aod64.dll", EntryPoint = @"GetDebugInfo", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetDebugInfo(ref nint detector, ref AodDebugInfo debugInfo);
}
