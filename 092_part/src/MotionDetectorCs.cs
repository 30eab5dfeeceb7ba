/*
 * Wraps a native motion-detection library as a host plugin that turns each video frame into a
 * motion map. The plugin registers MotionDetector with the host. For each frame, Detect pins the
 * frame's BGR and YCbCr buffers plus the previous frame's bytes and hands them to the native
 * detector through NativeDetectorSession. It then pulls per-zone motion blocks and per-object
 * pixel lists back into managed arrays. When several zones report motion, MotionMapMerger joins
 * touching objects into one frame-sized, labelled map.
 */
using System;
using System.Drawing;

using Gardalor;
using System.Collections.Generic;
using Gardalor.Analysis;
using System.Runtime.InteropServices;

[Guid("45F357F5-E3A3-4B23-A891-6D78BC327ED1")]
internal sealed class MotionDetectorPlugin : IPlugin
{
	/// <summary>
	/// Returns the same value as the class's Guid attribute, so the two strings must be changed
	/// together.
	/// </summary>
	public Guid Id
	{
		get
		{
			return new Guid("45F357F5-E3A3-4B23-A891-6D78BC327ED1");
		}
	}

	public string Name
	{
		get
		{
			return "MotionDetector.Server";
		}
	}

	public string Company
	{
		get
		{
			return "Example Vision Labs";
		}
	}

	/// <summary>
	/// Registers the detector type rather than an instance, leaving the host to construct
	/// MotionDetector.
	/// </summary>
	public void Initialize(IPluginHost host)
	{
		host.RegisterMotionDetector(typeof(MotionDetector));
	}
}

internal class McObfuscationAttribute : Attribute
{
	public McObfuscationAttribute(string feature)
	{
	}
}

/// <summary>
/// Raw P/Invoke bindings with cdecl calling convention; every entry point except CopyMotionBlocks
/// takes the detector handle by reference.
/// </summary>
internal class NativeMotionDetector
{
	private const string DllName = "MotionDetector";

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h16")]
	public static extern MDErrorCode Initialize();

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h15")]
	public static extern MDErrorCode CreateDetector(ref nint p0);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h14")]
	public static extern void DestroyDetector(ref nint p0);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h13")]
	public static extern void SetDetectionParams(ref nint p0, ref DetectionInfo p1);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h12")]
	public static extern void AddZone(ref nint p0, ref MDZoneInfo p1);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h11")]
	public static extern void ClearZonesNative(ref nint p0);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h17")]
	public static extern MDErrorCode GetResultInfo(ref nint p0, ref MDResultInfo p1);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h18")]
	public static extern MDErrorCode GetObjectInfo(ref nint p0, ref MDObjectInfo p1);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h19")]
	public static extern MDErrorCode DetectZone(ref nint p0, ref MDZoneDetectionInfo p1);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h20")]
	public static extern void CopyMotionBlocks(nint p0, nint p1, int p2);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h33")]
	public unsafe static extern void GetBackground(ref nint p0, byte* p1, int* p2);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h35")]
	public static extern void SetBackgroundUpdate(ref nint p0, bool p1);

	[DllImport("MotionDetector", CallingConvention = CallingConvention.Cdecl, EntryPoint = "h34")]
	public static extern void SetFrameSize(ref nint p0, int p1, int p2);
}

/// <summary>
/// Owns one native detector handle. The constructor only initializes the library, and no handle
/// exists until Reset is first called.
/// </summary>
internal class NativeDetectorSession : IDisposable
{
	private IntPtr _handle = IntPtr.Zero;

	public NativeDetectorSession()
	{
		InitializeLibrary();
	}

	public void Dispose()
	{
		Release();
	}

	/// <summary>
	/// Destroys any existing handle before creating a new one, so a size change or timestamp rewind
	/// starts from a fresh detector. The error code returned by CreateDetector is not checked here.
	/// </summary>
	public void Reset()
	{
		try
		{
			if (_handle != IntPtr.Zero)
			{
				NativeMotionDetector.DestroyDetector(ref _handle);
			}
			NativeMotionDetector.CreateDetector(ref _handle);
		}
		catch
		{
			throw;
		}
	}

