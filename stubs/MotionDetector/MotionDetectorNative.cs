// Stands in for the native motion-detector library's (MotionDetector) data structures, as its callers fill and read them.
using System.Runtime.InteropServices;

namespace Gardalor.Analysis
{
	public enum MDErrorCode
	{
		NoErrors = 0,
		NoData = 1,
		InternalError = 2
	}

	/// <summary>One frame handed to the detector (pointers valid during the call only).</summary>
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct DetectionInfo
	{
		public int width;
		public int height;
		public int bgr24stride;
		public double fullAnalyzeFPS;
		public int isPresentMV;
		public int isShadowDetecting;
		public int IsDrawMovingRects;
		public int IsDebugWriting;
		public int isFullDecode;
		public int isNeedFullDecode;
		public int isMpeg4Optimized;
		public int isH264PartlyOptimized;
		public int isIndependentFrame;
		public long timeStamp;
		public byte* bgr24ForEachBlock;
		public byte* yCbCrForEachBlock;
		public byte* prevGrayFrameBytes;
		public int yCbCrLength;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct MDResultInfo
	{
		public int IsNeedFullDecode;
		public int IsPresentMV;
		public int mdZonesCount;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct MDZoneInfo
	{
		public byte* map;
		public int mapWidth;
		public int mapHeight;
		public float minObjWidth;
		public float minObjHeight;
		public float noiseLevel;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct MDZoneDetectionInfo
	{
		public short* motionBlocks;
		public int motionObjectsCount;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct MDObjectInfo
	{
		public short* motionX;
		public short* motionY;
		public int motionLenght;
	}
}
