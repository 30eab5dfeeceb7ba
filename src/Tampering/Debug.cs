/*
 * Provides debug output for the tampering code and two report sinks. BuildNumberedPath makes
 * zero-padded, frame-numbered file names. SaveDebugImages uses those names to write the current
 * frame and the background as 8-bit grayscale PNGs through CreateGrayscaleBitmap, and then logs
 * two pixel ratios. LogGradientMeasures logs gradient arrays. FileReportSink and ConsoleReportSink
 * implement IReportSink: the first appends each message as a line to a file, and the second prints
 * it to the console.
 */
using System;
using System.Linq;
using System.IO;


namespace Tampering
{
    internal class ImageDebugTools
    {
        /// <summary>
        /// Builds basePath followed by the number zero-padded to six digits and the extension, e.g.
        /// 42 gives "000042.png". Negative numbers take the five-zero branch; numbers of 100000 or
        /// more get no padding.
        /// </summary>
        public static string BuildNumberedPath(
            string basePath,
            int number,
            string extension)
        {
            // Every int falls in exactly one of the six disjoint ranges below, so this starting
            // value is always overwritten; e.g. 512 takes the third branch and gives basePath +
            // '000512' + extension.
            string result = basePath;

            if (number < 10) {
                result = basePath + "00000" +
System.Convert.ToString(number) +
                                          extension;
            }

            if ((number > 9) &
                (number < 100)) {
                result =
basePath = basePath + "0000" +
                           System.Convert.ToString(number) +
                           extension;
            }

            if ((number > 99) &
                (number < 1000)) {
                result = basePath + "000" +
System.Convert.ToString(number) +
                                          extension;
            }

            if ((number > 999) &
                (number < 10000)) {
                result = basePath + "00" +
System.Convert.ToString(number) +
                                          extension;
            }

            if ((number > 9999) &
                (number < 100000)) {
                result = basePath + "0" +
System.Convert.ToString(number) +
                                          extension;
            }

            if (number >= 100000) {
                result = basePath + System.Convert.ToString(number) + extension;
            }

            return result;
        }


        /// <summary>
        /// Both PNGs get the same frame number in separate images and background folders so they
        /// pair up; the frame is drawn with the background's size, so both buffers must have the
        /// same dimensions.
        /// </summary>
        public static void SaveDebugImages(
            byte[] image,
            Gardalor.Analysis.BackgroundImage backgroundImage,
            float motionRatio,
            int frameNumber)
        {
            System.Drawing.Bitmap bitmap = CreateGrayscaleBitmap(image, backgroundImage.Background.Size);
            string path = BuildNumberedPath(@"D:\Tampering\Comp results\PluginDebug\images\", frameNumber, ".png");
            // Each bitmap is saved before it is disposed, since CreateGrayscaleBitmap hands
            // ownership of the bitmap to the caller.
            bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            bitmap.Dispose();

            System.Drawing.Bitmap backgroundBitmap = CreateGrayscaleBitmap(backgroundImage.Background.Data, backgroundImage.Background.Size);
            path = BuildNumberedPath(@"D:\Tampering\Comp results\PluginDebug\background\", frameNumber, ".png");
            backgroundBitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            backgroundBitmap.Dispose();

            // The ratio is computed from the background's IsBackground mask and logged under the
            // established-background label, followed by the motion ratio exactly as passed in.
            float backgroundRatio = TamperingDetectorBase.ComputeForegroundRatio(backgroundImage.IsBackground);
            DiagnosticLog.Write("BackgroundEstablishedPixRatio " +
                                                                       System.Convert.ToString(backgroundRatio));
            DiagnosticLog.Write("MotionEstablishedPixRatio " +
System.Convert.ToString(motionRatio));
        }

        /// <summary>
        /// Returns a new bitmap the caller must dispose; through the palette, each pixel value maps
        /// one to one onto a gray level.
        /// </summary>
        private static System.Drawing.Bitmap CreateGrayscaleBitmap(
            byte[] data,
            System.Drawing.Size size)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(size.Width, size.Height,
                System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

            // The Palette getter returns a copy, so the edited palette has to be assigned back
            // below or the bitmap keeps its default colors.
            System.Drawing.Imaging.ColorPalette palette = bitmap.Palette;

            for (int i = 0; i < 256; i++) {
                palette.Entries[i] =
                    System.Drawing.Color.FromArgb(255, i, i, i);
            }

            bitmap.Palette = palette;

            System.Drawing.Rectangle rectangle =
                new System.Drawing.Rectangle(0, 0, size.Width, size.Height);

            System.Drawing.Imaging.BitmapData bitmapData =
                bitmap.LockBits(rectangle, System.Drawing.Imaging.ImageLockMode.WriteOnly,
                    bitmap.PixelFormat);
            IntPtr scan0 = bitmapData.Scan0;
            // GDI+ pads each row to a multiple of four bytes, so data must hold Stride × Height
            // bytes laid out at that stride; e.g. width 640 and height 480 give stride 640 and
            // 307200 bytes, while width 642 gives stride 644.
            int byteCount = bitmapData.Stride * bitmap.Height;
            System.Runtime.InteropServices.Marshal.Copy(data, 0, scan0, byteCount);

            // Unlocking writes the copied pixels back into the bitmap, which must happen before it
            // is saved.
            bitmap.UnlockBits(bitmapData);

            return bitmap;
        }

        /// <summary>
        /// Writes two lines, the current values and then the background values with isTampered
        /// appended after a space, e.g. 'BackgroundGradientMeasure 1.5,2 True'.
        /// </summary>
        public static void LogGradientMeasures(
            float[] currentMeasures,
            float[] backgroundMeasures,
            bool isTampered)
        {
            DiagnosticLog.Write("CurrentGradientMeasure " +
string.Join(",", currentMeasures.Select((System.Func<float, string>)((value)=> value.ToString())).ToArray()));
            DiagnosticLog.Write("BackgroundGradientMeasure " +
                                                                       string.Join(",", backgroundMeasures.Select((System.Func<float, string>)((value)=> value.ToString())).ToArray()) +
                                                                       " " + System.Convert.ToString(isTampered));
        }
    }

    /// <summary>
    /// Sends each report to a file; the path is kept alongside the writer, which holds the file
    /// open for the sink's lifetime.
    /// </summary>
    internal class FileReportSink:
        IReportSink
    {
        private string _path;
        private System.IO.StreamWriter _writer;

        /// <summary>
        /// Opens in append mode, so reports accumulate across runs; the writer flushes after each
        /// write and is never closed here.
        /// </summary>
        public FileReportSink(string path)
        {
            _path = path;
            _writer = new System.IO.StreamWriter(_path, true);
            _writer.AutoFlush = true;
        }

        /// <summary>
        /// Each message is written as its own line at the end of the file.
        /// </summary>
        public void Report(string message)
        {
            _writer.WriteLine(message);
        }
    }


    /// <summary>
    /// Prints each report as one line on standard output, for use wherever an IReportSink is
    /// expected.
    /// </summary>
    internal class ConsoleReportSink:
        IReportSink
    {
        public void Report(string message)
        {
            System.Console.WriteLine(message);
        }
    }
}
