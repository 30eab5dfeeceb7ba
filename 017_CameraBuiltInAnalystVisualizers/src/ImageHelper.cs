/*
 * Decodes encoded image bytes into a BitmapImage. OnLoad caching reads the whole stream during
 * EndInit, which lets the MemoryStream be disposed when the method returns.
 */
using System.Windows.Media.Imaging;
// ReSharper disable once CheckNamespace
internal static class ImageHelper
{
    public static BitmapImage LoadBitmap(byte[] data)
    {
        using var stream = new System.IO.MemoryStream(data);
        BitmapImage image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        return image;
    }
}