	public void ApplyDetectionInfo(ref DetectionInfo info)
	{
		NativeMotionDetector.SetDetectionParams(ref _handle, ref info);
	}

	/// <summary>
	/// Only MDErrorCode.InternalError raises an exception; every other return code leaves whatever
	/// the native call wrote into info.
	/// </summary>
	public void ReadResultInfo(ref MDResultInfo info)
	{
		if (NativeMotionDetector.GetResultInfo(ref _handle, ref info) == MDErrorCode.InternalError)
		{
			throw new ApplicationException();
		}
	}

	/// <summary>
	/// True only for MDErrorCode.NoErrors. Each call refills info in place, and the caller repeats
	/// it once per zone reported by ReadResultInfo.
	/// </summary>
	public bool TryDetectZone(ref MDZoneDetectionInfo info)
	{
		return NativeMotionDetector.DetectZone(ref _handle, ref info) == MDErrorCode.NoErrors;
	}

	public bool TryGetObjectInfo(ref MDObjectInfo info)
	{
		return NativeMotionDetector.GetObjectInfo(ref _handle, ref info) == MDErrorCode.NoErrors;
	}

	/// <summary>
	/// Silently does nothing while no handle exists, which is why PrepareDetection re-applies every
	/// zone right after Reset.
	/// </summary>
	public void SetZoneInfo(ref MDZoneInfo info)
	{
		if (_handle != IntPtr.Zero)
		{
			NativeMotionDetector.AddZone(ref _handle, ref info);
		}
	}

	public void ClearZones()
	{
		if (_handle != IntPtr.Zero)
		{
			NativeMotionDetector.ClearZonesNative(ref _handle);
		}
	}

	public void SetBackgroundUpdate(bool enabled)
	{
		if (_handle != IntPtr.Zero)
		{
			NativeMotionDetector.SetBackgroundUpdate(ref _handle, enabled);
		}
	}

	/// <summary>
	/// Both arrays are pinned only for the native call; an empty array throws
	/// IndexOutOfRangeException at element [0]. The caller sizes them, for example 3 bytes and 1
	/// int per pixel in GetBackgroundImage.
	/// </summary>
	public unsafe void ReadBackgroundNative(byte[] background, int[] mask)
	{
		fixed (byte* backgroundPtr = &background[0])
		{
			fixed (int* maskPtr = &mask[0])
			{
				NativeMotionDetector.GetBackground(ref _handle, backgroundPtr, maskPtr);
			}
		}
	}

	private static void InitializeLibrary()
	{
		try
		{
			NativeMotionDetector.Initialize();
		}
		catch
		{
			throw;
		}
	}

	private void Release()
	{
		if (_handle == IntPtr.Zero)
		{
			return;
		}
		NativeMotionDetector.DestroyDetector(ref _handle);
	}
}

/// <summary>
/// Keeps the last frame size and timestamp so that PrepareDetection can tell when the native
/// detector must be rebuilt.
/// </summary>
public class MotionDetector : ZoneDetectorBase
{
	private readonly NativeDetectorSession _detector;

	private IFrame _frame;

	private DetectionInfo _detectionInfo;

	private MDResultInfo _resultInfo;

	private MDObjectInfo _objectInfo;

	private MDZoneDetectionInfo _zoneDetectionInfo;

	private DateTime _lastTimestamp;

	private int _width;

	private int _height;

	private int _pixelCount;

	/// <summary>
	/// Holds the first _pixelCount bytes of the previous frame's YCbCr buffer, which the native
	/// side compares against the current frame.
	/// </summary>
	private byte[] _prevGrayFrame;

	private byte[] _yCbCrFrame;

	private byte[] _bgrFrame;

	private int _stride;

	/// <summary>
	/// Sets the base-class decode flags before any frame arrives. _width starts at 0, so the first
	/// frame with a nonzero width always triggers a reset.
	/// </summary>
	public MotionDetector()
	{
		_detector = new NativeDetectorSession();
		_detectionInfo = default(DetectionInfo);
		isMcMotionDetector = true;
		isFullDecode = false;
		isPresentMV = false;
		fullAnalyzeFPS = 5.0;
		isNeedFullDecode = false;
		_lastTimestamp = DateTime.MinValue;
	}

