namespace Gardalor.Tools.Jpeg
{
    /// <summary>
    /// A picture's pixels in one array: rows of Stride bytes (each row padded to whole 32-bit words), top row first.
    /// </summary>
    public class ScaledImage
    {
        public ScaledImage(int width, int height, int bitsPerPixel)
        {
            Width = width;
            Height = height;
            BitsPerPixel = bitsPerPixel;
            Stride = ImageConversion.CalculateStride(width, bitsPerPixel);
            Buffer = new byte[Stride * height];
        }

        public int Width { get; }

        public int Height { get; }

        public int BitsPerPixel { get; }

        public int Stride { get; }

        public byte[] Buffer { get; }
    }
}
