using System;
using Gardalor;
using Gardalor.PlatformInvoke.FFmpeg;

///<summary>
/// Implementation of decoder, based on FFMpeg HEVC decoder.
///</summary>
internal class FFmpegHevcDecoder : DecoderBase, IDisposable
{
	///<summary>
	/// Decoder instance.
	///</summary>
	private readonly FFmpegFrameDecoder _decoder;

	///<summary>
	/// Initializes new instance of FFmpegHevcDecoder class.
	///</summary>
	/// <param name="pixelFormat">Pixel format.</param>
	/// <param name="scalingQuality">Scaling quality.</param>
	/// <param name="frameSize">Frame size.</param>
	public FFmpegHevcDecoder(McPixelFormats pixelFormat, IppScaleQuality scalingQuality, FrameSize frameSize)
	{
		// All work is delegated to one FFmpeg frame decoder fixed to HEVC. The pixel format,
		// scaling quality and frame size given here are passed straight to it.
		_decoder = new FFmpegFrameDecoder(FFmpegCodecId.HEVC, pixelFormat, scalingQuality, frameSize);
	}

	///<summary>
	/// Codec-specific initialization data.
	///</summary>
	public override Byte[] SpecInitData
	{
		get
		{
			return _decoder.SpecInitData;
		}
	}

	///<summary>
	/// Whether the decoder is initialized.
	///</summary>
	public override Boolean IsAvailable
	{
		get
		{
			// This reflects only whether the wrapped decoder has been initialized, so it stays
			// false until Initialize succeeds.
			return _decoder.IsInitialized;
		}
	}

	///<summary>
	/// Initializes decoder.
	///</summary>
	/// <param name="extraData">Extra data.</param>
	public override Int32 Initialize(Byte[] extraData)
	{
		return _decoder.Initialize(extraData);
	}

	/// <summary>
	/// Decodes the specified frame.
	/// </summary>
	public override Boolean TryDecodeFrame(IReferencedBytes bytes, ref VideoRequiredTypes filled, ref DecodedFrame2 frameIFormat, ref EncodedPacket info, FrameSize frameSize)
	{
		return _decoder.TryDecodeFrame(bytes, ref filled, ref frameIFormat, ref info, frameSize);
	}

	/// <summary>
	/// Decodes the I-frame bytes.
	/// </summary>
	public override Boolean TryDecodeFrameRaw(IReferencedBytes bytes, ref VideoRequiredTypes filled, ref DecodedFrame2 frameIFormat, ref EncodedPacket info, FrameSize frameSize)
	{
		// Raw decoding goes through the same path as TryDecodeFrame.
		return _decoder.TryDecodeFrame(bytes, ref filled, ref frameIFormat, ref info, frameSize);
	}

	///<summary>
	/// Gets decoded frame in RGB24.
	///</summary>
	/// <param name = "target">Target array.</param>
	/// <param name = "offset">Offset.</param>
	/// <param name="frameSize">Frame size.</param>
	public override Boolean TryDecode(ref Byte[] target, ref Int32 offset, FrameSize frameSize)
	{
		// This path always asks for RGB24, whatever pixel format was set at construction.
		return _decoder.TryGetDecodedFrame(ref target, ref offset, frameSize, McPixelFormats.RGB24);
	}

	public override void Reset()
	{
		// Reset releases the wrapped decoder's state without disposing it. Dispose does the final
		// cleanup.
		_decoder.Release();
	}

	///<summary>
	/// Dispose method.
	///</summary>
	public void Dispose()
	{
		_decoder.Dispose();
	}
}
