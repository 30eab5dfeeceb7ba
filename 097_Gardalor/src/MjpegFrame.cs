/*
 * Decodes one MJPEG frame with a JPEG decoder or an FFmpeg-based decoder, depending on which
 * decoder object the decoding framework passes in. Two rules are registered for the Partly level.
 * The rule built on the BMP frame decoding runs a full JPEG decode that also yields a picture,
 * while the plain rule runs a DC-only JPEG decode; the FFmpeg path is the same for both. JPEG
 * results stay as planar samples in rawYCrCbData and FFmpeg results in blocksData. GetRawBytes and
 * GetProcessedBytes pick the matching converter by asking which decoder served the Partly
 * decoding.
 */
using System;

using Gardalor;
using QuabeTec.DecodingSystem;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;

public class MjpegFrame : FrameImageDecoder
{
	#region Члены

	/// <summary>
	/// Rule built from the BMP frame decoding with Partly in both arrays; it is registered with
	/// DecodeWithPicture.
	/// </summary>
	private static readonly FrameDecodingRule partlyFromBmpRule;
	/// <summary>
	/// Rule for Partly with both arrays empty; it is registered with DecodeWithoutPicture.
	/// </summary>
	private static readonly FrameDecodingRule partlyRule;
	/// <summary>
	/// Copied from the constructor's forCalcPicture argument. It is only exposed through IsPartial
	/// and does not choose the decode path here.
	/// </summary>
	private readonly bool isPartial;

	#endregion

	#region Свойства

	public bool IsPartial
	{
		get
		{
			return isPartial;
		}
	}

	public override FrameTypes FrameType
	{
		get
		{
			return FrameTypes.Video;
		}
	}

	public override FrameEncodingFormats EncodingFormat
	{
		get
		{
			return FrameEncodingFormats.IntensityBitmap;
		}
	}

	public override Boolean IsAvailable
	{
		get
		{
			return CanDecode(FrameDecodings.Partly);
		}
	}

	#endregion

	#region Статический конструктор

