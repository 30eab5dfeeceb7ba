/*
 * Builds decoders for camera media: video frame decoders chosen by a decoder type enum, audio
 * decoders chosen by a frame's format tag, and one shared decoding service created lazily on first
 * request. DecoderSession is the base return type for video decoders; its flags are volatile so
 * stop and dispose requests are seen across threads. Subclasses supply the platform-specific parts
 * (software H.264, Nmjpeg, media stream info and the DecoderInput-based path), while the common
 * types are built directly here. The shared service is built once under a lock, and balancing is
 * started before other callers can see it.
 */
using System;
using System.Threading;
using Gardalor;
using QuabeTec.PlatformInvoke;

///<summary>
/// Class DecoderSession implements basic behaviour of decoding subscriber.
///</summary>
public class DecoderSession
{
	/// <summary>
	/// Not assigned here; it stays null unless a subclass or caller sets it.
	/// </summary>
	public ManualResetEvent FrameReadySignal;
	
	///<summary>
	/// Flag, exclude subscriber from container.
	///</summary>
	public volatile Boolean IsStopRequested;

	///<summary>
	/// Flag, that subscriber is disposed.
	///</summary>
	public volatile Boolean IsDisposed;

	///<summary>
	/// Resets the subscriber.
	///</summary>
	public virtual void Reset()
	{
	}

	///<summary>
	/// Returns whether the subscriber is busy.
	///</summary>
	public virtual Boolean IsBusy
	{
		get
		{
			// The base session never reports itself busy; subclasses override this to report real
			// load.
			return false;
		}
	}
}

///<summary>
/// Class CameraDecoderFactory implements base behaviour of decoder site. 
///</summary>
public abstract class CameraDecoderFactory : IService, IDecoderFactory
{
	///<summary>
	/// Service for getting camera stream information.
	///</summary>
	private readonly CameraStreamsInfo2 _cameraStreamsInfo;

	///<summary>
	/// Shared decoding service.
	///</summary>
	private volatile CachedDecodingService _decodingService;

	///<summary>
	/// Decoding settings.
	///</summary>
	private readonly DecodingSettings _decodingSettings;

	///<summary>
	/// Returns new frame decoder.
	///</summary>
	///<param name="decoderInput">Decoder input.</param>
	///<param name="subscriberParams">Declared parameters of subscriber.</param>
	protected abstract DecoderSession CreateDecoderCore(DecoderInput decoderInput, DecodingSubscriberParams subscriberParams);

	///<summary>
	/// Returns new instance of decoding subscriber.
	///</summary>
	///<param name="subscriberParams">Declared parameters of subscriber.</param>
	protected abstract DecoderSession CreateSoftwareH264Decoder(DecodingSubscriberParams subscriberParams);

	///<summary>
	/// Creates new Nmjpeg frame decoder.
	///</summary>
	protected abstract DecoderSession CreateNmjpegDecoder();

	///<summary>
	/// Returns new instance of IMediaStreamInfo implementation.
	///</summary>
	protected abstract IMediaStreamInfo CreateMediaStreamInfo();

	/// <summary>
	/// Guards only the one-time creation of _decodingService in GetCapabilities.
	/// </summary>
	private readonly Object _syncRoot = new Object();

	///<summary>
	/// Initializes new instance of CameraDecoderFactory class.
	///</summary>
	///<param name="cameraStreamsInfoService">Service for getting information about camera streams.</param>
	///<param name="decodingSettings">Decoding settings.</param>
	protected CameraDecoderFactory(CameraStreamsInfo2 cameraStreamsInfoService, DecodingSettings decodingSettings)
	{
		// Only the streams info service is checked; decodingSettings may be null and is passed as
		// is to the shared service.
		if (cameraStreamsInfoService == null)
			throw new ArgumentNullException("cameraStreamsInfoService");
		_cameraStreamsInfo = cameraStreamsInfoService;
		_decodingSettings = decodingSettings;
	}

