using System;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A coded frame as it travels from its source to the decoders: the frame itself, its place in its source's
	/// sequence (Id, and PrevFrameId when it follows on the frame before it), how many frames before it it needs to
	/// be decoded, when it was received, and additional data its source attached.
	/// </summary>
	public class RawFrameWrapper
	{
		public FrameId Id;

		public FrameId? PrevFrameId;

		public DateTime ReceivedTime;

		public int DependenciesCount;

		private byte[] _additionalData;

		public RawFrameWrapper(RawFrame frame)
		{
			Frame = frame ?? throw new ArgumentNullException(nameof(frame));
		}

		public static RawFrameWrapper CreateFromRawFrame(RawFrame frame)
		{
			return new RawFrameWrapper(frame);
		}

		public RawFrame Frame { get; }

		public DateTime TimeStamp
		{
			get { return Frame.TimeStamp; }
			set { Frame.TimeStamp = value; }
		}

		public IReferencedBytes UndecodedRefData
		{
			get { return Frame.UndecodedRefData; }
			set { Frame.UndecodedRefData = value; }
		}

		public bool IsVideoFrame() => Frame is Gardalor.Frames.Video.RawVideoFrame; // not the global RawVideoFrame struct

		public bool IsSoundFrame => Frame is RawSoundFrame;

		public bool IsH264 => Frame is RawH264Frame;

		public bool IsIFrame => (Frame as RawH264Frame)?.FrameType == H264_FrameTypes.I;

		public bool IsPFrame => (Frame as RawH264Frame)?.FrameType == H264_FrameTypes.P;

		/// <summary>
		/// The frame cannot be decoded without the frames before it.
		/// </summary>
		public bool IsDependentFrame() => DependenciesCount > 0;

		public byte[] GetAdditionalData()
		{
			return _additionalData;
		}

		public void SetAdditionalData(byte[] additionalData)
		{
			_additionalData = additionalData;
		}
	}
}
