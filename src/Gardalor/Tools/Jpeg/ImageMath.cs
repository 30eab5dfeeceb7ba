namespace Gardalor.Tools.Jpeg
{
    /// <summary>
    /// Pictures for the JPEG decoders' output and the sizes of their reduced copies.
    /// </summary>
    public static class ImageMath
    {
        public static ScaledImage CreateImage(int width, int height, int bitsPerPixel)
        {
            return new ScaledImage(width, height, bitsPerPixel);
        }

        /// <summary>
        /// A side reduced by the factor, counting a part left over as a whole (as a JPEG's 8x8 blocks count), never
        /// below 1: 641 by 8 gives 81.
        /// </summary>
        public static int ScaleSize(int size, int factor)
        {
            var scaled = (size + factor - 1) / factor;
            return scaled < 1 ? 1 : scaled;
        }
    }
}
