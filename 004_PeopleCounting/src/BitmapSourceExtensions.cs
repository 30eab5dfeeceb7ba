/*
 * Converts a WPF BitmapSource to a System.Drawing.Bitmap by encoding it as BMP in memory and
 * decoding it with GDI+. It then copies the result so that it no longer depends on the stream
 * disposed at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

internal static class BitmapSourceExtensions {
    /// <summary>
    ///     Convert BitmapSource to System.Drawing.Bitmap
    /// </summary>
    public static Bitmap ToBitmap(this BitmapSource bitmapSource) {
        BmpBitmapEncoder encoder = new();
        Bitmap bitmap = null;
        Bitmap newBitmap = null;
        using (var outStream = new MemoryStream()) {
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(outStream);
            bitmap = new Bitmap(outStream);
            newBitmap = new Bitmap(bitmap);
            bitmap.Dispose();
        }

        return newBitmap;
    }
}
