// Kinds and flags that the decoding code passes between its frames, decoders and subscribers.
namespace Gardalor
{
	/// <summary>What a subscriber asks of a decoded video frame: each flag one kind of output or treatment.</summary>
	[System.Flags]
	public enum VideoRequiredTypes : long
	{
		None = 0,
		Audio = 1L << 13,
		BlurLevel = 1L << 12,
		BmpDecoderInformationRequired = 1L << 2,
		Both = 1L << 3,
		Bytes = 1L << 4,
		Data = 1L << 5,
		DecodedRGB = 1L << 6,
		Demonstrate = 1L << 7,
		DirectManagedBgr24 = 1L << 8,
		DirectManagedRGB = 1L << 9,
		Fast = 1L << 10,
		// The whole decoded picture, as the decoding server's subscriber asks it (CommandSerializer) and writes it to
		// the client (DecodedFrameSerializer): the decoding hands a picture for FrameBGR (FrameDecodingBase).
		Frame = FrameBGR,
		FrameBGR = 1L << 1,
		// The picture converted for its subscriber (FrameImageDecoder.GetProcessedBytes, ReferencedVideoFrame): the bit
		// NativeVideoDecoder fills as (VideoRequiredTypes)1 (PixelFormatHelper2.ConvertBackBuffer).
		FrameBGRSmall = 1L << 0,
		FrameChanged = 1L << 14,
		FrameRawYCrCb = 1L << 15,
		FrameSizeOnly = 1L << 16,
		FullFrame = 1L << 17,
		FullMetaInformation = 1L << 18,
		FullVideo = 1L << 19,
		GpuVideoCard = 1L << 20,
		Image = 1L << 21,
		ImageProcessing = 1L << 22,
		Invalidate = 1L << 23,
		IsZeroFrame = 1L << 24,
		Jpeg_Image = 1L << 25,
		Mask = 1L << 26,
		NeedFullImage = 1L << 27,
		NeedOnlyImage = 1L << 28,
		NeedPartlyImage = 1L << 29,
		Normal = 1L << 30,
		NotSkipDecoding = 1L << 31,
		PictureParameters = 1L << 32,
		RawBitmap = FrameBGR,
		ReceiveEntryFrameId = 1L << 34,
		ReceiveRawData = 1L << 35,
		ReqTypeInterleaveBuffer = 1L << 36,
		SharedMemory = 1L << 37,
		SharedTexture = 1L << 38,
		ShouldLayoutFlip = 1L << 39,
		Video = 1L << 40,
		VideoCard = 1L << 41,
		YCbCr = 1L << 42,
		YUV420 = 1L << 43,
		Yuv4VideoPicture = 1L << 44,
		YuvSurface = 1L << 45,
		// The channel analyser's motion request asks the small BGR picture: 092's detector reads BGR24, and 097 serves a
		// FrameBGRSmall request with the processed BGR picture (its GOP analyser, CheckChannelAnalyserParams, keys on it).
		Motion = FrameBGRSmall,
		Scene = 1L << 47,
	}

	/// <summary>The encoding of a frame's data, video or sound.</summary>
	public enum FrameEncodingFormats
	{
		AAC,
		AMR_NB,
		Aac,
		BFrame,
		BMP,
		Bgr24,
		FfmpegIFrame,
		FfmpegPFrame,
		FullBFrame,
		G711A,
		G711U,
		G711_A,
		G711_U,
		G722,
		G7221,
		G722_1,
		G726,
		G726AMR,
		G729A,
		G729_A,
		GSMAMR,
		GSM_AMR,
		GsmAmr,
		H264B,
		H264I,
		H264IFrame,
		H264P,
		H264PFrame,
		H264_B_FRAME,
		H264_I_FRAME,
		H264_P_FRAME,
		H265IFrame,
		H265PFrame,
		HEVC_B_FRAME,
		HEVC_I_FRAME,
		HEVC_P_FRAME,
		HevcB,
		HevcI,
		HevcP,
		IMA,
		ImaAdpcm,
		ImageFormat2,
		ImageFormat3,
		IntensityBitmap,
		Jpeg,
		MJPEG,
		MP3,
		MPEG4_I_FRAME,
		MPEG4_P_FRAME,
		MPEG_AUDIO,
		MSADPCM,
		MS_ADPCM,
		MX_PEG_I_FRAME,
		MX_PEG_P_FRAME,
		Mjpeg,
		Mp3,
		Mpeg4I,
		Mpeg4P,
		MpegAudio,
		MsAdpcm,
		MxPegI,
		MxPegP,
		PCM,
		Pcm,
		RTP_AAC,
		RtpAac,
		VC_I,
		VC_II,
		YUV420,
		// The RTSP server's sound output (SoundTranscoder) and the value of a format not known.
		Pcm16bitMonoSignedLeSampleRate11025Hz,
		Unknown,
		// A still picture in PNG (the mobile clients' frames, FrameFormatHelper.IsPng).
		Png,
	}

