/*
 * Reshapes image data: SetupFrame resizes a BGR24 input to an aligned size, and the other methods
 * turn planar YCbCr data into BGR through native routines or expand subsampled chroma planes to
 * full resolution in managed code. Each method that fills a FrameTransferData sizes OutputData
 * through EnsureBufferSize and sets the output width, height and pixel format before writing
 * pixels, so the frame's metadata is already updated if the later conversion fails or throws. The
 * expansion routines write three planes in a row: Y, then Cb, then Cr, each width times height
 * bytes.
 */
using System;
using Gardalor;

public static class FrameConverter
{
    /// <summary>
    /// Computes the size as the row stride times height, with checked arithmetic so an overflowing
    /// size throws OverflowException instead of allocating a wrapped length. A buffer is kept only
    /// when its length matches exactly, so a larger one is still replaced, and callers must take
    /// the new array from the ref argument.
    /// </summary>
    public static void EnsureBufferSize(int width, int height, McPixelFormats format, ref byte[]? buffer)
    {
        int size = checked(BitMath.CalculateStride(width, PixelFormatHelper.GetBitsPerPixel(format)) * height);
        if (buffer is not null && buffer.Length == size)
        {
            return;
        }

        buffer = new byte[size];
    }

    public static void SetupFrame(ref FrameTransferData frame)
    {
        // Only BGR24 input is accepted, and any other format throws before the output buffer or
        // fields are touched.
        if (frame.InputPixelFormat != McPixelFormats.Bgr24)
        {
            throw new ArgumentOutOfRangeException("FramePixelFormat");
        }

        var format = McPixelFormats.Bgr24;

        // Output dimensions are the input size passed through BitMath.AlignUp with 8, and the
        // output buffer is sized for those dimensions in BGR24.
        Int32Size alignedSize = BitMath.AlignUp(frame.InputSize, 8);
        EnsureBufferSize(alignedSize.Width, alignedSize.Height, format, ref frame.OutputData);

        frame.OutputWidth = alignedSize.Width;
        frame.OutputHeight = alignedSize.Height;
        frame.OutputPixelFormat = format;

        int srcWidth = frame.OutputSize.Width;
        int srcHeight = frame.OutputSize.Height;

        int srcStride = BitMath.CalculateStride(srcWidth, PixelFormatHelper.GetBitsPerPixel(frame.InputPixelFormat));
        int dstWidth = frame.OutputWidth;
        int dstHeight = frame.OutputHeight;
        int dstStride = BitMath.CalculateStride(dstWidth, PixelFormatHelper.GetBitsPerPixel(frame.OutputPixelFormat));

        // Both layouts use three bytes per pixel, which is why the scaler gets a channel count of
        // 3. The strides are computed separately because the source and destination widths can
        // differ.
        Gardalor.Tools.Jpeg.IppScaler.Resize(frame.InputData, frame.OutputData, 0, srcWidth, srcHeight, 3, srcStride, dstWidth, dstHeight, dstStride, IppScaleQuality.Linear);
    }

    public static void ConvertYuv420ToBgr(byte[] source, int width, int height, ref FrameTransferData frame)
    {
        McPixelFormats format = McPixelFormats.Bgr24;

        EnsureBufferSize(width, height, format, ref frame.OutputData);

        frame.OutputWidth = width;
        frame.OutputHeight = height;
        frame.OutputPixelFormat = format;

        // A nonzero native status is only logged. The method does not throw, OutputData keeps
        // whatever the native call left in it, and the frame still reports BGR24 at width by
        // height.
        if (JpegNativeDecoder.ConvertYCbCr420ToBgr(source, width, height, frame.OutputData) != 0)
        {
            ErrorLogger.LogError("YCbCr420_To_BGR_Safe");
        }
    }

