/*
 * Turns a raw Bgr24 pixel buffer into a System.Drawing Bitmap. It writes the pixels into a 96-DPI
 * WPF WriteableBitmap, encodes that as BMP into a memory stream, and loads the Bitmap from the
 * stream.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media;
using JetBrains.Annotations;
using System.Windows.Media.Imaging;

internal class BitmapConverter : IBitmapConverter
{
    [NotNull]
    public Bitmap ConvertToBitmap(int width, int height, byte[] pixels, int stride)
    {
        var writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
        var rect = new System.Windows.Int32Rect(0, 0, width, height);
        writeableBitmap.WritePixels(rect, pixels, stride, 0);
        var stream = new MemoryStream();
        var encoder = new BmpBitmapEncoder();
        var frame = BitmapFrame.Create(writeableBitmap);
        encoder.Frames.Add(frame);
        encoder.Save(stream);
        // The stream is not disposed here, because a Bitmap built from a stream needs that stream
        // kept open for the Bitmap's lifetime.
        return new Bitmap(stream);
    }
}