	~MotionDetector()
	{
		_detector?.Dispose();
	}

	/// <summary>
	/// Returns null when no zones exist or no zone succeeded. A single zone map is returned
	/// unchanged, while two or more are merged into one map of the frame's size.
	/// </summary>
	public override MotionMap Detect(IFrame frame)
	{
		if (base.ZonesCount == 0)
		{
			return null;
		}
		_frame = frame;
		Size size = new Size(_frame.GetWidth(), _frame.GetHeight());
		PrepareDetection();
		_detector.ReadResultInfo(ref _resultInfo);
		// These flags come back from the native result and are fed into the next frame's
		// DetectionInfo in PrepareDetection.
		isNeedFullDecode = _resultInfo.IsNeedFullDecode != 0;
		isPresentMV = _resultInfo.IsPresentMV != 0;
		List<MotionMap> list = new List<MotionMap>();
		for (int i = 0; i < _resultInfo.mdZonesCount; i++)
		{
			Zones[i].InitPixelMap(_frame.GetWidth(), _frame.GetHeight());
			if (_detector.TryDetectZone(ref _zoneDetectionInfo))
			{
				MotionMap item = CreateMotionMap();
				list.Add(item);
			}
		}
		if (base.ZonesCount == 0 || list.Count == 0)
		{
			return null;
		}
		if (list.Count != 1)
		{
			return MotionMapMerger.MergeMotionMaps(list, size);
		}
		return list[0];
	}

	public override void ReadBackgroundBytes(byte[] background, int[] mask)
	{
		_detector.ReadBackgroundNative(background, mask);
	}

	/// <summary>
	/// Requires an earlier Detect call, since _frame supplies the size. For example, a 320x240
	/// frame needs 76800 mask ints and 230400 background bytes, and any nonzero mask value marks a
	/// background pixel.
	/// </summary>
	public override BackgroundImage GetBackgroundImage()
	{
		int width = _frame.GetWidth();
		int height = _frame.GetHeight();
		int pixelCount = width * height;
		byte[] background = new byte[3 * pixelCount];
		int[] mask = new int[pixelCount];
		ReadBackgroundBytes(background, mask);
		bool[] isBackground = new bool[pixelCount];
		for (int i = 0; i < pixelCount; i++)
		{
			isBackground[i] = mask[i] != 0;
		}
		return CreateBackgroundImage(width, height, background, isBackground);
	}

	/// <summary>
	/// Clears the native zone list and then re-adds every zone. Each zone's map array is pinned
	/// only during its own SetZoneInfo call.
	/// </summary>
	protected override void OnZonesChanged()
	{
		_detector.ClearZones();
		MDZone[] zones = Zones;
		foreach (MDZone zone in zones)
		{
			MDZoneInfo zoneInfo = default(MDZoneInfo);
			unsafe
			{
				fixed (byte* map = &zone.Map[0, 0])
				{
					zoneInfo.map = map;
					zoneInfo.mapHeight = zone.MapHeight;
					zoneInfo.mapWidth = zone.MapWidth;
					zoneInfo.minObjHeight = zone.MinObjHeight;
					zoneInfo.minObjWidth = zone.MinObjWidth;
					zoneInfo.noiseLevel = zone.NoiseLevel;
					_detector.SetZoneInfo(ref zoneInfo);
				}
			}
		}
	}

	private static BackgroundImage CreateBackgroundImage(int width, int height, byte[] data, bool[] isBackground)
	{
		// Uses 24 bits per pixel with a row stride of exactly 3*width and no padding; for example,
		// width 321 gives 963 bytes per row.
		ImageData background = new ImageData(width, height, data, DateTime.Now, 24, 3 * width);
		return new BackgroundImage
		{
			Background = background,
			IsBackground = isBackground
		};
	}

