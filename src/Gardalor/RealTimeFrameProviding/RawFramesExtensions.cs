using Gardalor.Frames;
using Gardalor.Frames.Video;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// What a raw frame carries, by its frame's kind: the codec (MJPEG, H.264, H.265, MPEG-4, MxPEG) and whether the codec's frames
	/// depend on the frames before them (every video codec but MJPEG, whose frames are whole pictures).
	/// </summary>
	public static class RawFramesExtensions
	{
		public static bool IsVideoFrame(this RawFrameWrapper frameWrapper)
		{
			return frameWrapper.IsVideoFrame();
		}

		public static bool IsSoundFrame(RawFrameWrapper frameWrapper)
		{
			return frameWrapper.IsSoundFrame;
		}

		public static bool IsMjpeg(this RawFrameWrapper frameWrapper)
		{
			return frameWrapper.Frame is RawMJPEGFrame;
		}

		public static bool IsH264(RawFrameWrapper frameWrapper)
		{
			return frameWrapper.IsH264;
		}

		public static bool IsHevc(this RawFrameWrapper frameWrapper)
		{
			return frameWrapper.Frame is RawHevcFrame;
		}

		public static bool IsMpeg4(this RawFrameWrapper frameWrapper)
		{
			return frameWrapper.Frame is RawMPEG4Frame;
		}

		public static bool IsMxPeg(this RawFrameWrapper frameWrapper)
		{
			return frameWrapper.Frame is RawMxPegFrame;
		}

		public static bool IsVideoCodecWithDependencies(this RawFrameWrapper frameWrapper)
		{
			return frameWrapper.Frame is Gardalor.Frames.Video.RawVideoFrame && !(frameWrapper.Frame is RawMJPEGFrame);
		}

		/// <summary>
		/// A reader lets go of the frames it has sent: their bytes belong to the FrameRef they were sent in, which gives
		/// them back when its last holder is done, so the reader holds no count of its own to give back.
		/// </summary>
		public static void DelConsumersForIEnumerable(this System.Collections.Generic.IEnumerable<RawFrameWrapper> frames)
		{
		}
	}
}
