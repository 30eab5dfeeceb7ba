using System;
using Gardalor;

/// <summary>
/// The decoder factory the servers decode with (FrameServiceFactory, DecoderPool): the software decoders are FFmpeg's
/// (libavcodec through McLibav) and the JPEG decoder. No video-card decoder is in the source, so the card the DXVA
/// balancer weighs is one without hardware decoding (every channel stays on the CPU), and a channel asked to decode on
/// the card is reported to the balancer as failed there and gets the software H.264 decoder.
/// </summary>
public class DecoderFactory : FrameDecoderFactory
{
	public DecoderFactory(ICameraStreamsSource cameraStreamsSource, VideoRenderParams renderParams)
		: base(cameraStreamsSource, renderParams)
	{
	}

	protected override DecoderBase CreateDecoderFromContext(ChannelSizeKey sizeKey, DecodingSubscriberParams decodingParameters)
	{
		GetDxvaBalancer().OnGpuSubscriberFailed(sizeKey);
		return CreateFfmpegH264SwDecoder(decodingParameters);
	}

	protected override DecoderBase CreateFfmpegH264SwDecoder(DecodingSubscriberParams decodingParameters)
	{
		return CreateFrameDecoder(FrameDecoderTypes.FFmpegH264Lav53, decodingParameters);
	}

	protected override DecoderBase CreateNMjpegDecoder()
	{
		return new JpegFrameDecoder();
	}

	protected override IVideoStreamInfo CreateDecodeScheduler()
	{
		return new SoftwareOnlyCard();
	}

	/// <summary>
	/// A video card that decodes nothing: not accelerated, CPU-only, no load and no capacity.
	/// </summary>
	private sealed class SoftwareOnlyCard : IVideoStreamInfo
	{
		public Guid Id => Guid.Empty;

		public bool IsInterlaced => false;

		public ChannelLoadSnapshot ColorInfo => new ChannelLoadSnapshot();

		public double StartTime => 0;

		public double Duration => 0;

		public bool CanSeek()
		{
			return true;
		}
	}
}
