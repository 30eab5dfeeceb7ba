/*
 * Decodes one JPEG frame through native calls into buffers the caller supplies. It has a full mode
 * that produces the whole pixel frame plus plane data, and a single-plane mode that fills only
 * plane data. Both public methods read the header first and reject grayscale or empty frames. They
 * then derive an 8-pixel block grid with ComputeMcuCounts and size plane buffers with
 * ComputeBufferSize before decoding. When the native decoder leaves its one-byte flag at zero, the
 * full path also shrinks the frame into the cached _alphaPlane and converts it to YUV, replacing
 * the plane data and reporting 4:4:4 sampling.
 */
using System;
using Gardalor;

public class JpgSingleDecoder : DecodeContext
	{
	/// <summary>
	/// Scratch buffer kept between DecodeFullFrame calls and reallocated only when the scaled size
	/// changes; every call on this instance shares it.
	/// </summary>
	private byte[] _alphaPlane = null;

	public override bool SupportsPartialDecoding { get { return false; } }

	public virtual unsafe bool DecodeFullFrame(IReferencedBytes referencedBytes,
		ref byte[] outputVideoFrame,
		ref byte[] uv_Planes,
		ref Ipp_JPEG_SAMPLING outSamplingValue,
		ref int outChannels,
		ref int outMcuWidth,
		ref int outMcuHeight,
		ref int outFrameWidth,
		ref int outFrameHeight,
		ref int nStep,
		ref bool dHardwareDecode
		)
		{
		// Passed by address to the native decoder; its value is never read afterwards.
		double sliceProgress = 0;
		if (referencedBytes == null)
			return false;
		try
			{
			// Pins the caller's buffer at Offset so the native reader starts at the packet's first
			// byte; Length bounds what it reads.
			fixed (byte* bitstream = &referencedBytes.Buffer[referencedBytes.Offset])
				{
				int channels, runIdx;
				Ipp_JPEG_SAMPLING sampling;
				Ipp_JPEG_COLOR color;
				Ipp_JPEG_MODE mode;
				int Width = 0;
				int Height = 0;
				int status = JpegNative.GetFrameInfo(bitstream, referencedBytes.Length,
					&Width, &Height, &channels, &color, &sampling, &mode, &runIdx);
				if (status != 0)
					return false;
				// Grayscale is refused before any output is written, so on these early returns the
				// ref parameters keep their incoming values.
				if (sampling == Ipp_JPEG_SAMPLING.GRAY)
					return false;
				if (Width <= 0 || Height <= 0 || channels <= 0)
					return false;
				outSamplingValue = sampling;
				outChannels = channels;
				outFrameWidth = Width;
				outFrameHeight = Height;
				nStep = MathHelper.GetNearestInteger(outFrameWidth, outChannels * 8);
				ComputeMcuCounts(outFrameWidth, outFrameHeight, out outMcuWidth, out outMcuHeight);
				//Выделяем буффер под кадр
				long frameSize = (long)outFrameHeight * nStep;
				// The product is computed in long so a large height times step is caught here
				// instead of wrapping when cast to int.
				if (nStep <= 0 || frameSize > int.MaxValue)
					return false;
				byte[] decodedFrame;
				// Reuses the caller's frame buffer only when its length matches exactly; a fresh
				// array reaches the caller through outputVideoFrame on success.
				if (outputVideoFrame != null && outputVideoFrame.Length == frameSize)
					decodedFrame = outputVideoFrame;
				else
					decodedFrame = new byte[(int)frameSize];
				int uvPlanesSize = ComputeBufferSize(sampling, outMcuWidth, outMcuHeight, outChannels);
				if (uvPlanesSize < 0)
					return false;
				if (uv_Planes == null || uv_Planes.Length != uvPlanesSize)
					uv_Planes = new byte[uvPlanesSize];

				// One-byte flag written by the native call; zero sends control into the software
				// conversion below.
				byte[] decodedAlphaFrame = new byte[1];

				//Декодируем JPEG-кадр
				fixed (byte* decodedVideoFramePin = decodedFrame, uvPlanesPin = uv_Planes, decodedAlphaFramePin = decodedAlphaFrame)
					{
					// Fixed locals are read-only and the ref parameter nStep is movable, so copies
					// are made to pass their addresses to native code.
					byte* localDecodedVideoFramePin = decodedVideoFramePin;
					byte* localUvPlanesPin = uvPlanesPin;
					int _nstep = nStep;
					// Mode 1 asks for the full frame into decodedFrame and plane data into
					// uv_Planes.
					status = JpegNative.DecodeFrame(bitstream, referencedBytes.Length,
						1, &localDecodedVideoFramePin, &Width, &Height,
						&_nstep, &localUvPlanesPin, decodedAlphaFramePin, &sliceProgress);
					}
				if (status != 0 && status != -666) // -666 можно игнорировать
					{
					return false;
					}
				outputVideoFrame = decodedFrame;
				// Example: a 100x72 frame gives a 13x10 block grid, so the frame is resized to
				// 13x10 three-channel pixels, and their conversion overwrites what the decoder put
				// in uv_Planes.
				if (outputVideoFrame != null && decodedAlphaFrame[0] == 0)
					{
					dHardwareDecode = false;
					int scaledStep = MathHelper.GetNearestInteger(outMcuWidth, 24);
					int scaledSize = scaledStep * outMcuHeight;
					if (_alphaPlane == null || _alphaPlane.Length != scaledSize)
						{
						_alphaPlane = new byte[scaledSize];
						}
					//Уменьшаем размер кадра
					ImageConverter.Resize(outputVideoFrame, _alphaPlane, 0, outFrameWidth, outFrameHeight, 3,
						MathHelper.GetNearestInteger(outFrameWidth, 24), outMcuWidth, outMcuHeight, scaledStep, IppScaleQuality.IPP_QUALITY);
					outSamplingValue = Ipp_JPEG_SAMPLING._444;
					YuvConverter.ConvertRgbToYuv(_alphaPlane, outMcuWidth, outMcuHeight, ref uv_Planes);
					}
				}
			}
		catch (Exception e)
			{
			AppLogger.CreateSpecificLogger("ErrorDecoder").LogInfoException(e, "Ошибка при полном декодировании кадра JPEG");
			return false;
			}
		return true;
		}

	/// <summary>
	/// Counts 8-pixel blocks, rounding a partial block up; an even count is enforced only when the
	/// size is an exact multiple of 8. Example: width 20 gives 2 plus a partial block, so 3; width
	/// 24 gives exactly 3, which is odd, so 4.
	/// </summary>
	protected void ComputeMcuCounts(int width, int height, out int mcuWidth, out int mcuHeight)
		{
		int blockSize = 8;
		mcuWidth = width / blockSize;
		if (width % blockSize > 0)
			mcuWidth = mcuWidth + 1;
		else if (mcuWidth % 2 > 0)
			mcuWidth = mcuWidth + 1;
		mcuHeight = height / blockSize;
		if (height % blockSize > 0)
			mcuHeight = mcuHeight + 1;
		else if (mcuHeight % 2 > 0)
			mcuHeight = mcuHeight + 1;
		}

	/// <summary>
	/// Returns the plane byte count for the block grid, or -1 for nonpositive input, an unlisted
	/// sampling or a size above int.MaxValue. For 4:2:0 the remainder term rounds the half up: 13x3
	/// blocks give 117 / 2 = 58 plus 117 % 2 = 1, so 59.
	/// </summary>
	private static int ComputeBufferSize(Ipp_JPEG_SAMPLING sampling, int width, int height, int channels)
		{
		if (width <= 0 || height <= 0 || channels <= 0)
			return -1;
		long size;
		switch (sampling)
			{
			case Ipp_JPEG_SAMPLING._444:
				size = (long)width * height * channels;
				break;
			case Ipp_JPEG_SAMPLING._422:
				size = (long)width * height * channels;
				break;
			case Ipp_JPEG_SAMPLING._420:
				size = (long)width * height * 3 / 2 + (long)width * height * 3 % 2;
				break;
			default:
				size = -1;
				break;
			}
		if (size > int.MaxValue)
			return -1;
		return (int)size;
		}

	/// <summary>
	/// Produces only plane data: header checks match DecodeFullFrame, the buffer is sized from the
	/// block grid, and a new array is always allocated and returned through outputVideoFrame.
	/// </summary>
	public virtual unsafe bool DecodeSingleFrame(IReferencedBytes referencedBytes,
		ref byte[] outputVideoFrame,
		ref Ipp_JPEG_SAMPLING outSamplingValue,
		ref int outChannels,
		ref int outMcuWidth,
		ref int outMcuHeight,
		ref bool dHardwareDecode)
		{
		double sliceProgress = 0;
		if (referencedBytes == null)
			return false;
		try
			{
			fixed (byte* bitstream = &referencedBytes.Buffer[referencedBytes.Offset])
				{
				int channels, runIdx;
				Ipp_JPEG_SAMPLING sampling;
				Ipp_JPEG_COLOR color;
				Ipp_JPEG_MODE mode;
				int Width = 0;
				int Height = 0;
				int status = JpegNative.GetFrameInfo(bitstream, referencedBytes.Length,
					&Width, &Height, &channels, &color, &sampling, &mode, &runIdx);
				if (status != 0)
					return false;
				if (sampling == Ipp_JPEG_SAMPLING.GRAY)
					return false;
				if (Width <= 0 || Height <= 0 || channels <= 0)
					return false;
				outSamplingValue = sampling;
				outChannels = channels;
				int nStep = MathHelper.GetNearestInteger(Width, outChannels * 8);
				ComputeMcuCounts(Width, Height, out outMcuWidth, out outMcuHeight);
				int decodedVideoFrameSize = ComputeBufferSize(sampling, outMcuWidth, outMcuHeight, outChannels);
				if (decodedVideoFrameSize < 0)
					return false;

				byte[] decodedPlanes = new byte[decodedVideoFrameSize];
				byte[] byteColors = new byte[1];

				fixed (byte* decodedPlanesPin = decodedPlanes, byteColorsPin = byteColors)
					{
					byte* localDecodedPlanesPin = decodedPlanesPin;
					// A null frame pointer with mode 2 gives the decoder no frame target; only the
					// planes buffer is filled.
					byte* pPlane = null;
					status = JpegNative.DecodeFrame(bitstream, referencedBytes.Length,
						2, &pPlane, &Width, &Height,
						&nStep, &localDecodedPlanesPin, byteColorsPin, &sliceProgress);
					}
				if (status != 0 && status != -666) // -666 можно игнорировать
					{
					return false;
					}
				// dHardwareDecode is only ever cleared here, never set to true.
				if (byteColors[0] == 0)
					{
					dHardwareDecode = false;
					}
				outputVideoFrame = decodedPlanes;
				}
			}
		catch (Exception e)
			{
			// Any exception, including an index error from a bad Offset, is logged and reported as
			// false.
			AppLogger.CreateSpecificLogger("ErrorDecoder").LogInfoException(e, "Ошибка при ч/д кадра JPEG");
			return false;
			}
		return true;
		}

	/// <summary>
	/// This class holds no native handles, so there is nothing to release.
	/// </summary>
	public override void ReleaseNativeResources()
		{
		}

	public JpgSingleDecoder()
		{
		}
	}