    public static unsafe void ConvertYuv420ToYuv444(byte[] source, int width, int height, ref FrameTransferData frame)
    {
        McPixelFormats format = McPixelFormats.Yuv444;

        EnsureBufferSize(width, height, format, ref frame.OutputData);

        frame.OutputWidth = width;
        frame.OutputHeight = height;
        frame.OutputPixelFormat = format;

        byte[] output = frame.OutputData;

        // This runs after the buffer is sized. The long multiplication keeps the check from
        // overflowing int while it proves that three full planes fit in the output.
        if (width < 0 || height < 0 || (long)width * height * 3 > output.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(width));
        }

        int lumaSize = width * height;
        int chromaSize = width * height >> 2;
        int chromaWidth = width >> 1;
        int chromaHeight = height >> 1;

        // The source must hold a full Y plane followed by a Cb plane and a Cr plane of
        // width*height/4 bytes each. A 4 by 4 frame therefore needs 16 + 4 + 4 = 24 bytes.
        if (source.Length < (long)lumaSize + (2L * chromaSize))
        {
            throw new ArgumentException("Source buffer is too small.", nameof(source));
        }

        // Luma is already at full resolution, so it is copied unchanged into the first plane.
        Buffer.BlockCopy(source, 0, output, 0, lumaSize);

