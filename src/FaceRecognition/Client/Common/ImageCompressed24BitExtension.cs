/*
 * Converts between WPF bitmap frames and ImageCompressed24Bit by JPEG-encoding at quality 90 and
 * decoding the first JPEG frame back.
 */
using System.IO;
using System.Windows.Media.Imaging;
using FaceRecognition.Common;

namespace FaceRecognition.Client.Common
{
    internal static class ImageCompressed24BitExtension
    {
        public static ImageCompressed24Bit GetCompressedImage(this BitmapFrame bs)
        {
            // JPEG is lossy, so compressing and then decompressing does not give back identical
            // pixels.
            var encoder = new JpegBitmapEncoder
            {
                QualityLevel = 90
            };

            encoder.Frames.Add(bs);

            using (var outStream = new MemoryStream())
            {
                encoder.Save(outStream);

                return new ImageCompressed24Bit
                {
                    Data = outStream.ToArray()
                };
            }
        }

        public static BitmapFrame GetDecompressedImage(this ImageCompressed24Bit image)
        {
            using (var stream = new MemoryStream(image.Data))
            {
                // BitmapCacheOption.OnLoad decodes the pixels right away, so the returned frame
                // stays usable after the using block disposes the stream.
                return new JpegBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            }
        }
    }
}
