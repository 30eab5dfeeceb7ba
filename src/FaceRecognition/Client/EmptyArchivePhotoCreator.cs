/*
 * Renders a short text centered in a transparent square bitmap and turns the result into the
 * placeholder image used when there is no archive. GetNoArchivePhoto passes the localized
 * no-archive text to RenderTextOntoBitmap, converts the returned GDI+ Bitmap to ImageData and
 * disposes the bitmap. RenderTextOntoBitmap draws with WPF into a DrawingVisual, rasterizes it
 * with RenderTargetBitmap, encodes it as BMP in memory and loads that into a
 * System.Drawing.Bitmap. The square's side follows the item height, and the font size steps down
 * as the height shrinks.
 */
using Gardalor;
using GUISDK.Themes;
using Localization.Strings;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;
using TextAlignment = System.Windows.TextAlignment;

namespace FaceRecognition.Client
{
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;

    internal static class EmptyArchivePhotoCreator
    {
        public static ImageData GetNoArchivePhoto(bool useDarkText, double itemHeight)
        {
            // The caller owns the returned Bitmap; the using block disposes it once ToImageData
            // has run, with default(DateTime) as its time argument.
            using (var bitmap = RenderTextOntoBitmap(FaceRecognitionPlugin.Archive.NoArchive, useDarkText, itemHeight))
                return bitmap.ToImageData(default(DateTime));
        }

        public static Bitmap RenderTextOntoBitmap(string text, bool useDarkText, double itemHeight = 0d)
        {
            var backgroundBrush = new SolidColorBrush(Colors.Transparent);  // цвет фона
            var borderPen = new Pen(new SolidColorBrush(Colors.Transparent), 0.0);   // цвет границ
            Brush textColorBrush = useDarkText ? new SolidColorBrush(Colors.Black) : StyleDictionary.LightBrush;    // цвет текста

            // An itemHeight of zero or below keeps the 65-pixel default; otherwise the height is
            // truncated, so 39.9 becomes 39.
            var heightRounded = 65;
            if (itemHeight > 0d)
            {
                heightRounded = (int)itemHeight;
            }
            var widthRounded = heightRounded;

            // Font steps by the truncated height: under 40 gives 8, 40 to 49 gives 12, 50 to 59
            // gives 14, 60 and up gives 17. For example, a height of 45 gives a 45 by 45 square
            // with 12-point text.
            var fontSize = 17;
            if (heightRounded < 40)
                fontSize = 8;
            else if (heightRounded < 50)
                fontSize = 12;
            else if (heightRounded < 60)
                fontSize = 14;


            var fontFamily = new Typeface("OpenSans");

            // The text wraps to the square's width and is limited to three lines, and
            // Trimming.None adds no ellipsis.
            var formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentUICulture,
                System.Windows.FlowDirection.LeftToRight,
                fontFamily,
                fontSize,
                textColorBrush)
            {
                TextAlignment = System.Windows.TextAlignment.Center,
                MaxTextWidth = widthRounded,
                MaxLineCount = 3,
                Trimming = System.Windows.TextTrimming.None
            };
            var textHeight = formattedText.Height;

            // Centers the text block vertically. If the wrapped text is taller than the square, Y
            // goes negative and the overflow falls outside the bitmap.
            Point location = new Point(0, 0) { Y = ((heightRounded-textHeight) / 2)};

            // формирования объекта на котором отображается эелемент управления и событийные процедуры WPF
            var visual = new DrawingVisual();
            // получения контекста рисования
            var dc = visual.RenderOpen();
            dc.DrawRectangle(backgroundBrush, borderPen, new Rect(0, 0, widthRounded, heightRounded)); // рисует фон и границы
            dc.DrawText(formattedText, location);  // рисует текст

            // завершает формированиe визуальной части элемента управления
            dc.Close();
            // определяет высоту и ширину элемента управления
            var rtb = new RenderTargetBitmap(widthRounded, heightRounded, 96, 96, PixelFormats.Pbgra32);
            // выстраивает заготовку элемента
            rtb.Render(visual);
            using (var memStream = new MemoryStream())
            {
                // отображает в требуемом формате  
                var bmpBitmapEncoder = new BmpBitmapEncoder();
                // The WPF bitmap goes through a BMP stream because System.Drawing.Bitmap cannot
                // take a RenderTargetBitmap directly.
                bmpBitmapEncoder.Frames.Add(BitmapFrame.Create(rtb));
                bmpBitmapEncoder.Save(memStream);
                return new Bitmap(memStream);
            }
        }
    }
}
