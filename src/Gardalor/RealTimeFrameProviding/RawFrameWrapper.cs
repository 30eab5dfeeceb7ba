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
	[Serializable, GardalorSerializable]
	public class RawFrameWrapper
	{
		public FrameId Id;

		public FrameId? PrevFrameId;

		public DateTime ReceivedTime;

		public int DependenciesCount;

		/// <summary>Whether the frame's source stream has B-frames (kept with the frame in the archive).</summary>
		public bool IsSourceStreamHasBFrames;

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

		/// <summary>
		/// The frame's coding, by its type (the names the transferred frame headers carry).
		/// </summary>
		public FrameEncodingFormats EncodingFormat
		{
			get
			{
				switch (Frame)
				{
					case RawMJPEGFrame _: return FrameEncodingFormats.MJPEG;
					case RawMPEG4IFrame _: return FrameEncodingFormats.MPEG4_I_FRAME;
					case RawMPEG4PFrame _: return FrameEncodingFormats.MPEG4_P_FRAME;
					case RawH264IFrame _: return FrameEncodingFormats.H264_I_FRAME;
					case RawH264PFrame _: return FrameEncodingFormats.H264_P_FRAME;
					case RawH264BFrame _: return FrameEncodingFormats.H264_B_FRAME;
					case RawHevcIFrame _: return FrameEncodingFormats.HEVC_I_FRAME;
					case RawHevcPFrame _: return FrameEncodingFormats.HEVC_P_FRAME;
					case RawHevcBFrame _: return FrameEncodingFormats.HEVC_B_FRAME;
					case RawMxPegIFrame _: return FrameEncodingFormats.MX_PEG_I_FRAME;
					case RawMxPegPFrame _: return FrameEncodingFormats.MX_PEG_P_FRAME;
					case RawPCMFrame _: return FrameEncodingFormats.PCM;
					case RawIMAFrame _: return FrameEncodingFormats.IMA;
					case RawMPEGAudioFrame _: return FrameEncodingFormats.MPEG_AUDIO;
					case RawMSADPCMFrame _: return FrameEncodingFormats.MS_ADPCM;
					case RawG711AFrame _: return FrameEncodingFormats.G711_A;
					case RawG711UFrame _: return FrameEncodingFormats.G711_U;
					case RawG7221Frame _: return FrameEncodingFormats.G722_1;
					case RawG726Frame _: return FrameEncodingFormats.G726;
					case RawG729AFrame _: return FrameEncodingFormats.G729_A;
					case RawGSMAMRFrame _: return FrameEncodingFormats.AMR_NB;
					case RawAACFrame _: return FrameEncodingFormats.AAC;
					case RawRTPAACFrame _: return FrameEncodingFormats.RTP_AAC;
					default: throw new NotSupportedException("Frame type " + Frame.GetType().Name);
				}
			}
		}

		public bool IsVideoFrame() => Frame is Gardalor.Frames.Video.RawVideoFrame; // not the global RawVideoFrame struct

		public bool IsSoundFrame => Frame is RawSoundFrame;

		/// <summary>Sound for a sound frame, Video for any other.</summary>
		public FrameTypes FrameType => IsSoundFrame ? FrameTypes.Sound : FrameTypes.Video;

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
