/*
 * Decodes a JPEG frame in two native passes. A header read gives the dimensions, channel count and
 * sampling, then a hybrid decode fills a planar sample buffer and, in the full path, an
 * interleaved pixel buffer. DecodeFull returns both buffers, while DecodeDcOnly runs the native
 * decode in mode 2 with no pixel buffer and returns only planar data. Both reject gray sampling
 * and any sampling without a planar size, and both turn an exception into a logged false. The only
 * instance state is _scaledBuffer, which DecodeFull reuses across calls and Reset releases.
 */
using System;
using Gardalor;

public class JpegFrameDecoder : ExtendedDecoderBase
{
    /// <summary>
    /// Scratch BGR24 image at the aligned size, used only by the DecodeFull fallback and
    /// reallocated when that size changes.
    /// </summary>
    private byte[]? _scaledBuffer;

    public override bool IsReentrant => true;

    public override void Reset()
    {
        // Drops the scratch buffer, so the next fallback allocates a fresh one.
        _scaledBuffer = null;
    }

    /// <summary>
    /// Each ref argument is both input and output. decodedData and planarData are reused when their
    /// lengths already fit. Sampling, channels and the size values are overwritten from the header
    /// before decoding, so they may already have changed when the method returns false.
    /// </summary>
    public virtual unsafe bool DecodeFull(IReferencedBytes frame, ref byte[]? decodedData, ref byte[]? planarData, ref Ipp_JPEG_SAMPLING sampling, ref int channels, ref int alignedWidth, ref int alignedHeight, ref int width, ref int height, ref int stride)
    {
        var auxValue = 0d;

        if (frame is null)
        {
            return false;
        }

        try
        {
            // Pins the caller's buffer at the frame's offset, and the native routines are given
            // frame.Length as the data length.
            fixed (byte* source = &frame.Buffer[frame.Offset])
            {
                int channelCount;
                int precision;
                Ipp_JPEG_SAMPLING frameSampling;
                Ipp_JPEG_COLOR color;
                Ipp_JPEG_MODE mode;

                int frameWidth = 0;
                int frameHeight = 0;

                int status = JpegNative.DecodeJpegHDUPS(source, frame.Length, &frameWidth, &frameHeight, &channelCount, &color, &frameSampling, &mode, &precision);
                if (status != 0)
                {
                    return false;
                }

                if (frameSampling == Ipp_JPEG_SAMPLING.GRAY)
                {
                    return false;
                }

                sampling = frameSampling;

                channels = channelCount;
                width = frameWidth;
                height = frameHeight;

                // The interleaved stride comes from channels*8 bits per pixel and uses the true
                // width and height, while the aligned dimensions are used only to size the planar
                // data.
                stride = BitMath.CalculateStride(width, channels * 8);
                alignedWidth = BitMath.AlignUp(width, 8);
                alignedHeight = BitMath.AlignUp(height, 8);

                // Checked, so a header with huge dimensions throws, and the catch turns that into
                // false.
                int bufferSize = checked(height * stride);

                byte[]? buffer;
                // Unlike planarData, which reaches the caller as soon as it is allocated, the
                // pixel buffer is handed back only after the decode status is accepted.
                if (decodedData is not null && decodedData.Length == bufferSize)
                {
                    buffer = decodedData;
                }
                else
                {
                    buffer = new byte[bufferSize];
                }

                int planarSize = GetPlanarBufferSize(sampling, alignedWidth, alignedHeight, channels);
                if (planarSize < 0)
                {
                    return false;
                }

                if (planarData is null || planarData.Length != planarSize)
                {
                    planarData = new byte[planarSize];
                }

                var flags = new byte[1];
                fixed (byte* bufferPtr = buffer, planarPtr = planarData, flagsPtr = flags)
                {
                    var bufferCursor = bufferPtr;
                    var planarCursor = planarPtr;
                    var step = stride;
                    // Mode 1 selects the full decode into both buffers. The native call gets
                    // pointers to the cursors and the step and writes one flag byte.
                    status = JpegNative.HybridDecodeJpeg(source, frame.Length, 1, &bufferCursor, &frameWidth, &frameHeight, &step, &planarCursor, flagsPtr, &auxValue);
                }

                // Status -666 is accepted as well as 0.
                if (status != 0 && status != -666)
                {
                    return false;
                }

                decodedData = buffer;

                // A zero flag triggers a fallback. The interleaved image, treated as 24-bit BGR at
                // width by height, is scaled to the aligned size and converted into 4:4:4 planar
                // data. The caller is then told 3 channels and 4:4:4 sampling, whatever the header
                // said.
                if (decodedData is not null && flags[0] == 0)
                {
                    ErrorLogger.GetLogger("ErrorDecoder").LogDebug("Старый флаг. JPEG 6.1 не корректно продекодирован");

                    int scaledStride = BitMath.CalculateStride(alignedWidth, 24);
                    int scaledSize = checked(scaledStride * alignedHeight);
                    if (_scaledBuffer is null || _scaledBuffer.Length != scaledSize)
                    {
                        _scaledBuffer = new byte[scaledSize];
                    }

                    ImageScaler.ScaleImage(decodedData, _scaledBuffer, 0, width, height, 3, BitMath.CalculateStride(width, 24), alignedWidth, alignedHeight, scaledStride, IppScaleQuality.High);
                    channels = 3;
                    sampling = Ipp_JPEG_SAMPLING._444;

                    ByteSlicer.ConvertBgrToYCbCr444(_scaledBuffer, alignedWidth, alignedHeight, ref planarData);
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("ErrorDecoder").LogInfoException(ex, "Ошибка при полном декодировании кадра JPEG");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs the same header checks as DecodeFull, but the native decode uses mode 2 with a null
    /// pixel buffer and produces only planar data. A fresh planar array is always allocated and
    /// handed to the caller only on success. A zero flag is just logged, with no fallback.
    /// </summary>
    public virtual unsafe bool DecodeDcOnly(IReferencedBytes frame, ref byte[]? planarData, ref Ipp_JPEG_SAMPLING sampling, ref int channels, ref int alignedWidth, ref int alignedHeight)
    {
        double auxValue = 0d;

        if (frame is null)
        {
            return false;
        }

        try
        {
            fixed (byte* source = &frame.Buffer[frame.Offset])
            {
                int channelCount;
                int precision;
                Ipp_JPEG_SAMPLING frameSampling;
                Ipp_JPEG_COLOR color;
                Ipp_JPEG_MODE mode;

                int frameWidth = 0;
                int frameHeight = 0;

                int status = JpegNative.DecodeJpegHDUPS(source, frame.Length, &frameWidth, &frameHeight, &channelCount, &color, &frameSampling, &mode, &precision);
                if (status != 0)
                {
                    return false;
                }

                if ((frameSampling) == Ipp_JPEG_SAMPLING.GRAY)
                {
                    return false;
                }

                sampling = frameSampling;

                channels = channelCount;

                // The stride is passed to the native call by pointer even though no pixel buffer
                // is given.
                int stride = BitMath.CalculateStride(frameWidth, channels * 8);
                alignedWidth = BitMath.AlignUp(frameWidth, 8);
                alignedHeight = BitMath.AlignUp(frameHeight, 8);

                int planarSize = GetPlanarBufferSize(sampling, alignedWidth, alignedHeight, channels);
                if (planarSize < 0)
                {
                    return false;
                }

                var planar = new byte[planarSize];
                var flags = new byte[1];
                fixed (byte* planarPtr = planar, flagsPtr = flags)
                {
                    var planarCursor = planarPtr;
                    byte* bufferCursor = null;
                    status = JpegNative.HybridDecodeJpeg(source, frame.Length, 2, &bufferCursor, &frameWidth, &frameHeight, &stride, &planarCursor, flagsPtr, &auxValue);
                }

                if (status != 0 && status != -666)
                {
                    return false;
                }

                if (flags[0] == 0)
                {
                    ErrorLogger.GetLogger("ErrorDecoder").LogDebug("Старый флаг. JPEG 6.1 не корректно продекодирован");
                }

                planarData = planar;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("ErrorDecoder").LogInfoException(ex, "Ошибка при ч/д кадра JPEG");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gives the planar byte count for the aligned size. 4:4:4 and 4:2:2 both reserve
    /// width*height*channels, and 4:2:0 reserves 1.5 bytes per pixel rounded up, ignoring channels.
    /// For example, 104 by 80 gives 24960/2 + 0 = 12480, and 3 by 3 gives 27/2 + 1 = 14. Any other
    /// sampling, including 4:1:1, returns -1, which both callers treat as failure.
    /// </summary>
    private static int GetPlanarBufferSize(Ipp_JPEG_SAMPLING sampling, int width, int height, int channels)
    {
        return sampling switch
        {
            Ipp_JPEG_SAMPLING._444 => checked(width * height * channels),
            Ipp_JPEG_SAMPLING._422 => checked(width * height * channels),
            Ipp_JPEG_SAMPLING._420 => checked(width * height * 3 / 2 + (width * height * 3 % 2)),
            Ipp_JPEG_SAMPLING._411 => -1,
            _ => -1,
        };
    }
}