	/// <summary>
	/// Both rules are built once and shared by every instance.
	/// </summary>
	static MjpegFrame()
	{
		partlyFromBmpRule = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, new[] { FrameDecodings.Partly }, new[] { FrameDecodings.Partly });
		partlyRule = new FrameDecodingRule(FrameDecodings.Partly, new FrameDecodings[0], new FrameDecodings[0]);
	}

	#endregion

	#region Конструкторы

	/// <summary>
	/// Every instance registers both rules, whatever the value of forCalcPicture.
	/// </summary>
	public MjpegFrame(IReferencedBytes bytes, Boolean forCalcPicture = false) : base(bytes)
	{
		RegisterDecoding(partlyFromBmpRule, DecodeWithPicture);
		RegisterDecoding(partlyRule, DecodeWithoutPicture);
		isPartial = forCalcPicture;
	}

	#endregion

	#region Переопределенные члены

	public override DecodeStatus DecodePartly()
	{
		return Decode(FrameDecodings.Partly);
	}

	/// <summary>
	/// The decoder object that served the Partly decoding decides the source buffer. Any other
	/// decoder type, or none, yields null.
	/// </summary>
	public override Byte[] GetRawBytes()
	{
		var decoder = GetInput(FrameDecodings.Partly);
		if (decoder is JpegFrameDecoder)
			return GetJpegYCbCrBytes();
		if (decoder is FfmpegSimpleDecoder)
			return GetFfmpegYCbCrBytes();
		return null;
	}

	public override Byte[] GetProcessedBytes()
	{
		var decoder = GetInput(FrameDecodings.Partly);
		if (decoder is JpegFrameDecoder)
			return GetJpegBgrBytes();
		if (decoder is FfmpegSimpleDecoder)
			return GetFfmpegBgrBytes();
		return null;
	}

	#endregion

	#region Методы

	/// <summary>
	/// The JPEG decoder gets the full decode with a picture, while FFmpeg decodes exactly as in
	/// DecodeWithoutPicture. Any other decoder type throws rather than returning Fail.
	/// </summary>
	private DecodeStatus DecodeWithPicture(DecoderBase frameDecoder)
	{
		var decoder = frameDecoder as JpegFrameDecoder;
		if (decoder != null)
			return DecodeJpeg(decoder, true) ? DecodeStatus.Success : DecodeStatus.Fail;

		var decoder2 = frameDecoder as FfmpegSimpleDecoder;
		if (decoder2 != null)
			return DecodeFfmpeg(decoder2) ? DecodeStatus.Success : DecodeStatus.Fail;

		throw new ArgumentOutOfRangeException("frameDecoder");
	}

	private DecodeStatus DecodeWithoutPicture(DecoderBase frameDecoder)
	{
		var decoder = frameDecoder as JpegFrameDecoder;
		if (decoder != null)
			return DecodeJpeg(decoder) ? DecodeStatus.Success : DecodeStatus.Fail;

		var decoder2 = frameDecoder as FfmpegSimpleDecoder;
		if (decoder2 != null)
			return DecodeFfmpeg(decoder2) ? DecodeStatus.Success : DecodeStatus.Fail;

		throw new ArgumentOutOfRangeException("frameDecoder");
	}

	/// <summary>
	/// Decodes into rawYCrCbData and passes ChromaSampling, ComponentCount and the render size by
	/// reference, so the decoder can update them. The current RenderWidth and RenderHeight go in as
	/// starting values. Full mode also reuses the previous picture array from acquiredItem and
	/// reports the picture width, height and pictureBpp.
	/// </summary>
	private Boolean DecodeJpeg(JpegFrameDecoder decoder, Boolean forCalcPicture = false)
	{
		// A pooled sample buffer is acquired under the instance lock before decoding writes into
		// it.
		if (RawYCrCbBuffers != null)
			lock (this)
				rawYCrCbData = RawYCrCbBuffers.Acquire();

		var iFramePicture = acquiredItem as Byte[];
		var pictureWidth = 0;
		var pictureHeight = 0;
		var pictureBpp = 0;
		var frameWidth = RenderWidth;
		var frameHeight = RenderHeight;

		Boolean success;

		if (forCalcPicture)
		{
			success = decoder.DecodeFull(
				SourceBytes, ref iFramePicture,
				ref rawYCrCbData, ref ChromaSampling,
				ref ComponentCount, ref frameWidth, ref frameHeight,
				ref pictureWidth, ref pictureHeight, ref pictureBpp);

			// A successful full decode must produce a picture array, and a null one is thrown as
			// FrameException.
			if (success && iFramePicture == null)
				throw new FrameException("Кадр декодирован, а декодированных данных нет.");
		}
		else
			success = decoder.DecodeDcOnly(SourceBytes, ref rawYCrCbData, ref ChromaSampling, ref ComponentCount, ref frameWidth, ref frameHeight);

		// Nothing is published on failure, though ChromaSampling and ComponentCount may already
		// have been changed through their ref arguments.
		if (!success)
			return false;

		lock (this)
		{
			// OutputRequirement takes the input requirement as it stood before Demonstrate is
			// cleared below.
			OutputRequirement = InputRequirement;

			RenderWidth = frameWidth;
			RenderHeight = frameHeight;

			if (InputRequirement.HasFlag(VideoRequiredTypes.Demonstrate))
				InputRequirement &= ~VideoRequiredTypes.Demonstrate;

			if (RawYCrCbBuffers != null)
				RawYCrCbBuffers.Update(rawYCrCbData);

			if (forCalcPicture)
			{
				// Full mode adds Bytes to the input requirement and records the picture size as
				// both the output size and the input size.
				InputRequirement |= VideoRequiredTypes.Bytes;
				acquiredItem = iFramePicture;
				var size = new Int32Size(pictureWidth, pictureHeight);
				// Gray is chosen when pictureBpp equals eight times pictureWidth, e.g. width 640
				// with pictureBpp 5120. Any other value, such as 15360, is treated as Rgb24.
				var format = pictureBpp == pictureWidth * 8 ? McPixelFormats.Gray : McPixelFormats.Rgb24;
				SetFrameSize(size, format, size);
			}
		}

		return true;
	}

	/// <summary>
	/// Unlike FrameDecoderBase.DecodeFrame, this sends the packet with no frame type and asks for
	/// the current OutputSize instead of an empty size. On success it always stores the returned
	/// picture array and frame size.
	/// </summary>
	private Boolean DecodeFfmpeg(FfmpegSimpleDecoder decoder)
	{
		if (BlocksBuffers != null)
			lock (this)
				blocksData = BlocksBuffers.Acquire();

		var frame = new VideoPacket(SourceBytes, VideoCodecFrameType.None);
		var request = new VideoFormatInfo(OutputSize, InputRequirement);
		var image = new FrameTransferData
		{
			InputData = acquiredItem as byte[],
			OutputData = blocksData,
			OutputPixelFormat = PixelFormat
		};

		var result = decoder.Decode(frame, request, ref image);

		if (result == DecodeStatus.Success)
		{
			lock (this)
			{
				OutputRequirement = image.RequiredType;
				acquiredItem = image.InputData;
				SetFrameSize(image.OutputSize, image.InputPixelFormat, image.InputSize);
				blocksData = image.OutputData;
				PixelFormat = image.OutputPixelFormat;
				RenderWidth = image.OutputWidth;
				RenderHeight = image.OutputHeight;
				if (BlocksBuffers != null)
					BlocksBuffers.Update(blocksData);
			}
		}

		return (result == DecodeStatus.Success);
	}

	/// <summary>
	/// Expands the stored planar samples according to ChromaSampling and ComponentCount into the
	/// cached yCbCrData array, or returns null before any JPEG decode.
	/// </summary>
	private Byte[] GetJpegYCbCrBytes()
	{
		if (yCbCrData != null)
			return yCbCrData;
		var source = rawYCrCbData;
		if (source == null)
			return null;
		PrepareYCbCrBuffer();
		FrameConverter.ExpandPlanarSamples(source, ChromaSampling, ComponentCount, RenderWidth, RenderHeight, yCbCrData);
		return yCbCrData;
	}

	private Byte[] GetJpegBgrBytes()
	{
		if (bgrData != null)
			return bgrData;
		var source = rawYCrCbData;
		if (source == null)
			return null;
		PrepareBgrBuffer();
		var sampling = ChromaSampling;
		var samplesPerPixel = ComponentCount;
		// 4:1:1 data is first expanded through GetJpegYCbCrBytes and then converted as
		// three-component 4:4:4, so this call also fills the YCbCr cache.
		if (ChromaSampling == Ipp_JPEG_SAMPLING.IPP_JPEG_411)
		{
			source = GetJpegYCbCrBytes();
			sampling = Ipp_JPEG_SAMPLING.IPP_JPEG_444;
			samplesPerPixel = 3;
		}
		FrameConverter.ConvertPlanarToBgr(source, sampling, samplesPerPixel, RenderWidth, RenderHeight, bgrData);
		return bgrData;
	}

	/// <summary>
	/// Same steps as FrameDecoderBase.GetProcessedBytes, applied to the FFmpeg output in
	/// blocksData.
	/// </summary>
	private Byte[] GetFfmpegBgrBytes()
	{
		if (bgrData != null)
			return bgrData;
		var source = blocksData;
		if (source == null)
			return null;
		if (PixelFormat == McPixelFormats.Rgb24)
			return bgrData = source;
		if (PixelFormat != McPixelFormats.Yuv420)
			return null;
		PrepareBgrBuffer();
		JpegNativeDecoder.ConvertYCbCr420ToBgr(source, RenderWidth, RenderHeight, bgrData);
		return bgrData;
	}

	private Byte[] GetFfmpegYCbCrBytes()
	{
		if (yCbCrData != null)
			return yCbCrData;
		var source = blocksData;
		if (source == null)
			return null;
		if (PixelFormat == McPixelFormats.Yuv420)
			return yCbCrData = source;
		if (PixelFormat != McPixelFormats.Rgb24)
			return null;
		// Rgb24 output is converted only when YCbCrBuffers is set; otherwise null is returned.
		var original = YCbCrBuffers;
		if (original == null)
			return null;
		PrepareYCbCrBuffer();
		ByteSlicer.ConvertBgrToYuv420(source, RenderWidth, RenderHeight, yCbCrData);
		return yCbCrData;
	}

	#endregion
}
