// Stands in for the native image scaler the auto zoom calls (an IPP resize): copies a region of a picture into the
// whole of another, of any size, with linear interpolation (nearest pixel for the other modes).
using Gardalor;

public static class NativeScaler
{
    /// <summary>0 on success, -1 for an empty size.</summary>
    public static unsafe int Resize(ref byte* source, ref byte* target, int width, int height, int bytesPerPixel, int sourceStride,
        int targetWidth, int targetHeight, int targetStride, IppScaleQuality quality)
    {
        if (width <= 0 || height <= 0 || targetWidth <= 0 || targetHeight <= 0 || bytesPerPixel <= 0)
            return -1;
        var linear = quality == IppScaleQuality.IppLinear || quality == IppScaleQuality.Linear;
        for (var y = 0; y < targetHeight; y++)
        {
            var sy = System.Math.Max(0.0, (y + 0.5) * height / targetHeight - 0.5);
            int y0 = System.Math.Min((int)sy, height - 1), y1 = System.Math.Min(y0 + 1, height - 1);
            var fy = linear ? sy - y0 : 0;
            for (var x = 0; x < targetWidth; x++)
            {
                var sx = System.Math.Max(0.0, (x + 0.5) * width / targetWidth - 0.5);
                int x0 = System.Math.Min((int)sx, width - 1), x1 = System.Math.Min(x0 + 1, width - 1);
                var fx = linear ? sx - x0 : 0;
                for (var c = 0; c < bytesPerPixel; c++)
                {
                    double top = source[y0 * sourceStride + x0 * bytesPerPixel + c] * (1 - fx) + source[y0 * sourceStride + x1 * bytesPerPixel + c] * fx;
                    double bottom = source[y1 * sourceStride + x0 * bytesPerPixel + c] * (1 - fx) + source[y1 * sourceStride + x1 * bytesPerPixel + c] * fx;
                    target[y * targetStride + x * bytesPerPixel + c] = (byte)(top * (1 - fy) + bottom * fy + 0.5);
                }
            }
        }
        return 0;
    }
}
