/*
 * Base for the JPEG decoders. TryDecodeFrame maps the shorter decode signature onto the wider
 * DecodeFrame, DecodeWithResize turns raw frame data into a full-size 24-bit image and a
 * serialized downscaled copy, and EnsureBufferSize keeps decodeBuffer large enough for a size and
 * color space.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Tools.Jpeg;

internal abstract class JpegDecoderBase : DecoderBase
{
	public override bool TryDecodeFrame(IReferencedBytes frame, ref byte[] data, ref Ipp_JPEG_SAMPLING sampling, ref int channels, ref int width, ref int height)
	{
		byte[] rgbBuffer = null;
		int fullWidth = 0;
		int fullHeight = 0;
		int reserved = 0;
		// The caller's data, width and height receive the scaled image and its size; the full-size
		// buffer and dimensions are thrown away.
		return this.DecodeFrame(frame, ref rgbBuffer, ref data, ref sampling, ref channels, ref width, ref height, ref fullWidth, ref fullHeight, ref reserved);
	}

	protected void EnsureBufferSize([In] int width, [In] int height, [In] JpegDecoderBase.JColorSpace colorSpace)
	{
		// Bytes per pixel: 4 for RGB and any unlisted space, 1.5 for h2v2 and IYUV, 2 for h2v1 and
		// 1 for grayscale. For example, 640x480 in IYUV gives 307200 + 153600 = 460800.
		int requiredSize = width * height;
		if (colorSpace == JpegDecoderBase.JColorSpace.JcsRgb)
		{
			requiredSize *= 4;
		}
		else if (colorSpace == JpegDecoderBase.JColorSpace.JcsYuvh2V2 || colorSpace == JpegDecoderBase.JColorSpace.JcsIyuv)
		{
			requiredSize += requiredSize / 2;
		}
		else if (colorSpace == JpegDecoderBase.JColorSpace.JcsYuvh2V1)
		{
			requiredSize *= 2;
		}
		else if (colorSpace != JpegDecoderBase.JColorSpace.JcsGrayscale)
		{
			requiredSize *= 4;
		}
		// The buffer only grows, so a smaller frame reuses the larger array.
		if (this.decodeBuffer == null || this.decodeBuffer.Length < requiredSize)
		{
			this.decodeBuffer = new byte[requiredSize];
		}
	}

	protected unsafe void DecodeWithResize([In] byte[] source, [In] int offset, [In] int width, [In] int height, [Out] out byte[] rgbBuffer, [Out] out byte[] scaledBytes, [Out] out int scaledWidth, [Out] out int scaledHeight)
	{
		ScaledImage image = ImageMath.CreateImage(width, height, 24);
		int rgbStride = image.Stride;
		rgbBuffer = image.Buffer;
		byte[] scaledBuffer;
		// Both arrays are pinned so the converters get raw pointers, and the source pointer is
		// moved forward by offset to skip any header.
		fixed (byte* ptr = source)
		{
			fixed (byte* ptr2 = rgbBuffer)
			{
				IppColorConverter.ConvertToRgb(ptr + offset, width, height, ptr2);
				IppColorConverter.ConvertInPlace(ptr2, rgbStride, width, height, ptr2, rgbStride);
			}
		}
		// The scaled copy is a new 24-bit image, resized with linear filtering from the
		// three-channel full image and then serialized into scaledBytes.
		scaledWidth = ImageMath.ScaleSize(width, 8);
		scaledHeight = ImageMath.ScaleSize(height, 8);
		image = ImageMath.CreateImage(scaledWidth, scaledHeight, 24);
		scaledBuffer = image.Buffer;
		int scaledStride = image.Stride;
		IppScaler.Resize(rgbBuffer, scaledBuffer, 0, width, height, 3, rgbStride, scaledWidth, scaledHeight, scaledStride, IppScaleQuality.Linear);
		scaledBytes = null;
		ImageSerializer.Serialize(scaledBuffer, scaledWidth, scaledHeight, ref scaledBytes);
	}

	protected byte[] decodeBuffer;

	public enum JColorSpace
	{
		JcsUnknown,
		JcsGrayscale,
		JcsRgb,
		JcsYuvh2V2,
		JcsYuvh2V1,
		JcsIyuv
	}
}