	/// <summary>The pixel layout of a decoded picture.</summary>
	public enum McPixelFormats
	{
		BGR32,
		BGR709,
		BGRA32,
		Bgr24,
		// 4: the format NativeVideoDecoder converts the small picture into (PixelFormatHelper2), which FrameDecoderBase
		// hands on as it is (GetProcessedBytes).
		Rgb24,
		Bgra32,
		Format16bppRgb555,
		Format32bpp,
		Format32bppArgb,
		Format32bppPArgb,
		GRAY,
		Gdi,
		Gray,
		Grayscale,
		Nv12,
		PNG,
		RGB,
		RGB24,
		Bgr32,
		Rgb32,
		RgbWithAlpha,
		SoundOnly,
		Unknown,
		YCbCr420,
		YUV420P,
		YUY2,
		Yuv,
		Yuv420,
		Yuv444,
		RGB32 = Format32bppArgb,
	}

	/// <summary>What a frame carries.</summary>
	public enum FrameTypes
	{
		Audio,
		Bmp,
		Full,
		I,
		Image,
		Media,
		NoFrame,
		Sound,
		Video,
		FRAME_JPEG,
	}

	/// <summary>How a picture is scaled: the interpolation the scaler uses.</summary>
	public enum IppScaleQuality
	{
		Fast,
		Fastest,
		High,
		IPP_QUALITY,
		IPP_SMOOTH,
		IppLinear,
		Linear,
		NearestNeighbor,
		ippNearestNeighbor,
		ippResultQualityHigh,
	}

	/// <summary>The colour sampling of a JPEG picture.</summary>
	/// <summary>The colour space a JPEG frame's header names (JpegNative.DecodeJpegHDUPS).</summary>
	public enum Ipp_JPEG_COLOR
	{
		Unknown,
		Gray,
		YCbCr,
	}

	/// <summary>How a JPEG frame is coded, as its header's SOF marker says.</summary>
	public enum Ipp_JPEG_MODE
	{
		Unknown,
		Baseline,
		Progressive,
	}

	public enum Ipp_JPEG_SAMPLING
	{
		Color444,
		GRAY,
		IPP_JPEG_411,
		IPP_JPEG_444,
		IPP_JPEG_SS420,
		JPEG_411_BOTTOM_LEFT,
		Mono,
		SamplingYUV420,
		Unknown,
		YCbCr420,
		YCbCr422,
		YCbCr444,
		Ycbcr420,
		_411,
		_420,
		_422,
		_444,
	}

}

namespace Gardalor.IpDevices
{
	/// <summary>The streams of a channel; a subscriber names one or more of them.</summary>
	[System.Flags]
	public enum ChannelStreamTypes : long
	{
		None = 0,
		// The channel's streams as the real-time channel manager wires them: the main, alternative and third video
		// stream, the sound of the main and of the alternative stream, the camera's motion detector, the inputs.
		SubStreamA = 1L << 35,
		SubStreamB = 1L << 36,
		SubStreamC = 1L << 37,
		SoundMainStream = 1L << 38,
		SoundAltStream = 1L << 39,
		MdStream = 1L << 40,
		IO = 1L << 41,
		// The RTSP/RTP type's (006 RtspRtpPlugin) stream over UDP, which no channel starts, and its every stream.
		RTSP_T_UDP = 1L << 62,
		All = ~0L,
		AudioAndPanorama = 1L << 0,
		Hd = 1L << 1,
		Low = 1L << 2,
		Primary = 1L << 3,
		PrimaryStream = 1L << 4,
		SDStream = 1L << 5,
		SHStream = 1L << 6,
		Secondary = 1L << 7,
		SecondaryStream = 1L << 8,
		Sound = 1L << 9,
		StreamTypeFull = 1L << 10,
		StreamTypeSecond = 1L << 11,
		Video = 1L << 12,
		VideoAndRecord = 1L << 13,
		PrimaryArchive = 1L << 14,
		SecondaryArchive = 1L << 15,
		MotionDetector = 1L << 16,
		InputSignals = 1L << 17,
		PrimarySecondary = 1L << 18,
		Extended = 1L << 19,
		ExtendedSecondary = 1L << 20,
		Mjpeg = 1L << 21,
		MjpegSecondary = 1L << 22,
		ExtendedMjpeg = 1L << 23,
		ExtendedMjpegSecondary = 1L << 24,
		MainStream = 1L << 25,
		ExtraStream = 1L << 26,
		Extra2Stream = 1L << 27,
		Extra3Stream = 1L << 28,
		MainArchiveStream = 1L << 29,
		ExtraArchiveStream = 1L << 30,
		Extra2ArchiveStream = 1L << 31,
		Extra3ArchiveStream = 1L << 32,
		AudioDirect = 1L << 33,
		Event = 1L << 34,
		ArchiveMask = PrimaryArchive | SecondaryArchive,
		// The streams a proxied channel's processor (ProxyServerLiveStreamedRequestProcessor) switches by name: the
		// video streams it lets start on their own, the sound streams it turns off when the channel has no sound, the
		// camera's motion detection, the virtual skydome and the sound going to the camera.
		VideoAux = 1L << 42,
		VideoLive = 1L << 43,
		VideoLiveAux = 1L << 44,
		SoundLive = 1L << 45,
		SoundLiveAux = 1L << 46,
		SoundLiveAux2 = 1L << 47,
		MotionDetection = 1L << 48,
		SkydomeVirtual = 1L << 49,
		Audio = 1L << 50,
		// The client's live channels (110 ClientRealTimeCameraChannelsController): the extra secondary stream, which
		// does not start on its own, and the sound-only stream, which the client never takes.
		ExtraSec = 1L << 51,
		AudioDataOnly = 1L << 52,
		// The IP card's (006 MacroscopPlugin45) second stream, its own kind; nothing else names it.
		CustomStreamType = 1L << 53,
		// The Dynacolor plug-in's (006 Dynacolor_DevType_Plugin.cs) second main stream, third stream and extra stream;
		// nothing fixes their bits.
		AdditionalMain = 1L << 54,
		SubSub = 1L << 55,
		Additional1 = 1L << 56,
		// The SeeCom SNP AF type's (006 DevTypeRegistrar2.cs) two overlay streams (served by its alarm stream); nothing fixes their bits.
		MainVideoOverlay = 1L << 57,
		MainPrimaryOverlay = 1L << 58,
		// The Sanetron type's (006 _6e9ol9htrkza.cs) second main stream and second extra stream; nothing fixes their bits.
		Tv = 1L << 59,
		Additional2 = 1L << 60,
		// The Hanwha WiseNet type's (006 HanwhaWiseNetPlugin.cs) key-frame-only copies of its main and extra stream; nothing fixes their bits.
		MainStreamIframeOnly = 1L << 61,
		SubStreamIframeOnly = 1L << 63,
	}
}

