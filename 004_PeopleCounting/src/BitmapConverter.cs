/*
 * Converts images between WPF bitmap types and System.Drawing bitmaps by round-tripping them
 * through encoded in-memory streams, renders a WPF element to a bitmap, and joins images top to
 * bottom. The methods share no state and each returns a new image; only RenderToBitmap changes its
 * argument, and it restores it before returning.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PeopleCounting.Client.GUI;
using Size = System.Windows.Size;

public static class ReportBitmapConverter {
    /// <summary>
    ///     Конвертирует UIElement в RenderTargetBitmap.
    /// </summary>
    /// <param name="visual">Объект типа UIElement.</param>
    /// <param name="size">Размер генерируемого Bitmap-а.</param>
    public static RenderTargetBitmap RenderToBitmap(FrameworkElement visual, Size size) {
        // The layout transform and the margin would shift or scale the element within the bitmap,
        // so both are changed here and restored after rendering.
        Transform originalTransform = visual.LayoutTransform;
        visual.LayoutTransform = null;
        Thickness originalMargin = visual.Margin;
        // Left and top become zero while the horizontal and vertical differences are kept: a
        // margin of (10, 5, 20, 15) becomes (0, 0, 10, 10).
        visual.Margin = new Thickness(0, 0, originalMargin.Right - originalMargin.Left,
            originalMargin.Bottom - originalMargin.Top);
        visual.Measure(size);
        visual.Arrange(new Rect(size));
        RenderTargetBitmap bmp = new((int)size.Width, (int)size.Height, 96d, 96d, PixelFormats.Pbgra32);
        bmp.Render(visual);
        visual.LayoutTransform = originalTransform;
        visual.Margin = originalMargin;
        return bmp;
    }


    public static BitmapImage ToJpegBitmapImage(BitmapSource bitmap) {
        JpegBitmapEncoder encoder = new();
        MemoryStream outStream = new();
        BitmapImage bitmapImage = new();

        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        encoder.Save(outStream);

        bitmapImage.BeginInit();
        // The image reads from its own copy of the encoded bytes, so closing outStream below does
        // not take its data away.
        bitmapImage.StreamSource = new MemoryStream(outStream.ToArray());
        bitmapImage.EndInit();

        outStream.Close();

        return bitmapImage;
    }


    public static Bitmap BitmapImageToGdiBitmap(BitmapImage bitmapImage) {
        using var outStream = new MemoryStream();
        BitmapEncoder encoder = new BmpBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
        encoder.Save(outStream);
        // A GDI+ bitmap made from a stream needs that stream while it lives; copying it into a new
        // Bitmap lets both the stream and the temporary be disposed.
        using var bitmap = new Bitmap(outStream);
        return new Bitmap(bitmap);
    }

    public static BitmapImage GdiBitmapToBitmapImage(Bitmap bitmap) {
        using var memory = new MemoryStream();
        bitmap.Save(memory, ImageFormat.Png);
        // Saving leaves the position at the end, so rewinding lets the decoder read the PNG from
        // its start.
        memory.Position = 0;
        BitmapImage bitmapImage = new();
        bitmapImage.BeginInit();
        // OnLoad decodes everything during EndInit, so the image stays usable after the using
        // block disposes the stream.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.StreamSource = memory;
        bitmapImage.EndInit();
        return bitmapImage;
    }

    public static WriteableBitmap StackVertically(BitmapImage firstImg, BitmapImage secondImg) {
        WriteableBitmap targetBitmap = new(firstImg);
        WriteableBitmap sourceBitmap2 = new(secondImg);
        var w = targetBitmap.PixelWidth;
        var h = targetBitmap.PixelHeight;
        var stride = targetBitmap.BackBufferStride;
        // The buffer holds one int per pixel, and both copies use the first image's stride. The
        // images should therefore share width, height and a 32-bit format. The second image lands
        // after the first image's w * h pixels.
        var allPixels = new int[w * h * 2];

        targetBitmap.CopyPixels(allPixels, stride, 0);
        sourceBitmap2.CopyPixels(allPixels, stride, w * h);

        WriteableBitmap dest = new(w, h * 2, targetBitmap.DpiX, targetBitmap.DpiY, targetBitmap.Format,
            targetBitmap.Palette);
        dest.WritePixels(new Int32Rect(0, 0, w, h * 2), allPixels, stride, 0);

        return dest;
    }

    public static WriteableBitmap StackVertically(BitmapImage firstImg, BitmapImage secondImg,
        BitmapImage thirdImg) {
        WriteableBitmap targetBitmap = new(firstImg);
        WriteableBitmap sourceBitmap2 = new(secondImg);
        WriteableBitmap sourceBitmap3 = new(thirdImg);

        var w = targetBitmap.PixelWidth;
        var h0 = targetBitmap.PixelHeight;
        var h1 = sourceBitmap2.PixelHeight;
        var h3 = sourceBitmap3.PixelHeight;
        var stride = targetBitmap.BackBufferStride;
        var allPixels = new int[w * (h0 + h1 + h3)];

        targetBitmap.CopyPixels(allPixels, stride, 0);
        sourceBitmap2.CopyPixels(allPixels, stride, w * h0);
        sourceBitmap3.CopyPixels(allPixels, stride, w * (h0 + h1));

        WriteableBitmap dest = new(w, h0 + h1 + h3, targetBitmap.DpiX, targetBitmap.DpiY, targetBitmap.Format,
            targetBitmap.Palette);
        dest.WritePixels(new Int32Rect(0, 0, w, h0 + h1 + h3), allPixels, stride, 0);

        return dest;
    }
}
