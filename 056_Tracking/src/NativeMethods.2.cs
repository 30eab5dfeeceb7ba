/*
 * Declares the P/Invoke bindings to the native tracking library, each bound by export name with
 * the Cdecl convention. Channel setup calls return ChannelErrors, motion calls return MDErrorCode,
 * and the frame and readback calls return nothing, so their failures can't be seen from here.
 * Every call takes the channel handle by ref, which lets the native side write a new handle, as
 * channel creation does.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public class NativeMethods
{
	/// <summary>
	/// The DllImport attributes repeat the literal library name instead of using this constant, so
	/// changing the constant alone rebinds nothing.
	/// </summary>
	public const string LibraryName = "rcore32";

	[DllImport("rcore32", EntryPoint = "f19", CallingConvention = CallingConvention.Cdecl)]
	public static extern ChannelErrors InitLibrary();

	[DllImport("rcore32", EntryPoint = "f20", CallingConvention = CallingConvention.Cdecl)]
	public static extern void ReportChannelError(int errorCode);

	[DllImport("rcore32", EntryPoint = "f21", CallingConvention = CallingConvention.Cdecl)]
	public static extern ChannelErrors CreateChannelNative(ref IntPtr handle, ref ChannelOptions options);

	[DllImport("rcore32", EntryPoint = "f22", CallingConvention = CallingConvention.Cdecl)]
	public static extern ChannelErrors ResetChannel(ref IntPtr handle);

	[DllImport("rcore32", EntryPoint = "f23", CallingConvention = CallingConvention.Cdecl)]
	public static extern ChannelErrors GetBackParams(ref IntPtr handle, ref ChannelBackParams backOpt);

	[DllImport("rcore32", EntryPoint = "f24", CallingConvention = CallingConvention.Cdecl)]
	public static extern ChannelErrors SetChannelParams(ref IntPtr handle, ref LibChannelParam param);

	[DllImport("rcore32", EntryPoint = "f1", CallingConvention = CallingConvention.Cdecl)]
	public static extern ChannelErrors GetResult(ref IntPtr handle, ref LibResult result);

	[DllImport("rcore32", EntryPoint = "f2", CallingConvention = CallingConvention.Cdecl)]
	public static extern void GetGroupsCount(ref IntPtr handle, ref GroupsCount cnt);

	/// <summary>
	/// ChannelNative reads a frame's results through these calls after ProcessFrame: first the
	/// count, then for each group its description, blobs, raw blobs and contour points.
	/// </summary>
	[DllImport("rcore32", EntryPoint = "f3", CallingConvention = CallingConvention.Cdecl)]
	public static extern void GetGroupDescription(ref IntPtr handle, ref GroupDescription dsc, int groupInternalIndex);

	/// <summary>
	/// Blobs are addressed by group id and by an index from 0 up to the description's blob count;
	/// raw blobs use the raw blob count.
	/// </summary>
	[DllImport("rcore32", EntryPoint = "f4", CallingConvention = CallingConvention.Cdecl)]
	public static extern void GetBlob(ref IntPtr handle, ref Blob dsc, int groupId, int objectInternalIndex);

	[DllImport("rcore32", EntryPoint = "f5", CallingConvention = CallingConvention.Cdecl)]
	public static extern void GetRawBlob(ref IntPtr handle, ref Blob dsc, int groupId, int objectInternalIndex);

	/// <summary>
	/// Takes no index; ChannelNative calls it once per contour point in sequence to walk the
	/// contour.
	/// </summary>
	[DllImport("rcore32", EntryPoint = "f6", CallingConvention = CallingConvention.Cdecl)]
	public static extern void GetContourPoint(ref IntPtr handle, out int x, out int y);

	/// <summary>
	/// The caller must keep the buffer pinned or unmanaged for the whole call, for example with a
	/// fixed block.
	/// </summary>
	[DllImport("rcore32", EntryPoint = "f7", CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe void SetImageData(ref IntPtr handle, void* data, int width, int height);

	[DllImport("rcore32", EntryPoint = "f8", CallingConvention = CallingConvention.Cdecl)]
	public static extern void DisposeChannel(ref IntPtr handle);

	[DllImport("rcore32", EntryPoint = "f9", CallingConvention = CallingConvention.Cdecl)]
	public static extern void SetDebugMode(ref IntPtr handle, int mode);

	[DllImport("rcore32", EntryPoint = "f10", CallingConvention = CallingConvention.Cdecl)]
	public static extern void SetProcessMode(ref IntPtr handle, int mode);

	/// <summary>
	/// The managed int array is marshalled as a pointer to its elements; its length isn't passed,
	/// only the width and height.
	/// </summary>
	[DllImport("rcore32", EntryPoint = "f11", CallingConvention = CallingConvention.Cdecl)]
	public static extern void SetMask(ref IntPtr handle, int[] mask, int width, int height);

	[DllImport("rcore32", EntryPoint = "f12", CallingConvention = CallingConvention.Cdecl)]
	public static extern void SetRegion(ref IntPtr handle, int left, int top, int right, int bottom);

	[DllImport("rcore32", EntryPoint = "f13", CallingConvention = CallingConvention.Cdecl)]
	public static extern void ProcessFrame(ref IntPtr handle, ref DetectionInfo info);

	/// <summary>
	/// zoneInfo carries a raw map pointer, so the map must be pinned for the call, as
	/// ChannelTracker.UpdateMotionZone does.
	/// </summary>
	[DllImport("rcore32", EntryPoint = "f14", CallingConvention = CallingConvention.Cdecl)]
	public static extern void SetMotionZones(ref IntPtr handle, ref MDZoneInfo zoneInfo);

	[DllImport("rcore32", EntryPoint = "f15", CallingConvention = CallingConvention.Cdecl)]
	public static extern void ClearMotionZones(ref IntPtr handle);

	[DllImport("rcore32", EntryPoint = "f16", CallingConvention = CallingConvention.Cdecl)]
	public static extern MDErrorCode GetMotionResult(ref IntPtr handle, ref MDResultInfo resultInfo);

	[DllImport("rcore32", EntryPoint = "f17", CallingConvention = CallingConvention.Cdecl)]
	public static extern MDErrorCode DetectMotionZones(ref IntPtr handle, ref MDZoneDetectionInfo detectionInfo);

	[DllImport("rcore32", EntryPoint = "f18", CallingConvention = CallingConvention.Cdecl)]
	public static extern MDErrorCode GetMotionObjects(ref IntPtr handle, ref MDObjectInfo objectInfo);

	/// <summary>
	/// map and size are raw pointers, which the caller must pin or allocate as unmanaged memory.
	/// </summary>
	[DllImport("rcore32", EntryPoint = "f30", CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe void GetMotionMap(ref IntPtr handle, byte* map, int* size);
}
