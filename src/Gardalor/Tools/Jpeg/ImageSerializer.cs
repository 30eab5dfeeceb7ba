using System;

namespace Gardalor.Tools.Jpeg
{
    /// <summary>
    /// Puts a 24-bit picture (B, G, R pixels, rows padded to whole 32-bit words, top row first) into the bytes of a
    /// BMP file.
    /// </summary>
    public static class ImageSerializer
    {
        private const int HeadersSize = 54;

        /// <summary>
        /// The bytes array is reused when it has the length needed.
        /// </summary>
        public static void Serialize(byte[] image, int width, int height, ref byte[] bytes)
        {
            var stride = ImageConversion.CalculateStride(width, 24);
            var size = HeadersSize + stride * height;
            if (bytes == null || bytes.Length != size)
                bytes = new byte[size];
            bytes[0] = (byte)'B';
            bytes[1] = (byte)'M';
            Write(bytes, 2, size);
            Write(bytes, 6, 0);
            Write(bytes, 10, HeadersSize);
            Write(bytes, 14, 40);
            Write(bytes, 18, width);
            // A negative height: the rows are stored top row first.
            Write(bytes, 22, -height);
            Write(bytes, 26, 1 | (24 << 16));
            Write(bytes, 30, 0);
            Write(bytes, 34, stride * height);
            Write(bytes, 38, 2835);
            Write(bytes, 42, 2835);
            Write(bytes, 46, 0);
            Write(bytes, 50, 0);
            Buffer.BlockCopy(image, 0, bytes, HeadersSize, stride * height);
        }

        private static void Write(byte[] bytes, int offset, int value)
        {
            BitConverter.GetBytes(value).CopyTo(bytes, offset);
        }
    }
}
