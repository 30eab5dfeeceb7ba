/*
 * Declares the native tracking library's exported functions as managed methods, all using the
 * cdecl convention and taking a channel handle by reference. The shown callers first check
 * GetInitError, then clear and create a channel, set its parameters, submit a frame, and read the
 * results back. Results are read group by group: first the counts, then each group's description,
 * its blobs or raw blobs, and its contour points. Functions that return ChannelErrors or
 * MDErrorCode report failure through that value; the void ones report nothing, so their callers
 * cannot detect errors.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public class NativeMethods
{
    /// <summary>
    /// The platform loader resolves this file name on the first extern call, so a missing library
    /// only surfaces then, as a DllNotFoundException.
    /// </summary>
    public const string LibraryFileName = "rcore64.dll";

    /// <summary>
    /// Each binding is matched by its EntryPoint export name, not the C# method name, so a method
    /// can be renamed freely. A wrong EntryPoint throws EntryPointNotFoundException on first call,
    /// which VerifyLibraryInit rethrows.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f19", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors GetInitError();

    [DllImport(LibraryFileName, EntryPoint = "f20", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ReportInitError(int p0);

    /// <summary>
    /// The new channel handle comes back through the ref parameter; NativeTracker2.CreateChannel
    /// calls ClearChannelHandle on the same handle before this.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f21", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors CreateChannelNative(ref IntPtr handle, ref ChannelOptions options);

    [DllImport(LibraryFileName, EntryPoint = "f22", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors ClearChannelHandle(ref IntPtr handle);

    [DllImport(LibraryFileName, EntryPoint = "f23", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors GetBackParams(ref IntPtr handle, ref ChannelBackParams backOpt);

    [DllImport(LibraryFileName, EntryPoint = "f24", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors SetChannelParams(ref IntPtr handle, ref LibChannelParam param);

    [DllImport(LibraryFileName, EntryPoint = "f1", CallingConvention = CallingConvention.Cdecl)]
    public static extern ChannelErrors GetRecogResult(ref IntPtr handle, ref LibResult result);

    /// <summary>
    /// The struct travels both ways: the caller sets needCheckCallbackParams before the call, and
    /// the library fills in the counts and the other fields.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f2", CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetGroupsCount(ref IntPtr handle, ref GroupsCount cnt);

    [DllImport(LibraryFileName, EntryPoint = "f3", CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetGroupDescription(ref IntPtr handle, ref GroupDescription dsc, int groupInternalIndex);

    /// <summary>
    /// Both blob readers overwrite a Blob owned by the caller; NativeTracker2 reuses one Blob and
    /// copies it into a new BlobEx after each call.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f4", CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetBlob(ref IntPtr handle, ref Blob dsc, int groupId, int objectInternalIndex);

    [DllImport(LibraryFileName, EntryPoint = "f5", CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetRawBlob(ref IntPtr handle, ref Blob dsc, int groupId, int objectInternalIndex);

    /// <summary>
    /// Yields one contour point per call with no index, so the caller must make exactly
    /// contourLenght calls per group, in order, after reading that group's blobs.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f6", CallingConvention = CallingConvention.Cdecl)]
    public static extern void GetContourPoint(ref IntPtr p0, out int p1, out int p2);

    /// <summary>
    /// The raw buffer pointer must stay valid and pinned for the whole call, which requires unsafe
    /// code at the call site.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f7", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void LoadImageBuffer(ref IntPtr p0, void* p1, int p2,
        int p3);

    [DllImport(LibraryFileName, EntryPoint = "f8", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ResetChannel(ref IntPtr p0);

    [DllImport(LibraryFileName, EntryPoint = "f9", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetChannelOption(ref IntPtr p0, int p1);

    [DllImport(LibraryFileName, EntryPoint = "f10", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetChannelMode(ref IntPtr p0, int p1);

    /// <summary>
    /// The int array is marshalled as a pointer to its first element and is pinned only while the
    /// call runs.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f11", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetZoneCoordinates(ref IntPtr p0, int[] p1, int p2, int p3);

    [DllImport(LibraryFileName, EntryPoint = "f12", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetZoneRect(ref IntPtr p0, int p1, int p2, int p3, int p4);

    [DllImport(LibraryFileName, EntryPoint = "f13", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SubmitDetectionInfo(ref IntPtr p0, ref DetectionInfo p1);

    /// <summary>
    /// MDZoneInfo carries a raw map pointer; ObjectTracker.ResetMotionZones passes a one-byte 1×1
    /// map from inside a fixed block, right after ResetMotionDetector.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f14", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SubmitMDZoneInfo(ref IntPtr p0, ref MDZoneInfo p1);

    [DllImport(LibraryFileName, EntryPoint = "f15", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ResetMotionDetector(ref IntPtr p0);

    [DllImport(LibraryFileName, EntryPoint = "f16", CallingConvention = CallingConvention.Cdecl)]
    public static extern MDErrorCode GetMDResultInfo(ref IntPtr p0, ref MDResultInfo p1);

    [DllImport(LibraryFileName, EntryPoint = "f17", CallingConvention = CallingConvention.Cdecl)]
    public static extern MDErrorCode SubmitMDZoneDetectionInfo(ref IntPtr p0, ref MDZoneDetectionInfo p1);

    [DllImport(LibraryFileName, EntryPoint = "f18", CallingConvention = CallingConvention.Cdecl)]
    public static extern MDErrorCode GetMDObjectInfo(ref IntPtr p0, ref MDObjectInfo p1);

    /// <summary>
    /// Both pointers must point to caller-pinned memory large enough for what the library writes.
    /// </summary>
    [DllImport(LibraryFileName, EntryPoint = "f30", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void GetSceneMap(ref IntPtr p0, byte* p1, int* p2);
}
