/*
 * Decodes JPEG frames through native calls and converts the results into planar or BGR output.
 * Each DecodeJpeg overload first parses the header, then sizes a sample buffer from the image size
 * counted in 8-pixel blocks and calls the native hybrid decoder in one of two modes. The sampling
 * kind and component count of the last parsed frame are kept in fields, and WriteAsBMP and
 * YCC2RGB24 use them to read the planes. A decode therefore has to come before those two methods
 * for them to produce anything.
 */
using System;

public class JpegFrameDecoder : FrameDecoderAdapter
{
    /// <summary>
    /// Holds the resized image of the full-decode fallback between calls; it is reallocated only
    /// when the needed length changes.
    /// </summary>
    private byte[] scaledBuffer;
    private const int IPP_BLOCK_SIZE = 8;
    /// <summary>
    /// These describe the last parsed frame. Until a decode sets them they stay Unknown and 3, and
    /// for Unknown WriteAsBMP writes nothing and YCC2RGB24 returns -1.
    /// </summary>
    protected Gardalor.Ipp_JPEG_SAMPLING chromaSampling = Gardalor.Ipp_JPEG_SAMPLING.Unknown;
    protected int componentCount = 3;

    public override bool IsBusy
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Clears nothing, so chromaSampling, componentCount and scaledBuffer keep their values across
    /// a reset.
    /// </summary>
    public override void Reset()
    {
    }

    /// <summary>
    /// Results are counts of 8-pixel blocks, not pixels: a partial block rounds up, otherwise an
    /// odd count is bumped to even, e.g. 640 → 80, 648 → 81 → 82, 100 → 12 + 1 = 13.
    /// </summary>
    protected void GetAlignedImageSize(int Width, int Height, out int AlignedWidth, out int AlignedHeight)
    {
        int BLOCK = IPP_BLOCK_SIZE;
        AlignedWidth = Width / BLOCK;
        if (Width % BLOCK > 0)
            AlignedWidth += 1;
        else if (AlignedWidth % 2 > 0)
            AlignedWidth += 1;

        AlignedHeight = Height / BLOCK;
        if (Height % BLOCK > 0)
        {
            AlignedHeight += 1;
            // Returning here has the same effect as the else: a height rounded up for a partial
            // block is not made even.
            return;
        }
        else if (AlignedHeight % 2 > 0)
            AlignedHeight += 1;
    }

    /// <summary>
    /// Both callers pass the component count as bitsPerComponent. Mono and Color444 give width ×
    /// height × count. YCbCr420 gives 1.5 × width × height rounded up and ignores the count, e.g.
    /// 15 → 45 / 2 + 1 = 23. YCbCr422 and every other kind give -1, which callers treat as failure.
    /// </summary>
    private static Int32 ComputeUncomprSize(Gardalor.Ipp_JPEG_SAMPLING openjpeg_sampling, Int32 width, Int32 height, Int32 bitsPerComponent)
    {
        Int32 uncomprSize;
        switch (openjpeg_sampling)
        {
            case Gardalor.Ipp_JPEG_SAMPLING.Mono:
                uncomprSize = width * height * bitsPerComponent;
                break;
            case Gardalor.Ipp_JPEG_SAMPLING.Color444:
                uncomprSize = width * height * bitsPerComponent;
                break;
            case Gardalor.Ipp_JPEG_SAMPLING.YCbCr420:
                uncomprSize = width * height * 3 / 2 + (width * height * 3 % 2);
                break;
            case Gardalor.Ipp_JPEG_SAMPLING.YCbCr422:
                uncomprSize = -1;
                break;
            default:
                uncomprSize = -1;
                break;
        }
        return uncomprSize;
    }

