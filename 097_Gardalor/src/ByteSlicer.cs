using System;
using System.Runtime.InteropServices;
using Gardalor;

/// <summary>
/// Conversions of a decoded picture between its packed and planar layouts, as the decoded frames hand them out.
/// </summary>
internal static class ByteSlicer
{
    // libav's numbers of 24-bit B, G, R and of planar full-range YCbCr 4:2:0.
    private const int Bgr24 = 3, Yuvj420P = 12;

    /// <summary>
    /// A copy of a 24-bit picture of the size (its rows padded as CalculateStride says), as far as the data holds it.
    /// </summary>
    public static byte[] DeepCopy(byte[] data, int width, int height)
    {
        var copy = new byte[Math.Min(data.Length, height * BitMath.CalculateStride(width, 24))];
        Buffer.BlockCopy(data, 0, copy, 0, copy.Length);
        return copy;
    }

    /// <summary>
    /// B, G, R rows (each padded to whole 32-bit words) to planar YCbCr 4:2:0: the Y plane, then Cb and Cr of half the
    /// width and height, one after another in the output.
    /// </summary>
    /// <summary>
    /// B, G, R rows (each padded to whole 32-bit words) to planar YCbCr 4:4:4 (the Y, Cb and Cr planes of the full size
    /// one after another), into the planar array, made anew when its length is not the size's.
    /// </summary>
    public static void ConvertBgrToYCbCr444(byte[] source, int width, int height, ref byte[] planar)
    {
        int plane = width * height, stride = BitMath.CalculateStride(width, 24);
        if (planar == null || planar.Length != plane * 3)
            planar = new byte[plane * 3];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int p = y * stride + x * 3, i = y * width + x;
                int b = source[p], g = source[p + 1], r = source[p + 2];
                planar[i] = ToByte(0.299 * r + 0.587 * g + 0.114 * b);
                planar[plane + i] = ToByte(128 - 0.168736 * r - 0.331264 * g + 0.5 * b);
                planar[2 * plane + i] = ToByte(128 + 0.5 * r - 0.418688 * g - 0.081312 * b);
            }
    }

    private static byte ToByte(double value)
    {
        return (byte)Math.Max(0, Math.Min(255, (int)Math.Round(value)));
    }

    public static int ConvertBgrToYuv420(byte[] source, int width, int height, byte[] output)
    {
        var sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
        var outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
        try
        {
            var planes = new IntPtr[8];
            var strides = new int[8];
            planes[0] = sourceHandle.AddrOfPinnedObject();
            strides[0] = BitMath.CalculateStride(width, 24);
            var outputPlanes = new IntPtr[8];
            var outputStrides = new int[8];
            outputPlanes[0] = outputHandle.AddrOfPinnedObject();
            outputPlanes[1] = IntPtr.Add(outputPlanes[0], width * height);
            outputPlanes[2] = IntPtr.Add(outputPlanes[1], (width / 2) * (height / 2));
            outputStrides[0] = width;
            outputStrides[1] = outputStrides[2] = width / 2;
            return JpegNativeDecoder.ConvertFrame(planes, strides, Bgr24, width, height, outputPlanes, outputStrides, Yuvj420P, width, height);
        }
        finally
        {
            sourceHandle.Free();
            outputHandle.Free();
        }
    }
}