	///<summary>
	/// Creates frame decoder.
	///</summary>
	///<param name="frameDecoderType">Decoder type.</param>
	///<param name="subscriberParams">Declared parameters of subscriber.</param>
	///<param name = "deinterlacingMethod">Method of deinterlacing (IntelH264Ipp61 decoder).</param>
	public DecoderSession CreateDecoder(FrameDecoderTypes frameDecoderType, DecodingSubscriberParams subscriberParams, IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.ippDIBob)
	{
		// Defaults used when the subscriber declares no post-decoding parameters: original size,
		// YUV420P and nearest-neighbour scaling.
		FrameSize frameSize = FrameSize.Original;
		McPixelFormats pixelFormat = McPixelFormats.YUV420P;
		IppScaleQuality scalingQuality = IppScaleQuality.ippNearestNeighbor;
		Gardalor.DecodingSystem.VideoConvertorParameters fp = subscriberParams.PostDecodingParameters;
		if (fp != null)
		{
			// For example, ScaledWidth 640 and ScaledHeight 360 give a 640x360 target frame size.
			frameSize = new FrameSize(fp.ScaledWidth, fp.ScaledHeight);
			pixelFormat = fp.PixelFormat;
			scalingQuality = fp.ScalingQuality;
		}
		// Only the four FFmpeg wrapper cases (Lav53 H.264, Lav53 MPEG-4, HEVC, MJPEG) use the
		// size, pixel format and scaling values; the Intel H.264 case uses only
		// deinterlacingMethod, and the other cases use none of them.
		switch (frameDecoderType)
		{
			case FrameDecoderTypes.FFmpegH264Lav53:
				return new Mpeg4DecoderWrapper(pixelFormat, scalingQuality, frameSize);
			case FrameDecoderTypes.IntelH264Ipp61:
				return new IppH264Decoder(deinterlacingMethod);
			case FrameDecoderTypes.FFmpegH264Sw:
				return CreateSoftwareH264Decoder(subscriberParams);
			case FrameDecoderTypes.FFmpegMpeg4Lav53:
				return new FFmpegVideoDecoder(pixelFormat, scalingQuality, frameSize);
			case FrameDecoderTypes.IntelMpeg4Ipp61:
				return new Mpeg4Decoder();
			case FrameDecoderTypes.NMjpegDecoder:
				return CreateNmjpegDecoder();
			case FrameDecoderTypes.FFmpegHevc:
				return new FFmpegHevcDecoder(pixelFormat, scalingQuality, frameSize);
			case FrameDecoderTypes.FFmpegMjpegDecoder:
				return new DecoderWrapper(pixelFormat, scalingQuality, frameSize);
			case FrameDecoderTypes.IntelMjpegDecoder:
				return new JpegFrameDecoder();

			default:
				// Any enum value not listed here, including new ones, ends in this exception.
				throw new ArgumentOutOfRangeException("frameDecoderTypes");
		}
	}

	///<summary>
	/// Provides the shared decoding service.
	///</summary>
	public CachedDecodingService GetCapabilities()
	{
		// Fast path without locking; the field is volatile, so a fully built service published by
		// another thread is seen here.
		if (_decodingService != null)
			return _decodingService;
		lock (_syncRoot)
		{
			// Second check inside the lock, so threads that waited on the lock do not build a
			// second service.
			if (_decodingService != null)
				return _decodingService;
			var mediaStreamInfo = CreateMediaStreamInfo();
			DecodingTimingPolicy timingPolicy = new DecodingTimingPolicy(70, 3,
				6,
				DecodingDefaults.DefaultTimeCodeMode, mediaStreamInfo);
			CachedDecodingService decodingService = new CachedDecodingService(new CameraStreamsInfoProvider(_cameraStreamsInfo), timingPolicy,
				_decodingSettings);
			// Balancing starts before the field is assigned, so no caller on the fast path gets
			// the service before balancing has begun.
			BalanceScheduler.StartBalancing(decodingService, timingPolicy, mediaStreamInfo, 10000);
			_decodingService = decodingService;
		}
		return _decodingService;
	}

	///<summary>
	/// Creates subscriber service.
	///</summary>
	///<param name="decoderType">        Type of decoder.</param>
	///<param name="subscriberParams">Declared parameters of subscriber.</param>
	public DecoderSession CreateDecoder(DecoderInput decoderType, DecodingSubscriberParams subscriberParams)
	{
		// This overload adds nothing of its own; the subclass decides which session to build from
		// the input.
		return CreateDecoderCore(decoderType, subscriberParams);
	}

