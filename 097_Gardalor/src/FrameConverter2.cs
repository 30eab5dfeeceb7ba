/*
 * Converts decoded frames to the scaled size, pixel format and rotation given by its conversion
 * parameters, and writes the result straight into a caller-supplied unmanaged buffer. StoreBuffer
 * picks a sequence from the frame's format and size. It then copies the frame, resizes it,
 * converts it to 32 bits per pixel, or does both in the chosen order. Two-step sequences go
 * through a reusable managed scratch array, and rotation goes through a second intermediate image.
 * Frames passed as BufferKey must also implement IVideoFrameInfo, because every step casts them to
 * it.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;

internal class FrameConverter2 : IDisposable, IUnsafeBytesStore
{
  #region Fields

  /// <summary>
  /// Created on the first YUY2 resize and reused after that; Dispose releases it only if it was
  /// created.
  /// </summary>
  private PixelConverter _umcConvertor;
  private readonly VideoConvertorParameters _convertionParameters;
  /// <summary>
  /// Intermediate image used only when rotating. It starts empty and is replaced with the result of
  /// EnsureNew before each rotated resize.
  /// </summary>
  private PixelBuffer _tmpImageSize = BitMath.CreatePixelBuffer(0, 0, 24);
  /// <summary>
  /// Scratch array for the two-step sequences. It is grown by EnsureBufferLength and kept between
  /// frames.
  /// </summary>
  private byte[] _tmpBuffer = new byte[0];

  #endregion

  public VideoConvertorParameters ConvertionParameters
  {
    get { return _convertionParameters; }
  }

  public FrameConverter2(VideoConvertorParameters convertionParameters)
  {
    if (convertionParameters == null)
      throw new ArgumentNullException("convertionParameters");

    _convertionParameters = convertionParameters;
  }

  #region IUnsafeBytesStore Members
  /// <summary>
  /// Returns the aligned byte length of a single scaled line. It uses 32 bits per pixel when the
  /// target is 32bpp, and the source format's depth otherwise.
  /// </summary>
  public int GetBufferSize(BufferKey decodedVideoFrame)
  {
    if (decodedVideoFrame == null)
      throw new ArgumentNullException("decodedVideoFrame");

    int pixelSizeInBits = _convertionParameters.PixelFormat == McPixelFormats.Format32bpp
      ? 32
      : PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)decodedVideoFrame).Format);

    int alignedBytesPerLine = BitMath.CalculateStride(_convertionParameters.ScaledWidth, pixelSizeInBits);
    return alignedBytesPerLine;
  }

  /// <summary>
  /// Each branch pins the frame's managed bytes with fixed, so native routines can read them
  /// through a raw pointer. The destination must already be large enough for the output.
  /// </summary>
  public unsafe void StoreBuffer(BufferKey decodedVideoFrame, IUnsafeBytes destinationBuffer)
  {
    ConvertionSequence requiredConvertion = GetRequiredConvertionSequence(decodedVideoFrame);
    if (requiredConvertion == ConvertionSequence.None)
    {
      // No conversion is needed here, so the frame bytes are copied as they are, and the
      // destination must hold the whole source array.
      Marshal.Copy(decodedVideoFrame.ToBytes(), 0, destinationBuffer.Ptr, decodedVideoFrame.ToBytes().Length);
    }
    else if (requiredConvertion == ConvertionSequence.ResizeYuv)
    {
      // YUY2 frames are resized by the pixel converter, with YUY2 on both the input and the output
      // side.
      if (_umcConvertor == null)
        _umcConvertor = new PixelConverter(true);

      fixed (byte* imagePtr = decodedVideoFrame.ToBytes())
      {
        _umcConvertor.ConvertImage(new IntPtr(imagePtr), new Int32Size(((IVideoFrameInfo)decodedVideoFrame).Width, ((IVideoFrameInfo)decodedVideoFrame).Height),
          McPixelFormats.YUY2, destinationBuffer.Ptr, new Int32Size(_convertionParameters.ScaledWidth, _convertionParameters.ScaledHeight), McPixelFormats.YUY2);
      }
    }
    else if (requiredConvertion == ConvertionSequence.ConvertTo32Bpp)
    {
      fixed (byte* imagePtr = decodedVideoFrame.ToBytes())
      {
        Convert32bpp(new IntPtr(imagePtr),
          ((IVideoFrameInfo)decodedVideoFrame).Width, ((IVideoFrameInfo)decodedVideoFrame).Height,
          PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)decodedVideoFrame).Format), ((IVideoFrameInfo)decodedVideoFrame).Stride,
          destinationBuffer.Ptr);
      }
    }
    else if (requiredConvertion == ConvertionSequence.Resize)
    {
      fixed (byte* imagePtr = decodedVideoFrame.ToBytes())
      {
        Resize(new IntPtr(imagePtr), ((IVideoFrameInfo)decodedVideoFrame).Width, ((IVideoFrameInfo)decodedVideoFrame).Height,
          PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)decodedVideoFrame).Format), ((IVideoFrameInfo)decodedVideoFrame).Stride,
          destinationBuffer.Ptr);
      }
    }
    else if (requiredConvertion == ConvertionSequence.ResizeThenConvertTo32Bpp)
    {
      ResizeThenConvertTo32Bpp(decodedVideoFrame, destinationBuffer);
    }
    else if (requiredConvertion == ConvertionSequence.ConvertTo32BppThenResize)
    {
      ConvertTo32BppThenResize(decodedVideoFrame, destinationBuffer);
    }
  }

  /// <summary>
  /// The scratch array is replaced with an empty one rather than set to null, so EnsureBufferLength
  /// still works if the object is used afterwards.
  /// </summary>
  public void Dispose()
  {
    _tmpBuffer = new byte[0];
    _umcConvertor?.Dispose();
  }

  #endregion

  #region Private methods

  private enum ConvertionSequence
  {
    None,
    Resize,
    ConvertTo32Bpp,
    ResizeThenConvertTo32Bpp,
    ConvertTo32BppThenResize,
    ResizeYuv
  }

  /// <summary>
  /// Converts the source to 32 bits at its own size into the scratch array, then resizes that image
  /// to the scaled size. This sequence is chosen only when neither dimension shrinks.
  /// </summary>
  private unsafe void ConvertTo32BppThenResize(BufferKey decodedVideoFrame, IUnsafeBytes destinationBuffer)
  {
    const int bitsPerPixelIn32Bpp = 32;
    int bytesPerLine32Bpp = BitMath.CalculateStride(_convertionParameters.ScaledWidth, bitsPerPixelIn32Bpp);
    int bufferLength32Bpp = _convertionParameters.ScaledHeight * bytesPerLine32Bpp;

    EnsureBufferLength(bufferLength32Bpp);

    fixed (byte* sourceBufferPtr = decodedVideoFrame.ToBytes())
    {
      fixed (byte* tmpBufferPtr = _tmpBuffer)
      {
        Convert32bpp(new IntPtr(sourceBufferPtr),
          ((IVideoFrameInfo)decodedVideoFrame).Width, ((IVideoFrameInfo)decodedVideoFrame).Height,
          PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)decodedVideoFrame).Format), ((IVideoFrameInfo)decodedVideoFrame).Stride,
          new IntPtr(tmpBufferPtr));

        // The scratch stride is recomputed from the source width at 32 bits, to match the layout
        // Convert32bpp wrote.
        Resize(new IntPtr(tmpBufferPtr), ((IVideoFrameInfo)decodedVideoFrame).Width, ((IVideoFrameInfo)decodedVideoFrame).Height,
          bitsPerPixelIn32Bpp, BitMath.CalculateStride(((IVideoFrameInfo)decodedVideoFrame).Width, bitsPerPixelIn32Bpp),
          destinationBuffer.Ptr);
      }
    }
  }

  /// <summary>
  /// Resizes first at the source depth into the scratch array, then converts the smaller scaled
  /// image to 32 bits in the destination.
  /// </summary>
  private unsafe void ResizeThenConvertTo32Bpp(BufferKey decodedVideoFrame, IUnsafeBytes destinationBuffer)
  {
    int bitsPerPixel = PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)decodedVideoFrame).Format);
    int bytesPerLine = BitMath.CalculateStride(_convertionParameters.ScaledWidth, bitsPerPixel);
    int bufferLength = _convertionParameters.ScaledHeight * bytesPerLine;

    EnsureBufferLength(bufferLength);

    fixed (byte* sourceBufferPtr = decodedVideoFrame.ToBytes())
    {
      fixed (byte* tmpBufferPtr = _tmpBuffer)
      {
        Resize(new IntPtr(sourceBufferPtr), ((IVideoFrameInfo)decodedVideoFrame).Width, ((IVideoFrameInfo)decodedVideoFrame).Height,
          bitsPerPixel, ((IVideoFrameInfo)decodedVideoFrame).Stride,
          new IntPtr(tmpBufferPtr));

        // The scratch image now has the scaled size and stride bytesPerLine, so these values
        // describe the conversion source.
        Convert32bpp(new IntPtr(tmpBufferPtr),
          _convertionParameters.ScaledWidth, _convertionParameters.ScaledHeight,
          bitsPerPixel, bytesPerLine, destinationBuffer.Ptr);
      }
    }
  }

  /// <summary>
  /// The array only grows; a shorter request keeps the existing larger array.
  /// </summary>
  private void EnsureBufferLength(int expectedLength)
  {
    if (_tmpBuffer.Length < expectedLength)
      _tmpBuffer = new byte[expectedLength];
  }

  /// <summary>
  /// Chooses the work from format and size. Examples: 640x480 YUY2 to 640x480 gives None, and to
  /// 320x240 gives ResizeYuv. 640x480 24-bit to 640x480 with a 32bpp target gives ConvertTo32Bpp.
  /// 1920x1080 24-bit to 640x360 32bpp gives ResizeThenConvertTo32Bpp. 320x240 24-bit to 640x480
  /// 32bpp gives ConvertTo32BppThenResize.
  /// </summary>
  private ConvertionSequence GetRequiredConvertionSequence(BufferKey decodedVideoFrame)
  {
    if (((IVideoFrameInfo)decodedVideoFrame).Format == McPixelFormats.YUY2)
    {
      if (((IVideoFrameInfo)decodedVideoFrame).Width == _convertionParameters.ScaledWidth
          && ((IVideoFrameInfo)decodedVideoFrame).Height == _convertionParameters.ScaledHeight)
      {
        return ConvertionSequence.None;
      }

      return ConvertionSequence.ResizeYuv;
    }

    if (((IVideoFrameInfo)decodedVideoFrame).Width == _convertionParameters.ScaledWidth
        && ((IVideoFrameInfo)decodedVideoFrame).Height == _convertionParameters.ScaledHeight)
    {
      if (_convertionParameters.PixelFormat == McPixelFormats.Format32bpp
          && ((IVideoFrameInfo)decodedVideoFrame).Format != McPixelFormats.Format32bpp)
      {
        return ConvertionSequence.ConvertTo32Bpp;
      }

      return ConvertionSequence.None;
    }

    // A target that is not 32bpp keeps the source depth, so only a resize is needed.
    if (_convertionParameters.PixelFormat != McPixelFormats.Format32bpp)
      return ConvertionSequence.Resize;

    // If either dimension shrinks, resizing first means the 32-bit conversion handles fewer
    // pixels.
    if (((IVideoFrameInfo)decodedVideoFrame).Width > _convertionParameters.ScaledWidth
        || ((IVideoFrameInfo)decodedVideoFrame).Height > _convertionParameters.ScaledHeight)
    {
      return ConvertionSequence.ResizeThenConvertTo32Bpp;
    }

    return ConvertionSequence.ConvertTo32BppThenResize;
  }

  /// <summary>
  /// Scales at the source depth to ScaledWidth by ScaledHeight, and applies the configured rotation
  /// when it is not Default.
  /// </summary>
  private unsafe void Resize(IntPtr sourcePtr, int sourceWidth, int sourceHeight, int sourceBitsPerPixel, int sourceBytesPerLine,
    IntPtr destinationPtr)
  {
    int destinationWidth = _convertionParameters.ScaledWidth;
    int destinationHeight = _convertionParameters.ScaledHeight;

    int destinationBytesPerLine = BitMath.CalculateStride(destinationWidth, sourceBitsPerPixel);

    if (_convertionParameters.RotationMode != RotationModes.Default)
    {
      // For 90 and 270 degrees the intermediate image has its width and height swapped, so that
      // rotating it yields the scaled size. For example, a 640x360 target is first scaled to
      // 360x640.
      bool rotationNotLinksToScreenAspectRatio = _convertionParameters.RotationMode == RotationModes.Deg90
                                                 || _convertionParameters.RotationMode == RotationModes.Deg270;

      int rotatedImageWidth = destinationWidth;
      int rotatedImageHeight = destinationHeight;
      if (rotationNotLinksToScreenAspectRatio)
      {
        ValueSwapper.Swap(ref rotatedImageWidth, ref rotatedImageHeight);
      }

      _tmpImageSize = BitMath.EnsureNew(_tmpImageSize.RgbBuffer, rotatedImageWidth, rotatedImageHeight, sourceBitsPerPixel);
      fixed (byte* intermediateImageBufferPtr = _tmpImageSize.RgbBuffer)
      {
        int intermediateImageBytesPerLine = BitMath.CalculateStride(rotatedImageWidth, sourceBitsPerPixel);

        ResizeAndConvert(sourcePtr, sourceWidth, sourceHeight, sourceBitsPerPixel, sourceBytesPerLine, new IntPtr(intermediateImageBufferPtr),
          rotatedImageWidth, rotatedImageHeight, intermediateImageBytesPerLine);

        // Bytes per pixel is the bit depth divided by 8, and the rotated output is written at the
        // destination stride.
        ImageScaler.RotateImage(new IntPtr(intermediateImageBufferPtr),
          rotatedImageWidth, rotatedImageHeight,
          sourceBitsPerPixel / 8, intermediateImageBytesPerLine,
          destinationPtr, destinationWidth, destinationHeight,
          destinationBytesPerLine,
          _convertionParameters.RotationMode);
      }
    }
    else
    {
      ResizeAndConvert(sourcePtr, sourceWidth, sourceHeight, sourceBitsPerPixel, sourceBytesPerLine, destinationPtr, destinationWidth, destinationHeight, destinationBytesPerLine);
    }
  }

  private unsafe void ResizeAndConvert(IntPtr sourcePtr, int sourceWidth, int sourceHeight, int sourceBitsPerPixel, int sourceBytesPerLine, IntPtr destinationPtr,
    int destinationWidth, int destinationHeight, int destinationBytesPerLine)
  {
    int sourceBytesPerPixel = sourceBitsPerPixel / 8;
    int sourceAlignedBytesPerLine = sourceBytesPerLine;

    // The offset is zero, so the source pointer is used unchanged.
    int sourceOffsetPerPixel = 0;

    byte* srcRgbDataPtr = (byte*)(sourcePtr + sourceOffsetPerPixel);
    byte* dstImagePtr = (byte*)destinationPtr;

    IppScaleQuality scaleQuality = _convertionParameters.ScalingQuality;
    // Nearest-neighbour scaling replaces the configured quality only when both dimensions grow. If
    // just one dimension grows, the configured quality stays.
    if (destinationWidth > sourceWidth && destinationHeight > sourceHeight)
    {
      scaleQuality = IppScaleQuality.NearestNeighbor;
    }

    // ScaleBi receives the addresses of both pointers, together with both sizes, both strides and
    // the bytes per pixel.
    JpegNativeDecoder.ScaleBi(&srcRgbDataPtr, &dstImagePtr,
      sourceWidth, sourceHeight,
      sourceBytesPerPixel, sourceAlignedBytesPerLine,
      destinationWidth, destinationHeight,
      destinationBytesPerLine, scaleQuality);
  }

  /// <summary>
  /// The output keeps the source width and height, with its stride recomputed for 32 bits per
  /// pixel.
  /// </summary>
  private void Convert32bpp(IntPtr sourceBuffer, int sourceWidth, int sourceHeight, int sourceBitsPerPixel, int sourceBytesPerLine, IntPtr destinationBuffer)
  {
    int sourceBytesPerPixel = sourceBitsPerPixel / 8;
    int destinationBytesPerLine = BitMath.CalculateStride(sourceWidth, 32);

    ImageScaler.Convert32bpp(sourceBuffer, destinationBuffer, sourceWidth, sourceHeight, sourceBytesPerPixel, sourceBytesPerLine, destinationBytesPerLine);
  }

  #endregion
}
