// Stands in for the vendor's native JPEG codec (JpegNative: the header reader DecodeJpegHDUPS and the hybrid decoder
// HybridDecodeJpeg that JpegFrameDecoder calls): the header read from the frame's SOF marker, the picture decoded by
// System.Drawing into 24-bit B, G, R rows and into planar YCbCr of the frame's sampling over its 8-aligned size.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Gardalor;

internal static unsafe class JpegNative
{
    /// <summary>
    /// Reads size, component count, colour, sampling and mode of the frame's first SOF marker; nonzero when the frame
    /// has none. headerLength is where the marker's segment ends.
    /// </summary>
    public static int DecodeJpegHDUPS(byte* source, int length, int* width, int* height, int* components,
        Ipp_JPEG_COLOR* color, Ipp_JPEG_SAMPLING* sampling, Ipp_JPEG_MODE* mode, int* headerLength)
    {
        int pos = 2;
        if (length < 4 || source[0] != 0xFF || source[1] != 0xD8)
            return -1;
        while (pos + 4 <= length)
        {
            if (source[pos] != 0xFF) { pos++; continue; }
            byte marker = source[pos + 1];
            int segment = (source[pos + 2] << 8) | source[pos + 3];
            if ((marker == 0xC0 || marker == 0xC1 || marker == 0xC2) && pos + 10 <= length)
            {
                *height = (source[pos + 5] << 8) | source[pos + 6];
                *width = (source[pos + 7] << 8) | source[pos + 8];
                int count = source[pos + 9];
                *components = count;
                *color = count == 1 ? Ipp_JPEG_COLOR.Gray : Ipp_JPEG_COLOR.YCbCr;
                *mode = marker == 0xC2 ? Ipp_JPEG_MODE.Progressive : Ipp_JPEG_MODE.Baseline;
                int factors = count == 1 || pos + 12 > length ? 0x11 : source[pos + 11];
                *sampling = count == 1 ? Ipp_JPEG_SAMPLING.GRAY
                    : factors == 0x22 ? Ipp_JPEG_SAMPLING._420
                    : factors == 0x21 ? Ipp_JPEG_SAMPLING._422
                    : factors == 0x41 ? Ipp_JPEG_SAMPLING._411
                    : factors == 0x11 ? Ipp_JPEG_SAMPLING._444 : Ipp_JPEG_SAMPLING.Unknown;
                *headerLength = pos + 2 + segment;
                return 0;
            }
            if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { pos += 2; continue; }
            pos += 2 + segment;
        }
        return -1;
    }

    /// <summary>
    /// Mode 1: the picture into *pixels (B, G, R rows *stride apart) and its planes into *planar; mode 2: the planes
    /// only. The planes are Y over the 8-aligned size, then Cb and Cr subsampled as the frame is (4:4:4, 4:2:2 or
    /// 4:2:0). flags[0] is 1: the frame was decoded as it is.
    /// </summary>
    public static int HybridDecodeJpeg(byte* source, int length, int mode, byte** pixels, int* width, int* height,
        int* stride, byte** planar, byte* flags, double* time)
    {
        int w, h, components, headerLength;
        Ipp_JPEG_COLOR color;
        Ipp_JPEG_SAMPLING sampling;
        Ipp_JPEG_MODE jpegMode;
        if (DecodeJpegHDUPS(source, length, &w, &h, &components, &color, &sampling, &jpegMode, &headerLength) != 0)
            return -1;
        var started = DateTime.UtcNow;
        var bytes = new byte[length];
        for (int i = 0; i < length; i++)
            bytes[i] = source[i];
        using (var stream = new MemoryStream(bytes))
        using (var decoded = new Bitmap(stream))
        using (var bitmap = decoded.Clone(new Rectangle(0, 0, w, h), PixelFormat.Format24bppRgb))
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte* bgr = (byte*)data.Scan0;
                if (mode == 1 && *pixels != null)
                    for (int y = 0; y < h; y++)
                        Buffer.MemoryCopy(bgr + y * data.Stride, *pixels + y * *stride, *stride, Math.Min(*stride, w * 3));
                if (*planar != null)
                    WritePlanes(bgr, data.Stride, w, h, sampling, *planar);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
        *width = w;
        *height = h;
        flags[0] = 1;
        *time = (DateTime.UtcNow - started).TotalMilliseconds;
        return 0;
    }

    private static void WritePlanes(byte* bgr, int bgrStride, int w, int h, Ipp_JPEG_SAMPLING sampling, byte* planar)
    {
        int alignedWidth = BitMath.AlignUp(w, 8), alignedHeight = BitMath.AlignUp(h, 8);
        int sx = sampling == Ipp_JPEG_SAMPLING._444 ? 1 : 2, sy = sampling == Ipp_JPEG_SAMPLING._420 ? 2 : 1;
        int chromaWidth = alignedWidth / sx, chromaHeight = alignedHeight / sy;
        byte* cb = planar + alignedWidth * alignedHeight, cr = cb + chromaWidth * chromaHeight;
        for (int y = 0; y < alignedHeight; y++)
            for (int x = 0; x < alignedWidth; x++)
            {
                byte* p = bgr + Math.Min(y, h - 1) * bgrStride + Math.Min(x, w - 1) * 3;
                int b = p[0], g = p[1], r = p[2];
                planar[y * alignedWidth + x] = Clamp(0.299 * r + 0.587 * g + 0.114 * b);
                if (x % sx == 0 && y % sy == 0)
                {
                    int c = (y / sy) * chromaWidth + x / sx;
                    cb[c] = Clamp(128 - 0.168736 * r - 0.331264 * g + 0.5 * b);
                    cr[c] = Clamp(128 + 0.5 * r - 0.418688 * g - 0.081312 * b);
                }
            }
    }

    private static byte Clamp(double value)
    {
        return (byte)Math.Max(0, Math.Min(255, (int)Math.Round(value)));
    }
}
