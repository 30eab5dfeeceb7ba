/*
 * Holds fixed rate, scale and frame-size figures for a decoding channel, plus load figures that
 * can be changed, and answers capability questions. The constructor sets the rate figures once.
 * The three load values are plain read-write properties with no range checks. Each capability
 * answer comes either from the frame size or from one property or call on the given stream info.
 */
using Gardalor;
using QuabeTec.DecodingServer.DecodersService;
using QuabeTec.DecodingServer.ClientSide.Dxva;
using QuabeTec.DecodingServer.Common;
using Gardalor.Util;

internal partial class DecoderChannel : IDecoderCapabilities
{
	private readonly IVideoStreamInfo _streamInfo;

	private readonly double _pixelRate;

	private readonly double _bitRate;

	private readonly double _frameRate;

	private readonly double _scale;

	private readonly Int32Size _frameSize;

	private double _currentLoad;

	private double _peakLoad;

	private double _averageLoad;

	public double PixelRate => _pixelRate;

	public double BitRate => _bitRate;

	public double FrameRate => _frameRate;

	public double Scale => _scale;

	public Int32Size FrameSize => _frameSize;

	public double CurrentLoad
	{
		get { return _currentLoad; }
		set { _currentLoad = value; }
	}

	public double PeakLoad
	{
		get { return _peakLoad; }
		set { _peakLoad = value; }
	}

	public double AverageLoad
	{
		get { return _averageLoad; }
		set { _averageLoad = value; }
	}

	public DecoderChannel(double pixelRate, double bitRate, double frameRate, double scale, Int32Size frameSize, IVideoStreamInfo streamInfo)
	{
		_pixelRate = pixelRate;
		_bitRate = bitRate;
		_frameRate = frameRate;
		_scale = scale;
		_frameSize = frameSize;
		_streamInfo = streamInfo;
	}

	/// <summary>
	/// An empty size is never supported. Otherwise one smaller dimension is enough: with a
	/// 1920x1080 frame, 1920x720 gives true and 1920x1080 gives false.
	/// </summary>
	public bool IsResolutionSupported(Int32Size size)
	{
		if (size.IsEmpty)
		{
			return false;
		}

		return size.Height < FrameSize.Height || size.Width < FrameSize.Width;
	}

	public bool SupportsCodec()
	{
		// The result is whatever the stream info's CanSeek returns.
		return _streamInfo.CanSeek();
	}

	public bool SupportsInterlacing()
	{
		// This is true only when the stream's StartTime is strictly greater than
		// InterlacingThreshold.
		return _streamInfo.StartTime > InterlacingThreshold;
	}

	public bool SupportsScaling()
	{
		// This is true only when the stream's Duration is strictly greater than ScalingThreshold.
		return _streamInfo.Duration > ScalingThreshold;
	}

	public bool IsHardwareAccelerated()
	{
		// The result mirrors the stream info's IsInterlaced flag.
		return _streamInfo.IsInterlaced;
	}
}