	/// <summary>
	/// A new frame size, or a timestamp equal to or earlier than the last one, rebuilds the
	/// detector and re-sends the zones and the static parameters. For example, switching from
	/// 640x480 to 1280x720 triggers this, and so does repeating a timestamp.
	/// </summary>
	private unsafe void PrepareDetection()
	{
		_bgrFrame = _frame.GetBgr24Bytes();
		_yCbCrFrame = _frame.GetYCbCrBytes() ?? FrameBufferFactory.CreateYCbCr(_bgrFrame, _frame.GetWidth(), _frame.GetHeight());
		if (_frame.GetWidth() != _width || _frame.GetHeight() != _height || ((ITimestampedFrame)_frame).GetTimestamp() <= _lastTimestamp)
		{
			_detector.Reset();
			OnZonesChanged();
			_width = _frame.GetWidth();
			_height = _frame.GetHeight();
			_pixelCount = _width * _height;
			_stride = ImageMath.GetStride(_width, 24);
			_detectionInfo.width = _width;
			_detectionInfo.height = _height;
			_detectionInfo.bgr24stride = _stride;
			_detectionInfo.fullAnalyzeFPS = fullAnalyzeFPS;
			_detectionInfo.isPresentMV = (isPresentMV ? 1 : 0);
			_detectionInfo.isShadowDetecting = (isShadowDetecting ? 1 : 0);
			_detectionInfo.IsDrawMovingRects = 0;
			_detectionInfo.IsDebugWriting = 0;
			_detectionInfo.isFullDecode = (isFullDecode ? 1 : 0);
			_detectionInfo.isNeedFullDecode = (isNeedFullDecode ? 1 : 0);
			_detectionInfo.isMpeg4Optimized = 0;
			_prevGrayFrame = new byte[_pixelCount];
			// After a reset, the previous-frame buffer is seeded with the current frame, so the
			// first comparison is made against itself.
			Buffer.BlockCopy(_yCbCrFrame, 0, _prevGrayFrame, 0, _pixelCount);
			_detector.SetBackgroundUpdate(false);
		}
		_lastTimestamp = ((ITimestampedFrame)_frame).GetTimestamp();
		ref DetectionInfo detectionInfo = ref _detectionInfo;
		DateTime dateTime = ((ITimestampedFrame)_frame).GetTimestamp();
		// ToFileTime gives 100-nanosecond ticks since 1601 UTC, in the form the native struct
		// expects.
		detectionInfo.timeStamp = dateTime.ToFileTime();
		// Unlike the fields set only on reset, these flags are refreshed on every frame from the
		// latest result and base-class state.
		_detectionInfo.isNeedFullDecode = (isNeedFullDecode ? 1 : 0);
		_detectionInfo.isPresentMV = (isPresentMV ? 1 : 0);
		_detectionInfo.isH264PartlyOptimized = (isH264PartlyOptimized ? 1 : 0);
		ref DetectionInfo reference = ref _detectionInfo;
		int independentFrame;
		if (((ITimestampedFrame)_frame).IsDependentFrame())
		{
			independentFrame = 0;
		}
		else
		{
			independentFrame = 1;
		}
		reference.isIndependentFrame = independentFrame;
		// The pointers are valid only inside this block, so the native detector must consume them
		// during ApplyDetectionInfo.
		fixed (byte* prevGrayFrameBytes = &_prevGrayFrame[0], bgr24ForEachBlock = &_bgrFrame[0], yCbCrForEachBlock = &_yCbCrFrame[0])
		{
			_detectionInfo.bgr24ForEachBlock = bgr24ForEachBlock;
			_detectionInfo.yCbCrForEachBlock = yCbCrForEachBlock;
			_detectionInfo.prevGrayFrameBytes = prevGrayFrameBytes;
			_detectionInfo.yCbCrLength = _yCbCrFrame.Length;
			_detector.ApplyDetectionInfo(ref _detectionInfo);
		}
		// Saves the current frame only after the native call, so the next frame is compared with
		// this one.
		Buffer.BlockCopy(_yCbCrFrame, 0, _prevGrayFrame, 0, _pixelCount);
	}