    /// <summary>
    /// Full decode: outputs the pixel size, the stride, the block-aligned size, the packed image in
    /// OutBuffer and the sample data in SampleBuffer. It returns false on null input, a header or
    /// decode error, Unknown or unsupported sampling, or any exception, which is logged.
    /// </summary>
    public unsafe virtual bool DecodeJpeg(Gardalor.IReferencedBytes InBuffer,
        ref byte[] OutBuffer, ref byte[] SampleBuffer, ref int AlignedWidth, ref int AlignedHeight, ref int Width, ref int Height, ref int Stride)
    {
        double actual_time = 0;
        if (InBuffer == null)
            return false;

        try
        {
            // Pins the input from its offset, and the native calls read InBuffer.Length bytes from
            // there; an offset outside the array throws, and the catch turns that into false.
            fixed (byte* pInBuffer = &InBuffer.Buffer[InBuffer.Offset])
            {
                int needComponents;
                int posAfterHdr;
                Gardalor.Ipp_JPEG_SAMPLING sampling;
                Gardalor.Ipp_JPEG_COLOR color;
                Gardalor.Ipp_JPEG_MODE mode;
                int inWidth = 0;
                int inHeight = 0;
                int allrgbLength;
                int res;

                res = JpegNative.DecodeJpegHDUPS(pInBuffer, InBuffer.Length,
                    &inWidth, &inHeight, &needComponents, &color, &sampling, &mode, &posAfterHdr);

                if (res != 0)
                {
                    return false;
                }

                if (sampling == Gardalor.Ipp_JPEG_SAMPLING.Unknown)
                {
                    return false;
                }

                // The fields are updated before the later checks, so a frame that fails afterwards
                // still changes what WriteAsBMP and YCC2RGB24 see.
                chromaSampling = sampling;
                componentCount = needComponents;
                Width = inWidth;
                Height = inHeight;
                Stride = StrideCalculator.GetStride(Width, componentCount * 8);
                GetAlignedImageSize(Width, Height, out AlignedWidth, out AlignedHeight);

                byte[] rgb;
                // A caller's buffer is reused only when its length is exactly Height × Stride;
                // OutBuffer itself is assigned only once decoding succeeds.
                if (OutBuffer != null && OutBuffer.Length == Height * Stride)
                    rgb = OutBuffer;
                else
                    rgb = new byte[Height * Stride];

                // The sample size comes from block counts, e.g. 640×480 Color444 with 3 components
                // → 80 × 60 × 3 = 14400 bytes.
                allrgbLength = ComputeUncomprSize(sampling, AlignedWidth, AlignedHeight, componentCount);
                if (allrgbLength < 0)
                {
                    return false;
                }

                // Replaced whenever the length differs, even if the decode that follows fails.
                if (SampleBuffer == null || SampleBuffer.Length != allrgbLength)
                    SampleBuffer = new byte[allrgbLength];

                // One-byte flag written by the native decoder; a value of 0 sends the code into
                // the fallback path below.
                byte[] needScale = new byte[1];
                fixed (byte* prgb = rgb, psample = SampleBuffer, prgbS = needScale)
                {
                    byte* prgb2 = prgb;
                    byte* psample2 = psample;
                    int posLength = Stride;
                    // Mode 1 is given both the packed image buffer, with Stride as its row length,
                    // and the sample buffer.
                    res = JpegNative.HybridDecodeJpeg(pInBuffer, InBuffer.Length, 1, &prgb2, &inWidth, &inHeight, &posLength,
                        &psample2, prgbS, &actual_time);
                }

                // Only the results 0 and -666 continue; any other result fails the call.
                if (res != 0 && res != -666)
                {
                    return false;
                }

                OutBuffer = rgb;
                // When the flag is 0, SampleBuffer is rebuilt from the packed image: it is scaled
                // linearly to the aligned size and the frame is marked Mono. One component is
                // copied row by row, and more components go through ColorConverter.Convert.
                if (OutBuffer != null && needScale[0] == 0)
                {
                    ErrorLog.GetLog("ErrorDecoder").LogDebug("Старый флаг. JPEG 6.1 не корректно продекодирован");
                    // Uses the stride of componentCount bytes per pixel, as for the full image.
                    int scaledStride = StrideCalculator.GetStride(AlignedWidth, componentCount * 8);
                    int scaledLength = scaledStride * AlignedHeight;
                    if (scaledBuffer == null || scaledBuffer.Length != scaledLength)
                        scaledBuffer = new byte[scaledLength];
                    BitmapScaler.Scale(OutBuffer, scaledBuffer, 0, Width, Height, componentCount, Stride,
                        AlignedWidth, AlignedHeight, scaledStride, Gardalor.IppScaleQuality.Linear);
                    // After this, WriteAsBMP and YCC2RGB24 read the sample as a Mono layout with
                    // the stored component count, not with the sampling from the header.
                    chromaSampling = Gardalor.Ipp_JPEG_SAMPLING.Mono;
                    if (componentCount == 1)
                    {
                        // Copies AlignedWidth bytes per row, so any stride padding in scaledBuffer
                        // is dropped and the rows in SampleBuffer are packed back to back.
                        for (int y = 0; y < AlignedHeight; y++)
                            System.Buffer.BlockCopy(scaledBuffer, y * scaledStride, SampleBuffer, y * AlignedWidth, AlignedWidth);
                    }
                    else
                        ColorConverter.Convert(scaledBuffer, AlignedWidth, AlignedHeight, ref SampleBuffer);
                }
            }
        }
        catch (Exception e)
        {
            ErrorLog.GetLog("ErrorDecoder").LogInfoException(e, "Ошибка при полном декодировании кадра JPEG");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Partial decode: fills only a sample-sized array, and outWidth and outHeight become block
    /// counts. Those two are set before the size and decode checks, so they change even when the
    /// call returns false.
    /// </summary>
    public unsafe virtual bool DecodeJpeg(Gardalor.IReferencedBytes InBuffer, ref byte[] OutBuffer, ref int outWidth, ref int outHeight)
    {
        double actual_time = 0;
        if (InBuffer == null)
            return false;

        try
        {
            fixed (byte* pInBuffer = &InBuffer.Buffer[InBuffer.Offset])
            {
                int needComponents;
                int posAfterHdr;
                Gardalor.Ipp_JPEG_SAMPLING sampling;
                Gardalor.Ipp_JPEG_COLOR color;
                Gardalor.Ipp_JPEG_MODE mode;
                int inWidth = 0;
                int inHeight = 0;
                int allrgbLength;
                int res;

                res = JpegNative.DecodeJpegHDUPS(pInBuffer, InBuffer.Length,
                    &inWidth, &inHeight, &needComponents, &color, &sampling, &mode, &posAfterHdr);

                if (res != 0)
                {
                    return false;
                }

                if (sampling == Gardalor.Ipp_JPEG_SAMPLING.Unknown)
                {
                    return false;
                }

                chromaSampling = sampling;
                componentCount = needComponents;

                // The row length of the pixel-wide image, passed to the native call although no
                // packed image buffer is given in this mode.
                int posLength = StrideCalculator.GetStride(inWidth, componentCount * 8);

                GetAlignedImageSize(inWidth, inHeight, out outWidth, out outHeight);

                allrgbLength = ComputeUncomprSize(sampling, outWidth, outHeight, componentCount);
                if (allrgbLength < 0)
                {
                    return false;
                }

                // A new array is made on every call; no buffer passed in is reused.
                byte[] rgb = new byte[allrgbLength];
                byte[] needScale = new byte[1];
                fixed (byte* prgb = rgb, prgbS = needScale)
                {
                    byte* prgb2 = prgb;
                    byte* ysample = null;
                    // Mode 2 gets a null image pointer and receives rgb in the sample position.
                    res = JpegNative.HybridDecodeJpeg(pInBuffer, InBuffer.Length, 2, &ysample, &inWidth, &inHeight, &posLength,
                        &prgb2, prgbS, &actual_time);
                }

                if (res != 0 && res != -666)
                {
                    return false;
                }
                // Unlike the full decode, no substitute sample is built here, so the call fails.
                if (needScale[0] == 0)
                {
                    ErrorLog.GetLog("ErrorDecoder").LogDebug("Старый флаг. JPEG 6.1 не корректно продекодирован");
                    return false;
                }

                // OutBuffer is assigned only after every check has passed, so on failure the
                // caller keeps its old buffer.
                OutBuffer = rgb;
            }
        }
        catch (Exception e)
        {
            ErrorLog.GetLog("ErrorDecoder").LogInfoException(e, "Ошибка при ч/д кадра JPEG");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes three planes of width × height bytes each, one after another, into res. It reads
    /// sampleY according to the stored chromaSampling and componentCount. For YCbCr422 and any
    /// other kind res is left untouched.
    /// </summary>
    public unsafe void WriteAsBMP(byte[] sampleY, byte[] res, int width, int height)
    {
        int sz = width * height;
        int sz4 = width * height >> 2;
        int wdw2 = width >> 1;
        int hgh2 = height >> 1;

        switch (chromaSampling)
        {
            case Gardalor.Ipp_JPEG_SAMPLING.Mono:
                {
                // The Mono branches do no size checks; with three components the whole sampleY is
                // copied, so res must be at least as long as it.
                if (componentCount == 3)
                {
                    System.Buffer.BlockCopy(sampleY, 0, res, 0, sampleY.Length);
                }
                else if (componentCount == 1)
                {
                    System.Buffer.BlockCopy(sampleY, 0, res, 0, sz);

                    // With one component, only the Y plane exists, and the two following planes
                    // are filled with 128.
                    for (int i = sz, n = sz * 3; i < n; i++)
                        res[i] = 128;
                }
                }
                break;
            case Gardalor.Ipp_JPEG_SAMPLING.Color444:
                {
                if (componentCount == 3)
                {
                    long area = (long)width * height;
                    // The area is a long so that area × 3 cannot overflow int. Negative sizes or
                    // buffers that are too short throw ArgumentException before any write.
                    if (width < 0 || height < 0 || res.Length < area * 3 ||
                        sampleY.Length < area * 3)
                        throw new ArgumentException("Размер буфера не соответствует размеру кадра");
                    System.Buffer.BlockCopy(sampleY, 0, res, 0, sz);
                    // U and V planes are read as full planes of width per row over all rows; each
                    // value fills one pixel.
                    fixed (byte* psampleU = &sampleY[sz], psampleV = &sampleY[sz << 1], pres = &res[sz], pres2 = &res[sz << 1])
                    {
                        for (int j = 0; j < height; j++)
                        {
                            for (int i = 0; i < width; i++)
                            {
                                byte c = psampleU[i + j * width];
                                pres[i + j * (width)] = c;

                                c = psampleV[i + j * width];
                                pres2[i + j * (width)] = c;
                            }
                        }
                    }
                }
                }
                break;
            case Gardalor.Ipp_JPEG_SAMPLING.YCbCr420:
                {
                if (componentCount == 3)
                {
                    long area = (long)width * height;
                    if (width < 0 || height < 0 || res.Length < area * 3 ||
                        sampleY.Length < area + (area >> 2) + (long)wdw2 * hgh2)
                        throw new ArgumentException("Размер буфера не соответствует размеру кадра");
                    System.Buffer.BlockCopy(sampleY, 0, res, 0, sz);
                    // U starts at sz and V at sz + sz4 in the source, e.g. for 4×2: sz = 8, sz4 =
                    // 2, so U is bytes 8–9 and V is bytes 10–11.
                    fixed (byte* psampleU = &sampleY[sz], psampleV = &sampleY[sz + sz4], pres = &res[sz], pres2 = &res[sz << 1])
                    {
                        for (int j = 0; j < hgh2; j++)
                        {
                            for (int i = 0; i < wdw2; i++)
                            {
                                // Each chroma sample fills a 2×2 pixel block of its output plane;
                                // with an odd width or height the last column or row of those
                                // planes is not written.
                                byte c = psampleU[i + j * wdw2];
                                pres[(i << 1) + (j << 1) * width] = c;
                                (pres + ((i << 1) + (j << 1) * width))[1] = c;
                                (pres + (i << 1))[((j << 1) + 1) * width] = c;
                                (pres + ((i << 1) + ((j << 1) + 1) * width))[1] = c;

                                c = psampleV[i + j * wdw2];
                                pres2[(i << 1) + (j << 1) * width] = c;
                                (pres2 + ((i << 1) + (j << 1) * width))[1] = c;
                                (pres2 + (i << 1))[((j << 1) + 1) * width] = c;
                                (pres2 + ((i << 1) + ((j << 1) + 1) * width))[1] = c;
                            }
                        }
                    }
                }
                }
                break;
            case Gardalor.Ipp_JPEG_SAMPLING.YCbCr422:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Converts the frame held by imageBuffer into res using its stored size. It returns -2 when
    /// there is no decoded data and -1 for a sampling and component pair with no branch, such as
    /// YCbCr422 or one-component Color444; otherwise it returns the native result.
    /// </summary>
    public int YCC2RGB24(VideoFrameDecoder imageBuffer, byte[] res)
    {
        int width = imageBuffer.StoredWidth;
        int height = imageBuffer.StoredHeight;
        byte[] sampleY = imageBuffer.GetDecodedData();
        if (sampleY == null)
        {
            return -2;
        }

        int ret = -1;
        switch (chromaSampling)
        {
            case Gardalor.Ipp_JPEG_SAMPLING.Mono:
                if (componentCount == 3)
                {
                    ret = JpegNative.ImageColorToBGR3(sampleY, width, height, res);
                }
                else if (componentCount == 1)
                {
                    ret = JpegNative.ImageMonoToRGB24(sampleY, width, height, res);
                }
                break;
            case Gardalor.Ipp_JPEG_SAMPLING.Color444:
                if (componentCount == 3)
                {
                    ret = JpegNative.ImageYCbCr444PlanarToBGR3(sampleY, width, height, res);
                }
                break;
            case Gardalor.Ipp_JPEG_SAMPLING.YCbCr420:
                if (componentCount == 3)
                {
                    // For YCbCr420 the rendered data is converted instead of sampleY, which is
                    // only checked for null.
                    ret = JpegNative.ImageColorToBGR3(imageBuffer.GetRenderedData(), width, height, res);
                }
                break;
            default:
                break;
        }
        return ret;
    }

}