        // Destination Cb starts right after the Y plane, and Cr starts after two planes of
        // width*height bytes.
        fixed (byte* srcCb = &source[lumaSize], srcCr = &source[lumaSize + chromaSize], dstCb = &output[lumaSize], dstCr = &output[lumaSize << 1])
        {
            for (int y = 0; y < chromaHeight; y++)
            {
                for (int x = 0; x < chromaWidth; x++)
                {
                    // Each chroma sample is copied into the 2 by 2 block it covers: rows 2y and
                    // 2y+1, columns 2x and 2x+1. For width 4 and chroma position (1,1), the writes
                    // land at plane indices 10, 11, 14 and 15. With an odd width or height the
                    // shifts truncate, so the last column or row of each output chroma plane is
                    // not written and keeps the buffer's earlier contents.
                    var cb = srcCb[x + (y * chromaWidth)];

                    dstCb[(x + (y * width)) << 1] = cb;
                    (dstCb + ((x + (y * width)) << 1))[1] = cb;

                    (dstCb + (x << 1))[((y << 1) + 1) * width] = cb;
                    (dstCb + (x << 1) + (((y << 1) + 1) * width))[1] = cb;

                    var cr = srcCr[x + (y * chromaWidth)];

                    dstCr[(x + (y * width)) << 1] = cr;
                    (dstCr + ((x + (y * width)) << 1))[1] = cr;

                    (dstCr + (x << 1))[((y << 1) + 1) * width] = cr;
                    (dstCr + (x << 1) + (((y << 1) + 1) * width))[1] = cr;
                }
            }
        }
    }

    /// <summary>
    /// Passes the data to a native YCbCr-to-BGR or gray-to-BGR routine and returns its status.
    /// 4:2:0, 4:1:1 and any other pairing of sampling and channel count return -1 without touching
    /// output.
    /// </summary>
    public static int ConvertPlanarToBgr(byte[] source, Ipp_JPEG_SAMPLING sampling, int channels, int width, int height, byte[] output)
    {
        if (sampling == Ipp_JPEG_SAMPLING._444 && channels == 3)
        {
            return JpegNativeDecoder.ConvertYCbCr444ToBgr(source, width, height, output);
        }

        if (sampling == Ipp_JPEG_SAMPLING._422 && channels == 3)
        {
            return JpegNativeDecoder.ConvertYCbCr422ToBgr(source, width, height, output);
        }

        if (sampling == Ipp_JPEG_SAMPLING._444 && channels == 1)
        {
            return JpegNativeDecoder.ConvertGrayToBgr(source, width, height, output);
        }

        return -1;
    }

    /// <summary>
    /// Turns decoded planar samples into three full-resolution planes (Y, Cb, Cr) in output.
    /// Pairings other than the four handled below pass the size check and then return without
    /// writing anything.
    /// </summary>
    public static unsafe void ExpandPlanarSamples(byte[] source, Ipp_JPEG_SAMPLING sampling, int channels, int width, int height, byte[] output)
    {
        // Output must hold three full planes in every branch, including the copy and gray cases.
        if (width < 0 || height < 0 || (long)width * height * 3 > output.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(width));
        }

        int lumaSize = width * height;
        int chromaSize = width * height >> 2;
        int chromaWidth = width >> 1;
        int chromaHeight = height >> 1;

        if (sampling == Ipp_JPEG_SAMPLING._444 && channels == 3)
        {
            // 4:4:4 data is already at full resolution, so the whole source is copied. A source
            // longer than output makes BlockCopy throw, and a shorter one leaves the rest of
            // output unchanged.
            Buffer.BlockCopy(source, 0, output, 0, source.Length);

            return;
        }

        if (sampling == Ipp_JPEG_SAMPLING._444 && channels == 1)
        {
            Buffer.BlockCopy(source, 0, output, 0, lumaSize);
            // Gray input gets both chroma planes filled with 128, the neutral midpoint of 8-bit Cb
            // and Cr, so the result carries no colour.
            for (int end = lumaSize * 3, i = lumaSize; i < end; i++)
            {
                output[i] = 0x80;
            }

            return;
        }

        if (sampling == Ipp_JPEG_SAMPLING._422 && channels == 3)
        {
            // 4:2:2 source holds a full Y plane and two chroma planes that are half width but full
            // height.
            if (source.Length < (long)lumaSize + (2L * chromaWidth * height))
            {
                throw new ArgumentException("Source buffer is too small.", nameof(source));
            }

            Buffer.BlockCopy(source, 0, output, 0, lumaSize);
            // Source Cr starts half a luma plane after Cb, which equals chromaWidth*height only
            // when width is even.
            fixed (byte* srcCb = &source[lumaSize], srcCr = &source[lumaSize + (lumaSize / 2)], dstCb = &output[lumaSize], dstCr = &output[lumaSize << 1])
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < chromaWidth; x++)
                    {
                        // Each sample is doubled across its row. For width 4 at chroma position
                        // (1,2) it fills indices 10 and 11.
                        var cb = srcCb[x + (y * chromaWidth)];

                        dstCb[(x << 1) + (y * width)] = cb;
                        (dstCb + ((x << 1) + (y * width)))[1] = cb;

                        var cr = srcCr[x + (y * chromaWidth)];

                        dstCr[(x << 1) + (y * width)] = cr;
                        (dstCr + ((x << 1) + (y * width)))[1] = cr;
                    }
                }
            }

            return;
        }

        if (sampling == Ipp_JPEG_SAMPLING._420 && channels == 3)
        {
            // This is the same 4:2:0 expansion as ConvertYuv420ToYuv444, filling a 2 by 2 block
            // per chroma sample, but it writes into a caller-supplied array instead of a frame
            // buffer.
            if (source.Length < (long)lumaSize + (2L * chromaSize))
            {
                throw new ArgumentException("Source buffer is too small.", nameof(source));
            }

            Buffer.BlockCopy(source, 0, output, 0, lumaSize);
            fixed (byte* srcCb = &source[lumaSize], srcCr = &source[lumaSize + chromaSize], dstCb = &output[lumaSize], dstCr = &output[lumaSize << 1])
            {
                for (int y = 0; y < chromaHeight; y++)
                {
                    for (int x = 0; x < chromaWidth; x++)
                    {
                        var cb = srcCb[x + (y * chromaWidth)];

                        dstCb[(x + (y * width)) << 1] = cb;
                        (dstCb + ((x + (y * width)) << 1))[1] = cb;

                        (dstCb + (x << 1))[((y << 1) + 1) * width] = cb;
                        (dstCb + (x << 1) + (((y << 1) + 1) * width))[1] = cb;

                        var cr = srcCr[x + (y * chromaWidth)];

                        dstCr[(x + (y * width)) << 1] = cr;
                        (dstCr + ((x + (y * width)) << 1))[1] = cr;

                        (dstCr + (x << 1))[((y << 1) + 1) * width] = cr;
                        (dstCr + (x << 1) + (((y << 1) + 1) * width))[1] = cr;
                    }
                }
            }

            return;
        }
    }
}