	/// <summary>
	/// Builds a height-by-width grid of shorts. It stays all zeros when the native result has no
	/// motion blocks.
	/// </summary>
	private unsafe MotionMap CreateMotionMap()
	{
		short[,] blocks = new short[_height, _width];
		if (_zoneDetectionInfo.motionBlocks != null)
		{
			fixed (short* blocksPtr = &blocks[0,0])
			{
				IntPtr destination = new IntPtr(blocksPtr);
				IntPtr source = new IntPtr(_zoneDetectionInfo.motionBlocks);
				// Copies two bytes per pixel; for example, 640x480 gives 614400 bytes.
				int byteCount = _pixelCount * Marshal.SizeOf(typeof(short));
				NativeMotionDetector.CopyMotionBlocks(source, destination, byteCount);
			}
		}
		List<MotionObject> list = new List<MotionObject>();
		for (int i = 0; i < _zoneDetectionInfo.motionObjectsCount; i++)
		{
			// Objects whose lookup fails are skipped, so the list can hold fewer than
			// motionObjectsCount entries.
			if (_detector.TryGetObjectInfo(ref _objectInfo))
			{
				short[] motionX = new short[_objectInfo.motionLenght];
				short[] motionY = new short[_objectInfo.motionLenght];
				Marshal.Copy(new IntPtr(_objectInfo.motionX), motionX, 0, _objectInfo.motionLenght);
				Marshal.Copy(new IntPtr(_objectInfo.motionY), motionY, 0, _objectInfo.motionLenght);
				MotionObject item = new MotionObject(motionX, motionY, (short)_width, (short)_height);
				list.Add(item);
			}
		}
		return new MotionMap(blocks, list);
	}
}

internal static class MotionMapMerger
{
	/// <summary>
	/// Flattens the objects of all maps and merges them until no pair touches. It then paints each
	/// surviving object into a fresh map using labels 1..n, leaving 0 as the value for no motion.
	/// </summary>
	public unsafe static MotionMap MergeMotionMaps(List<MotionMap> maps, Size size)
	{
		List<MotionObject> list = new List<MotionObject>();
		foreach (MotionMap item in maps)
		{
			int motionObjectsCount = item.MotionObjectsCount;
			List<MotionObject> motionObjects = item.motionObjects;
			for (int i = 0; i < motionObjectsCount; i++)
			{
				list.Add(motionObjects[i]);
			}
		}
		bool merged;
		do
		{
			merged = false;
			for (int last = list.Count - 1; last > 0; last--)
			{
				for (int j = 0; j < last; j++)
				{
					MotionObject motionObject = list[last];
					MotionObject motionObject2 = list[j];
					// Bounding boxes that overlap or sit within one pixel merge. For example, MaxX
					// 10 and MinX 11 satisfy 10+1>=11 and join, while MinX 12 does not.
					if (motionObject2.MaxX + 1 >= motionObject.MinX && motionObject2.MinX - 1 <= motionObject.MaxX && motionObject2.MaxY + 1 >= motionObject.MinY && motionObject2.MinY - 1 <= motionObject.MaxY)
					{
						// The later object is absorbed into the earlier one and removed. A new
						// pass then runs, since the grown box may now touch others.
						motionObject2.AddMotionPixels(motionObject.motionX, motionObject.motionY);
						list.Remove(motionObject);
						merged = true;
						break;
					}
				}
			}
		}
		while (merged);
		int width = size.Width;
		short[,] map = new short[size.Height, width];
		fixed (short* location = &map[0, 0])
		{
			int count = list.Count;
			for (int k = 0; k < count; k++)
			{
				MotionObject motionObject3 = list[k];
				int objectPixelsCount = motionObject3.ObjectPixelsCount;
				short[] motionX = motionObject3.motionX;
				short[] motionY = motionObject3.motionY;
				// On overlapping pixels, objects later in the list overwrite the labels of earlier
				// ones.
				for (int l = 0; l < objectPixelsCount; l++)
				{
					*(location + motionY[l] * width + motionX[l]) = (short)(k + 1);
				}
			}
		}
		return new MotionMap(map, list);
	}
}
