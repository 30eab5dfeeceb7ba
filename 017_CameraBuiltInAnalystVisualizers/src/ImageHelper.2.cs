/*
 * Decodes a byte array of encoded image data into a WPF BitmapImage.
 */
using System.IO;
using System.Windows.Media.Imaging;


internal static class ImageHelper
{
    public static BitmapImage ToBitmapImage(byte[] imageData)
    {
        using (var stream = new MemoryStream(imageData))
        {
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad makes EndInit read the whole stream, so the image still works after the using
            // block disposes the stream.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();

            return bitmapImage;
        }
    }
}
