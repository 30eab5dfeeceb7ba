using System;

namespace Gardalor.Tools.Jpeg
{
    /// <summary>
    /// Resizes a picture of whole-byte pixels.
    /// </summary>
    public static class IppScaler
    {
        /// <summary>
        /// Each destination pixel takes the source at the matching point: with Linear (or IppLinear) quality
        /// interpolated between its four neighbours, else the nearest source pixel.
        /// </summary>
        public static void Resize(byte[] source, byte[] destination, int sourceOffset, int sourceWidth, int sourceHeight, int pixelSize,
            int sourceStride, int destinationWidth, int destinationHeight, int destinationStride, IppScaleQuality quality)
        {
            var linear = quality == IppScaleQuality.Linear || quality == IppScaleQuality.IppLinear;
            var xRatio = (double)sourceWidth / destinationWidth;
            var yRatio = (double)sourceHeight / destinationHeight;
            for (var y = 0; y < destinationHeight; y++)
            {
                var sourceY = Math.Max(0, (y + 0.5) * yRatio - 0.5);
                var top = Math.Min((int)sourceY, sourceHeight - 1);
                var bottom = Math.Min(top + 1, sourceHeight - 1);
                var down = linear ? sourceY - top : 0;
                if (!linear)
                    top = bottom = Math.Min((int)(y * yRatio), sourceHeight - 1);
                for (var x = 0; x < destinationWidth; x++)
                {
                    var sourceX = Math.Max(0, (x + 0.5) * xRatio - 0.5);
                    var left = Math.Min((int)sourceX, sourceWidth - 1);
                    var right = Math.Min(left + 1, sourceWidth - 1);
                    var across = linear ? sourceX - left : 0;
                    if (!linear)
                        left = right = Math.Min((int)(x * xRatio), sourceWidth - 1);
                    for (var c = 0; c < pixelSize; c++)
                    {
                        var topValue = source[sourceOffset + top * sourceStride + left * pixelSize + c] * (1 - across)
                            + source[sourceOffset + top * sourceStride + right * pixelSize + c] * across;
                        var bottomValue = source[sourceOffset + bottom * sourceStride + left * pixelSize + c] * (1 - across)
                            + source[sourceOffset + bottom * sourceStride + right * pixelSize + c] * across;
                        destination[y * destinationStride + x * pixelSize + c] = (byte)(topValue * (1 - down) + bottomValue * down + 0.5);
                    }
                }
            }
        }
    }
}