namespace Gardalor.Config
{
	/// <summary>How a camera's picture is turned before it is shown.</summary>
	public enum RotationModes
	{
		Default,
		Deg270,
		Deg90,
		Rotate0CW,
		// A half turn; and the gateway's names of the others (098).
		Angle180,
		None = Default,
		Angle90 = Deg90,
		Angle270 = Deg270,
		// The heat maps' names (019).
		MR_ROTATE_0 = Default, MR_ROTATE_90 = Deg90, MR_ROTATE_180 = Angle180, MR_ROTATE_270 = Deg270,
	}
}

namespace Gardalor.DecodingSystem
{
	/// <summary>Where a frame stands in its decoding.</summary>
	public enum DecodedFrameStatus
	{
		AttemptToDecodedTimeout,
		BeDecoded,
		CanNotDecode,
		Decoded,
		Decoding,
		Error,
		FrameRepeated,
		GenerationError,
		NeedLowQuality,
		NotDecoded,
		NotReady,
		NotRequiredToDecode,
		NotSuccessDecoded,
		OK,
		Ok,
		ProcessingNotWillNeverFinish,
		Queued,
		// The shared memory's name for a decoded frame: the decoding system reports Decoded (FrameDecodingBase), the
		// decoded-frame writer and reader carry a picture for Success, and the client's store takes Decoded.
		Success = Decoded,
		SuccessDecoded,
		SuspendAndRedecodingLaterWhenNewFramesCome,
	}
}

namespace Gardalor.Frames.Sound
{
	/// <summary>The bit order of the code words of a G-standard sound stream.</summary>
	public enum GBitOrder
	{
		BigEndian,
		LittleEndian,
		Msb,
		// Not given (a PCM stream, which has no code words).
		NotDefined,
		// The same orders under the other names the callers give them: most significant (byte or nibble) first,
		// as on the network, or least significant first.
		MSB16 = BigEndian,
		Normal = BigEndian,
		Direct = BigEndian,
		NetworkBitOrder = BigEndian,
		LSB16 = LittleEndian,
		Lsb = LittleEndian,
		Littlebit = LittleEndian,
		RightToLeft = LittleEndian,
		// 006's generic RTSP stream (AddressRtspFrameProvider): most significant bit first.
		MSB = Msb,
	}
}

namespace QuabeTec.PlatformInvoke
{
	/// <summary>How the native video decoder deinterlaces.</summary>
	public enum IppDeinterlacingMethod
	{
		Auto,
		Disable,
		Disabled,
		IPPI_INTER_FIELD,
		IPP_DISAB,
		IPP_FIELD_INTERLEAVING_AVG,
		IppLeBlop,
		Line,
		NoDeinterlacing,
		None,
		WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst,
		ippDIBob,
	}
}
