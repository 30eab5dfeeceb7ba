/*
 * Builds the video and audio decoders that frames need. CreateFrameDecoder maps a decoder type to
 * a concrete video decoder and hands scaling settings from the subscriber parameters to the
 * decoders that take them. Two of those types are delegated to abstract methods a subclass
 * implements. GetDxvaBalancer lazily creates and starts one shared balancer per factory. The sound
 * methods pick an audio decoder from a frame's encoding format, and the Ex variant builds a new
 * one only when the frame's format parameters no longer match the decoder in use.
 */
using Gardalor;
using QuabeTec.PlatformInvoke;
using Gardalor.DecodingSystem;
using Gardalor.Sound;
using System;

public abstract class FrameDecoderFactory : IService, IDecoderFactory
{
	/// <summary>
	/// Required: the constructor rejects null, and the value feeds the CameraStreamSizeResolver
	/// given to the balancer.
	/// </summary>
	private readonly ICameraStreamsSource cameraStreamsSource;
	/// <summary>
	/// Written once under balancerLock and volatile, so the unlocked read in GetDxvaBalancer sees
	/// the reference only after it was assigned, which happens after the scheduler was started.
	/// </summary>
	private volatile DxvaBalancer dxvaBalancer;
	/// <summary>
	/// Not null-checked, unlike the streams source; it is passed unchanged to the balancer.
	/// </summary>
	private readonly VideoRenderParams renderParams;
	private readonly object balancerLock = new object();
	protected FrameDecoderFactory(ICameraStreamsSource cameraStreamsInfoService, VideoRenderParams frameResourceProvider)
	{
		if (cameraStreamsInfoService == null)
		{
			throw new ArgumentNullException("cameraStreamsInfoService");
		}
		this.cameraStreamsSource = cameraStreamsInfoService;
		this.renderParams = frameResourceProvider;
	}
	protected abstract DecoderBase CreateDecoderFromContext(ChannelSizeKey sizeKey, DecodingSubscriberParams decodingParameters);
	protected abstract DecoderBase CreateFfmpegH264SwDecoder(DecodingSubscriberParams decodingParameters);
	protected abstract DecoderBase CreateNMjpegDecoder();
	protected abstract IVideoStreamInfo CreateDecodeScheduler();
	/// <summary>
	/// decodingParameters must not be null, because its PostDecodingParameters is read before the
	/// switch. Without post-decoding parameters the size-taking decoders get an empty size, RGB32
	/// and IPP_SMOOTH; deinterlacingMethod is used only in the IntelH264Ipp61 case.
	/// </summary>
	public DecoderBase CreateFrameDecoder(FrameDecoderTypes frameDecoderTypes, DecodingSubscriberParams decodingParameters, IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.IPP_DISAB)
	{
		Int32Size empty = Int32Size.Empty;
		McPixelFormats pixelFormat = McPixelFormats.RGB32;
		IppScaleQuality quality = IppScaleQuality.IPP_SMOOTH;
		VideoConvertorParameters postDecodingParameters = decodingParameters.PostDecodingParameters;
		if (postDecodingParameters != null)
		{
			empty = new Int32Size(postDecodingParameters.ScaledWidth, postDecodingParameters.ScaledHeight);
			pixelFormat = postDecodingParameters.PixelFormat;
			quality = postDecodingParameters.ScalingQuality;
		}
		// Each call yields a new decoder; FFmpegH264Sw and NMjpegDecoder go through the abstract
		// methods, and a value outside the listed cases throws ArgumentOutOfRangeException.
		switch (frameDecoderTypes)
		{
		case FrameDecoderTypes.FFmpegH264Lav53:
			return new PixelFormatCheckedFfmpegDecoder(pixelFormat, quality, empty);
		case FrameDecoderTypes.IntelH264Ipp61:
			return new AlternativeH264IppDecoder(deinterlacingMethod);
		case FrameDecoderTypes.FFmpegH264Sw:
			return this.CreateFfmpegH264SwDecoder(decodingParameters);
		case FrameDecoderTypes.FFmpegMpeg4Lav53:
			return new FFmpegVideoDecoder(pixelFormat, quality, empty);
		case FrameDecoderTypes.IntelMpeg4Ipp61:
			return new Mpeg4IppDecoder();
		case FrameDecoderTypes.NMjpegDecoder:
			return this.CreateNMjpegDecoder();
		case FrameDecoderTypes.FFmpegHevc:
			return new FfmpegHevcDecoder(pixelFormat, quality, empty);
		case FrameDecoderTypes.FFmpegMjpegDecoder:
			return new FfmpegSimpleDecoder(pixelFormat, quality, empty);
		case FrameDecoderTypes.IntelMjpegDecoder:
			return new JpegFrameDecoder();
		case FrameDecoderTypes.FFmpegMxPegDecoder:
			return new FfmpegStreamDecoder(pixelFormat, quality, empty);
		default:
			throw new ArgumentOutOfRangeException("frameDecoderTypes");
		}
	}
	/// <summary>
	/// Double-checked lazy creation: the first check skips the lock once the balancer exists, and
	/// the second check inside the lock stops two racing callers from each building and starting a
	/// balancer.
	/// </summary>
	public DxvaBalancer GetDxvaBalancer()
	{
		if (this.dxvaBalancer != null)
		{
			return this.dxvaBalancer;
		}
		lock (this.balancerLock)
		{
			if (this.dxvaBalancer != null)
			{
				return this.dxvaBalancer;
			}
			IVideoStreamInfo streamInfo = this.CreateDecodeScheduler();
			DecoderChannel channel = new DecoderChannel(80.0, 70.0, 3.0, 6.0, AppDefaults.DefaultWindowSize, streamInfo);
			DxvaBalancer balancer = new DxvaBalancer(new CameraStreamSizeResolver(this.cameraStreamsSource), channel, this.renderParams);
			// The field is assigned only after Start returns, so no caller receives a balancer
			// whose scheduling has not begun; if construction or Start throws, the field stays
			// null and the next call tries again.
			BalanceScheduler.Start(balancer, channel, streamInfo, 10000);
			this.dxvaBalancer = balancer;
		}
		return this.dxvaBalancer;
	}
	public DecoderBase CreateDecoderForSource(ChannelSizeKey sizeKey, DecodingSubscriberParams decodingParameters)
	{
		return this.CreateDecoderFromContext(sizeKey, decodingParameters);
	}
	/// <summary>
	/// Every successful path calls Initialize before returning. The G726, AAC and IMA cases cast
	/// the frame to G726Frame, AACFrame and IMAFrame, so the frame's runtime type must match its
	/// EncodingFormat or the cast throws; a format with no case throws ArgumentException.
	/// </summary>
	public SoundDecoder CreateSoundDecoderFromFrame(SoundFrame frame)
	{
		SoundDecoder soundDecoder;
		switch (frame.EncodingFormat)
		{
		case FrameEncodingFormats.PCM:
			soundDecoder = new PCMDecoder();
			break;
		// The G-family decoders other than G726 are built from sample rate and bitrate alone.
		case FrameEncodingFormats.G711A:
			soundDecoder = new G711ADecoder(new GFormat(frame.SamplesPerSecond, frame.Bitrate));
			break;
		case FrameEncodingFormats.G711U:
			soundDecoder = new G711UDecoder(new GFormat(frame.SamplesPerSecond, frame.Bitrate));
			break;
		case FrameEncodingFormats.G722:
			soundDecoder = new G7221Decoder(new GFormat(frame.SamplesPerSecond, frame.Bitrate));
			break;
		case FrameEncodingFormats.G729A:
			soundDecoder = new G729ADecoder(new GFormat(frame.SamplesPerSecond, frame.Bitrate));
			break;
		case FrameEncodingFormats.G726AMR:
			soundDecoder = new GSMAMRDecoder(new GFormat(frame.SamplesPerSecond, frame.Bitrate));
			break;
		case FrameEncodingFormats.G726:
		{
			GFormat gFormat = new GFormat(frame.SamplesPerSecond, frame.Bitrate, ((G726Frame)frame).BitOrder);
			soundDecoder = new G726Decoder(gFormat);
			break;
		}
		case FrameEncodingFormats.AAC:
		{
			AACFormat aacFormat = new AACFormat(((AACFrame)frame).Profile, frame.Bitrate, frame.BitsPerSample, frame.SamplesPerSecond, frame.Channels);
			soundDecoder = new AACDecoder(aacFormat);
			break;
		}
		case FrameEncodingFormats.MP3:
			soundDecoder = new MPEGAudioDecoder();
			break;
		case FrameEncodingFormats.IMA:
		{
			IMAFormat formatinfo = new IMAFormat(frame.Channels, ((IMAFrame)frame).BitOrder);
			soundDecoder = new IMADecoder(formatinfo);
			break;
		}
		case FrameEncodingFormats.MSADPCM:
		{
			MSADPCMFormat format = new MSADPCMFormat(frame.SamplesPerSecond, frame.Channels);
			soundDecoder = new MSADPCMDecoder(format);
			break;
		}
		default:
			throw new ArgumentException();
		}
		soundDecoder.Initialize();
		return soundDecoder;
	}
	/// <summary>
	/// Returns null when the current decoder can keep working: either its stored format equals the
	/// one built from this frame, or the format is PCM, MP3 or any other value without a case. A
	/// non-null result is a fresh, initialized decoder from CreateSoundDecoderFromFrame. The
	/// decoder argument must be of the type that matches the frame's format, since each case casts
	/// it.
	/// </summary>
	public SoundDecoder CreateSoundDecoderFromFrameEx(SoundDecoder decoder, SoundFrame frame)
	{
		SoundDecoder result = null;
		switch (frame.EncodingFormat)
		{
		case FrameEncodingFormats.G711A:
		case FrameEncodingFormats.G711U:
		case FrameEncodingFormats.G722:
		case FrameEncodingFormats.G729A:
		case FrameEncodingFormats.G726AMR:
			if (!GFormat.IsEqualParameters(((GStandartDecoder)decoder).Format, new GFormat(frame.SamplesPerSecond, frame.Bitrate)))
			{
				result = this.CreateSoundDecoderFromFrame(frame);
			}
			break;
		// G726 also compares bit order, which the other G-family cases leave out of their GFormat.
		case FrameEncodingFormats.G726:
		{
			GFormat other = new GFormat(frame.SamplesPerSecond, frame.Bitrate, ((G726Frame)frame).BitOrder);
			if (!GFormat.IsEqualParameters(((GStandartDecoder)decoder).Format, other))
			{
				result = this.CreateSoundDecoderFromFrame(frame);
			}
			break;
		}
		case FrameEncodingFormats.AAC:
		{
			AACFormat other = new AACFormat(((AACFrame)frame).Profile, frame.Bitrate, frame.BitsPerSample, frame.SamplesPerSecond, frame.Channels);
			if (!AACFormat.IsEqualParameters(((AACDecoder)decoder).Format, other))
			{
				result = this.CreateSoundDecoderFromFrame(frame);
			}
			break;
		}
		case FrameEncodingFormats.IMA:
		{
			IMAFormat other = new IMAFormat(frame.Channels, ((IMAFrame)frame).BitOrder);
			if (!IMAFormat.IsEqualParameters(((IMADecoder)decoder).Format, other))
			{
				result = this.CreateSoundDecoderFromFrame(frame);
			}
			break;
		}
		case FrameEncodingFormats.MSADPCM:
		{
			MSADPCMFormat other = new MSADPCMFormat(frame.SamplesPerSecond, frame.Channels);
			if (!MSADPCMFormat.IsEqualParameters(((MSADPCMDecoder)decoder).Format, other))
			{
				result = this.CreateSoundDecoderFromFrame(frame);
			}
			break;
		}
		}
		return result;
	}
}
