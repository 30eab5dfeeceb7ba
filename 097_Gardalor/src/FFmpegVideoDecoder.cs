/*
 * Adapts a NativeVideoDecoder set up for the MPEG4 codec id to the VideoDecoderBase contract by
 * forwarding every member to that one instance. The constructor fixes the codec, pixel format,
 * scale quality and decoding resolution. Callers then call Initialize and decode packets, and
 * Dispose releases the native decoder.
 */
using System;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using Gardalor.PlatformInvoke.FFmpeg;

internal class FFmpegVideoDecoder : VideoDecoderBase, IDisposable
{
	/// <summary>
	/// Created once in the constructor and owned by this object, which disposes it in Dispose.
	/// </summary>
	private readonly NativeVideoDecoder _ffmpegVideoDecoder;

	public FFmpegVideoDecoder(McPixelFormats pixelsFormat, IppScaleQuality scaleQuality, Int32Size decodingResolution)
	{
		_ffmpegVideoDecoder = new NativeVideoDecoder(FFmpegCodecId.MPEG4, pixelsFormat, scaleQuality, decodingResolution);
	}

	public override Byte[] SpecInitData
	{
		get { return _ffmpegVideoDecoder.SpecInitData; }
	}

	public override bool IsInitialized
	{
		get { return _ffmpegVideoDecoder.IsInitialized; }
	}

	public override int Initialize(Byte[] sps)
	{
		return _ffmpegVideoDecoder.Initialize(sps);
	}

	public override DecodeStatus Decode(VideoPacket stateData,
												 VideoFormatInfo frameInfo,
												 ref FrameTransferData decodedFrame)
	{
		return _ffmpegVideoDecoder.Decode(stateData,
														   frameInfo,
														   ref decodedFrame);
	}

	/// <summary>
	/// Decode, DecodeFrame, DecodeUsingIppScale and DecodeUsingSwScale all pass the same arguments
	/// to the same native Decode, so choosing among them changes nothing here.
	/// </summary>
	public override DecodeStatus DecodeFrame(VideoPacket stateData,
											   VideoFormatInfo frameInfo,
											   ref FrameTransferData decodedFrame)
	{
		return _ffmpegVideoDecoder.Decode(stateData,
														   frameInfo,
														   ref decodedFrame);
	}

	/// <summary>
	/// Always throws InvalidOperationException, so callers must use one of the other decode
	/// methods.
	/// </summary>
	public override DecodeStatus DecodeAndFlush(VideoPacket stateData, VideoFormatInfo frameInfo, ref FrameTransferData decodedFrame)
	{
		throw new InvalidOperationException("Decode_B");
	}

	public override DecodeStatus DecodeUsingIppScale(VideoPacket stateData,
													   VideoFormatInfo frameInfo,
													   ref FrameTransferData decodedFrame)
	{
		return _ffmpegVideoDecoder.Decode(stateData,
														   frameInfo,
														   ref decodedFrame);
	}

	public override DecodeStatus DecodeUsingSwScale(VideoPacket stateData,
													  VideoFormatInfo frameInfo,
													  ref FrameTransferData decodedFrame)
	{
		return _ffmpegVideoDecoder.Decode(stateData,
														   frameInfo,
														   ref decodedFrame);
	}

	/// <summary>
	/// Copies the current frame into the caller's buffer as BGRA32, whatever pixel format was given
	/// to the constructor; the buffer and its length are passed by ref, so the native side may
	/// replace them.
	/// </summary>
	public override bool TryDecodeFrame(ref byte[] pps, ref int ppsLength, Int32Size imageResolution)
	{
		return _ffmpegVideoDecoder.TryCopyFrame(ref pps, ref ppsLength, imageResolution, McPixelFormats.BGRA32);
	}

	public override void ReleaseDecoder()
	{
		_ffmpegVideoDecoder.ReleaseDecoder();
	}

	public void Dispose()
	{
		_ffmpegVideoDecoder.Dispose();
	}
}
