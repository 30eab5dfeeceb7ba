namespace Gardalor.Tools.Jpeg
{
    /// <summary>
    /// Colour conversions of decoded JPEG pictures.
    /// </summary>
    public static class IppColorConverter
    {
        /// <summary>
        /// Planar YUV 4:2:0 (a Y plane of width x height, then U and V planes of half width and half height) to
        /// 24-bit pixels in R, G, B order, rows padded to whole 32-bit words; the JPEG (JFIF) conversion, full range.
        /// </summary>
        public static unsafe void ConvertToRgb(byte* source, int width, int height, byte* destination)
        {
            var stride = ImageConversion.CalculateStride(width, 24);
            var chromaWidth = width / 2;
            var chromaHeight = height / 2;
            var planeU = source + width * height;
            var planeV = planeU + chromaWidth * chromaHeight;
            for (var y = 0; y < height; y++)
            {
                var chromaRow = System.Math.Min(y / 2, chromaHeight - 1) * chromaWidth;
                var pixel = destination + y * stride;
                for (var x = 0; x < width; x++)
                {
                    var chroma = chromaRow + System.Math.Min(x / 2, chromaWidth - 1);
                    double luma = source[y * width + x];
                    double u = planeU[chroma] - 128;
                    double v = planeV[chroma] - 128;
                    pixel[0] = Clamp(luma + 1.402 * v);
                    pixel[1] = Clamp(luma - 0.344136 * u - 0.714136 * v);
                    pixel[2] = Clamp(luma + 1.772 * u);
                    pixel += 3;
                }
            }
        }

        /// <summary>
        /// Swaps the first and third byte of each 24-bit pixel (R, G, B to the B, G, R order of Windows bitmaps);
        /// source and destination may be the same picture.
        /// </summary>
        public static unsafe void ConvertInPlace(byte* source, int sourceStride, int width, int height, byte* destination, int destinationStride)
        {
            for (var y = 0; y < height; y++)
            {
                var from = source + y * sourceStride;
                var to = destination + y * destinationStride;
                for (var x = 0; x < width; x++)
                {
                    var first = from[3 * x];
                    to[3 * x + 1] = from[3 * x + 1];
                    to[3 * x] = from[3 * x + 2];
                    to[3 * x + 2] = first;
                }
            }
        }

        private static byte Clamp(double value)
        {
            return value <= 0 ? (byte)0 : value >= 255 ? (byte)255 : (byte)(value + 0.5);
        }
    }
}
