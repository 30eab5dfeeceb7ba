using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A motion detector that is also a tracker (NativeTracker): the channel hands it each frame (Detect); it passes the
/// frame to its native channel (ProcessDetection: the channel tracks the moving objects and finds the motion), reads
/// the motion of each zone and its objects back, tells the tracker which motion object each frame object is
/// (ReportObjectLeft, objects counted from 1), then lets the tracker hand on the frame's result (FlushRecognition).
/// The native channel is made again when the picture's size changes or time goes back.
/// </summary>
public abstract class TrackerCoreBase : ZoneDetectorBase
{
	private IFrame _frame;
	private DetectionInfo _detectionInfo;
	private MDResultInfo _resultInfo;
	private MDZoneDetectionInfo _zoneDetectionInfo;
	private MDObjectInfo _objectInfo;
	private DateTime _lastTimestamp = DateTime.MinValue;
	private int _width;
	private int _height;
	private byte[] _prevGrayFrame;

	protected TrackerCoreBase()
	{
		isMcMotionDetector = true;
		ResetNativeState();
	}

	public bool IsShadowDetecting
	{
		get { return isShadowDetecting; }
		set { isShadowDetecting = value; }
	}

	public double FullAnalyzeFPS
	{
		get { return fullAnalyzeFPS; }
		set { fullAnalyzeFPS = value; }
	}

	protected abstract void ResetNativeState();

	protected abstract void ReleaseNativeHandle();

	protected abstract void CreateNativeHandle();

	protected abstract void ProcessDetection(ref DetectionInfo detectionInfo);

	protected abstract void ReportObjectLeft(MotionObject motionObject, int objectIndex);

	protected abstract void ValidateMotionResult(ref MDResultInfo resultInfo);

	protected abstract bool TrySubmitZoneDetection(ref MDZoneDetectionInfo zoneDetectionInfo);

	protected abstract bool TryDetectObjects(ref MDObjectInfo objectInfo);

	protected abstract void ApplyZoneInfo(ref MDZoneInfo zoneInfo);

	protected abstract void ResetMotionDetector();

	protected abstract void OnShowChanged(bool show);

	protected abstract void FlushRecognition();

	/// <summary>Reads the background the channel has learned (3 bytes a pixel) and which pixels are background.</summary>
	public abstract void PushFrameBuffers(byte[] sceneBuffer, int[] mapBuffer);

	public override void ReadBackgroundBytes(byte[] background, int[] mask)
	{
		PushFrameBuffers(background, mask);
	}

	public override MotionMap Detect(IFrame frame)
	{
		if (ZonesCount == 0)
			return null;
		_frame = frame;
		PrepareDetection();
		ValidateMotionResult(ref _resultInfo);
		isNeedFullDecode = _resultInfo.IsNeedFullDecode != 0;
		var maps = new List<MotionMap>();
		int objectIndex = 0;
		for (int i = 0; i < _resultInfo.mdZonesCount; i++)
		{
			if (TrySubmitZoneDetection(ref _zoneDetectionInfo))
				maps.Add(CreateMotionMap(ref objectIndex));
		}
		FlushRecognition();
		if (maps.Count == 0)
			return null;
		return maps[0];
	}

	public override BackgroundImage GetBackgroundImage()
	{
		int pixelCount = _width * _height;
		if (pixelCount == 0)
			return null;
		var background = new byte[3 * pixelCount];
		var mask = new int[pixelCount];
		ReadBackgroundBytes(background, mask);
		var isBackground = new bool[pixelCount];
		for (int i = 0; i < pixelCount; i++)
			isBackground[i] = mask[i] != 0;
		return new BackgroundImage
		{
			Background = new ImageData(_width, _height, background, DateTime.Now, 24, 3 * _width),
			IsBackground = isBackground
		};
	}

	protected override void OnZonesChanged()
	{
		ResetMotionDetector();
		foreach (MDZone zone in Zones)
		{
			var zoneInfo = default(MDZoneInfo);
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
					ApplyZoneInfo(ref zoneInfo);
				}
			}
		}
	}

	private unsafe void PrepareDetection()
	{
		int width = _frame.GetWidth(), height = _frame.GetHeight();
		byte[] bgr = _frame.GetBgr24Bytes();
		byte[] yCbCr = _frame.GetYCbCrBytes() ?? FrameBufferFactory.CreateYCbCr(bgr, width, height);
		DateTime timestamp = ((ITimestampedFrame)_frame).GetTimestamp();
		if (width != _width || height != _height || timestamp <= _lastTimestamp)
		{
			CreateNativeHandle();
			OnZonesChanged();
			_width = width;
			_height = height;
			_detectionInfo.width = width;
			_detectionInfo.height = height;
			_detectionInfo.bgr24stride = (width * 3 + 3) / 4 * 4;
			_detectionInfo.fullAnalyzeFPS = fullAnalyzeFPS;
			_detectionInfo.isShadowDetecting = isShadowDetecting ? 1 : 0;
			_prevGrayFrame = new byte[width * height];
			Buffer.BlockCopy(yCbCr, 0, _prevGrayFrame, 0, _prevGrayFrame.Length);
		}
		_lastTimestamp = timestamp;
		_detectionInfo.timeStamp = timestamp.ToFileTime();
		_detectionInfo.isNeedFullDecode = isNeedFullDecode ? 1 : 0;
		_detectionInfo.isIndependentFrame = ((ITimestampedFrame)_frame).IsDependentFrame() ? 0 : 1;
		fixed (byte* prev = &_prevGrayFrame[0], bgrPtr = &bgr[0], yCbCrPtr = &yCbCr[0])
		{
			_detectionInfo.bgr24ForEachBlock = bgrPtr;
			_detectionInfo.yCbCrForEachBlock = yCbCrPtr;
			_detectionInfo.prevGrayFrameBytes = prev;
			_detectionInfo.yCbCrLength = yCbCr.Length;
			ProcessDetection(ref _detectionInfo);
		}
		Buffer.BlockCopy(yCbCr, 0, _prevGrayFrame, 0, _prevGrayFrame.Length);
	}

	private unsafe MotionMap CreateMotionMap(ref int objectIndex)
	{
		var blocks = new short[_height, _width];
		if (_zoneDetectionInfo.motionBlocks != null)
		{
			fixed (short* blocksPtr = &blocks[0, 0])
			{
				Buffer.MemoryCopy(_zoneDetectionInfo.motionBlocks, blocksPtr, blocks.Length * sizeof(short), blocks.Length * sizeof(short));
			}
		}
		var objects = new List<MotionObject>();
		for (int i = 0; i < _zoneDetectionInfo.motionObjectsCount; i++)
		{
			if (!TryDetectObjects(ref _objectInfo))
				continue;
			var motionX = new short[_objectInfo.motionLenght];
			var motionY = new short[_objectInfo.motionLenght];
			Marshal.Copy(new IntPtr(_objectInfo.motionX), motionX, 0, _objectInfo.motionLenght);
			Marshal.Copy(new IntPtr(_objectInfo.motionY), motionY, 0, _objectInfo.motionLenght);
			var motionObject = new MotionObject(motionX, motionY, (short)_width, (short)_height);
			objects.Add(motionObject);
			ReportObjectLeft(motionObject, ++objectIndex);
		}
		return new MotionMap(blocks, objects);
	}
}