	public Gardalor.Sound.SoundDecoder CreateSoundDecoderFromFrame(Gardalor.Sound.SoundFrame frame)
	{
		Gardalor.Sound.SoundDecoder result;
		// The IMA, G726 and AAC cases cast the frame to its specific frame type, so those tags
		// require a matching frame subclass or the cast throws InvalidCastException.
		switch (frame.FormatTag)
		{
			case FrameEncodingFormats.PCM:
				result = new Gardalor.Sound.PCMDecoder();
				break;
			case FrameEncodingFormats.IMA:
				result = new Gardalor.Sound.IMADecoder(new Gardalor.Sound.IMAFormat(frame.Channels, ((Gardalor.Sound.IMAFrame)frame).BitOrder));
				break;
			case FrameEncodingFormats.MPEG_AUDIO:
				result = new Gardalor.Sound.MPEGAudioDecoder();
				break;
			case FrameEncodingFormats.MS_ADPCM:
				result = new Gardalor.Sound.MSADPCMDecoder(new Gardalor.Sound.MSADPCMFormat(frame.SamplesPerSecond, frame.Channels));
				break;
			case FrameEncodingFormats.G711A:
				result = new Gardalor.Sound.G711ADecoder(new Gardalor.Sound.GFormat(frame.SamplesPerSecond, frame.Bitrate));
				break;
			case FrameEncodingFormats.G711U:
				result = new Gardalor.Sound.G711UDecoder(new Gardalor.Sound.GFormat(frame.SamplesPerSecond, frame.Bitrate));
				break;
			case FrameEncodingFormats.G722_1:
				result = new Gardalor.Sound.G7221Decoder(new Gardalor.Sound.GFormat(frame.SamplesPerSecond, frame.Bitrate));
				break;
			case FrameEncodingFormats.G726:
				result = new Gardalor.Sound.G726Decoder(new Gardalor.Sound.GFormat(frame.SamplesPerSecond, frame.Bitrate, ((Gardalor.Sound.G726Frame)frame).BitOrder));
				break;
			case FrameEncodingFormats.G729A:
				result = new Gardalor.Sound.G729ADecoder(new Gardalor.Sound.GFormat(frame.SamplesPerSecond, frame.Bitrate));
				break;
			case FrameEncodingFormats.GSM_AMR:
				result = new Gardalor.Sound.GSMAMRDecoder(new Gardalor.Sound.GFormat(frame.SamplesPerSecond, frame.Bitrate));
				break;
			case FrameEncodingFormats.AAC:
				result = new Gardalor.Sound.AACDecoder(new Gardalor.Sound.AACFormat(((Gardalor.Sound.AACFrame)frame).Profile, frame.Bitrate, frame.BitsPerSample, frame.SamplesPerSecond, frame.Channels));
				break;
			default:
				// A format tag not listed above throws before any decoder is created.
				throw new ArgumentException();
		}
		// Every decoder built here is initialized before it is returned, so callers get a ready
		// decoder.
		result.Initialize();
		return result;
	}

	/// <summary>
	/// Returns a new decoder only when the frame's format parameters differ from those of the given
	/// decoder; it returns null when they match, and also for tags not listed, such as PCM and MPEG
	/// audio.
	/// </summary>
	public Gardalor.Sound.SoundDecoder CreateSoundDecoderFromFrameEx(Gardalor.Sound.SoundDecoder decoder, Gardalor.Sound.SoundFrame frame)
	{
		Gardalor.Sound.SoundDecoder result = null;
		switch (frame.FormatTag)
		{
			case FrameEncodingFormats.G711A:
			case FrameEncodingFormats.G711U:
			case FrameEncodingFormats.G722_1:
			case FrameEncodingFormats.G729A:
			case FrameEncodingFormats.GSM_AMR:
				// The existing decoder must be a GStandartDecoder for these tags, otherwise the
				// cast throws; a sample rate or bitrate change leads to a fresh, initialized
				// decoder.
				if (!Gardalor.Sound.GFormat.IsEqualParameters(((Gardalor.Sound.GStandartDecoder)decoder).Format, new Gardalor.Sound.GFormat(frame.SamplesPerSecond, frame.Bitrate))) result = CreateSoundDecoderFromFrame(frame);
				break;
			case FrameEncodingFormats.G726:
				// Same check as above, but bit order is also compared for G726.
				if (!Gardalor.Sound.GFormat.IsEqualParameters(((Gardalor.Sound.GStandartDecoder)decoder).Format, new Gardalor.Sound.GFormat(frame.SamplesPerSecond, frame.Bitrate, ((Gardalor.Sound.G726Frame)frame).BitOrder))) result = CreateSoundDecoderFromFrame(frame);
				break;
			case FrameEncodingFormats.AAC:
				if (!Gardalor.Sound.AACFormat.IsEqualParameters(((Gardalor.Sound.AACDecoder)decoder).Format, new Gardalor.Sound.AACFormat(((Gardalor.Sound.AACFrame)frame).Profile, frame.Bitrate, frame.BitsPerSample, frame.SamplesPerSecond, frame.Channels))) result = CreateSoundDecoderFromFrame(frame);
				break;
			case FrameEncodingFormats.IMA:
				if (!Gardalor.Sound.IMAFormat.IsEqualParameters(((Gardalor.Sound.IMADecoder)decoder).Format, new Gardalor.Sound.IMAFormat(frame.Channels, ((Gardalor.Sound.IMAFrame)frame).BitOrder))) result = CreateSoundDecoderFromFrame(frame);
				break;
			case FrameEncodingFormats.MS_ADPCM:
				if (!Gardalor.Sound.MSADPCMFormat.IsEqualParameters(((Gardalor.Sound.MSADPCMDecoder)decoder).Format, new Gardalor.Sound.MSADPCMFormat(frame.SamplesPerSecond, frame.Channels))) result = CreateSoundDecoderFromFrame(frame);
				break;
		}
		return result;
	}
}
