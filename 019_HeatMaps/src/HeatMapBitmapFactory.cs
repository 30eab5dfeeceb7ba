/*
 * Turns a field of activity values into a 32-bit ARGB bitmap by mapping each value through
 * per-channel colour tables, and builds a small legend image from a synthetic left-to-right
 * gradient. Configure or the list constructor set the colour stops and the scale.
 * InitializeColorTables then splits the stops into red, green and blue byte tables and picks the
 * encoder, which Encode uses for every channel of every pixel. RenderHeatMapOfSize reuses
 * RenderHeatMap for its bar, so both share the same threshold, tables and encoder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using HeatMaps.Logic;

public class HeatMapBitmapFactory : IImageEncoder, IHeatMapBitmapFactory
{
    #region Attributes

    /// <summary>
    /// Colour stops, split by InitializeColorTables into the three channel tables at matching
    /// indices.
    /// </summary>
    List<Color> colors; //цвета
    byte[] redChannel;
    byte[] greenChannel;
    byte[] blueChannel;
    Scale scale;
    /// <summary>
    /// InitializeColorTables chooses this from scale, and SetGamma replaces it; every Encode call
    /// goes through it.
    /// </summary>
    IImageEncoder encoder;
    public const double DefaultGamma = 3.9;    // значение гамма-коэффициента
    /// <summary>
    /// Normalized values below this are written as fully transparent pixels; with zero, no
    /// normalized value falls below it.
    /// </summary>
    double activityThreshold;

    #endregion Attributes

    #region Constructors and Destructor
    public HeatMapBitmapFactory(ImageGenerator heatMapColor, bool inscaleType, double inporogAct)
    {
        Configure(heatMapColor, inscaleType, inporogAct);
        InitializeColorTables();
    }

    public HeatMapBitmapFactory(List<Color> inColors, Scale inScale)
    {
        colors = inColors;
        scale = inScale;
        activityThreshold = 0;
        InitializeColorTables();

    }
    #endregion Constructors and Destructor

    #region Methods
    /// <summary>
    /// This has an effect only in logarithmic scale. InitializeColorTables resets the encoder to
    /// DefaultGamma, so a later Configure discards a custom gamma and SetGamma must be called again
    /// afterwards.
    /// </summary>
    public void SetGamma (double gamma)
    {
        if (scale == Scale.Logarithmic)
        {
            encoder = new PowerInterpolator (gamma);
        }
    }

    void InitializeColorTables()
    {
        if (scale == Scale.Linear)
        {
            encoder = new LinearInterpolator ();
        }
        if (scale == Scale.Logarithmic)
        {
            encoder = new PowerInterpolator (DefaultGamma);
        }

        // The three tables always have the colour count, so index i of each holds the components
        // of colors[i].
        int colorCount = colors.Count;
        redChannel = new byte[colorCount];
        greenChannel = new byte[colorCount];
        blueChannel = new byte[colorCount];
        int index = 0;
        foreach (Color c in colors)
        {
            redChannel[index] = c.R;
            greenChannel[index] = c.G;
            blueChannel[index] = c.B;
            index++;
        }
    }

    public void Configure(ImageGenerator generator, bool logarithmic, double threshold)
    {
        activityThreshold = threshold;
        switch (generator)
        {
            case ImageGenerator.BlueGreenYellowRed:
                colors = new List<Color> { Color.Blue, Color.Green, Color.Yellow, Color.Red };
                break;
            case ImageGenerator.BlueRed:
                colors = new List<Color> { Color.Blue, Color.Red };
                break;
            case ImageGenerator.GreyScale:
                colors = new List<Color> { Color.Black, Color.White };
                break;
            // An unlisted generator keeps whatever colours were set before.
            default:
                break;
        }

        scale = logarithmic ? Scale.Logarithmic : Scale.Linear;

        InitializeColorTables();
    }

    public Bitmap RenderHeatMap(MotionActivity<double> activity, double opacity)
    {
        if (activity == null)
        {
            return null;
        }
        // Values are normalized to 0..1 against the field's own range: min 2 and max 12 give Da
        // 10, and a cell of 7 becomes 0.5.
        double maxa = activity.Field.Max();
        double mina = activity.Field.Min();
        double Da = maxa - mina;
        int wa = activity.Width;
        int ha = activity.Height;

        // A field whose range is under 0.001, including a constant one, yields no bitmap, so
        // callers must handle null.
        if (Da < 1E-3)
        {
            return null;
        }
        // #5 начало
        Bitmap bitmap = new Bitmap (wa, ha, PixelFormat.Format32bppArgb);
        Rectangle rect = new Rectangle (0, 0, wa, ha);
        // Pixels are built in a managed buffer and copied in once, instead of being set one at a
        // time.
        BitmapData bitmapData = bitmap.LockBits (rect, ImageLockMode.WriteOnly, bitmap.PixelFormat);
        IntPtr scan0 = bitmapData.Scan0;
        int byteCount = bitmapData.Stride * bitmap.Height;

        // Offsets below are computed from Stride, so each row starts where the locked data says it
        // does.
        System.Diagnostics.Debug.Assert(bitmapData.Stride == wa * 4); //4 bytes per pixel

        byte[] pixels = new byte[byteCount];

        // #5 конец

        // перебор пикселей картинки
        for (int iy = 0; iy < ha; iy++)
        {
            for (int ix = 0; ix < wa; ix++)
            {
                double value = (activity.Field[iy * wa + ix] - mina) / Da;
                // Cells below the threshold get zero in all four bytes and become transparent
                // black.
                if (value < activityThreshold)
                {
                    pixels[iy * bitmapData.Stride + 4 * ix] = 0; // B
                    pixels[iy * bitmapData.Stride + 4 * ix + 1] = 0; // G
                    pixels[iy * bitmapData.Stride + 4 * ix + 2] = 0; // R
                    pixels[iy * bitmapData.Stride + 4 * ix + 3] = 0; // A
                    continue;
                }
                byte channel = Encode(blueChannel, value);
                pixels[iy * bitmapData.Stride + 4 * ix] = channel;
                channel = Encode(greenChannel, value);
                pixels[iy * bitmapData.Stride + 4 * ix + 1] = channel;
                channel = Encode(redChannel, value);
                pixels[iy * bitmapData.Stride + 4 * ix + 2] = channel;
                // Alpha is opacity scaled to a byte: 1 gives 255, and 0.5 gives 127 because the
                // cast truncates.
                pixels[iy * bitmapData.Stride + 4 * ix + 3] = (byte)(opacity * 255);
            }
        }
        // #7 начало
        // скопируем изображение в неуправляемую память и разлочим
        Marshal.Copy(pixels, 0, scan0, byteCount);
        // UnlockBits comes after the copy so the written bytes end up in the bitmap.
        bitmap.UnlockBits (bitmapData);
        return bitmap;
        // #7 конец
    }

    public Bitmap RenderHeatMapOfSize(Size size, double opacity)
    {
        int _wa = size.Width;
        int _ha = size.Height;
        Bitmap legend = new Bitmap(_wa, _ha);
        using (Graphics graphics = Graphics.FromImage(legend))
        using (Font font = new Font("Lucida Console", 12, GraphicsUnit.Pixel))
        {
            // The bar leaves a 10-pixel margin on each side and 40 rows for the caption and
            // labels, so the 150 by 70 legend gives a 130 by 30 bar.
            int barWidth = _wa - 20;
            int barHeight = _ha - 40;
            double[] gradient = new double[barWidth * barHeight];
            for (int iy = 0; iy < barHeight; iy++)
            {
                for (int ix = 0; ix < barWidth; ix++)
                {
                    // Columns run from 0 to (barWidth-1)/barWidth, and RenderHeatMap renormalizes
                    // them, so the leftmost column maps to 0 and the rightmost to exactly 1.
                    gradient[ix + barWidth * iy] = (double)ix / barWidth;
                }
            }

            // Заливка фоном
            graphics.FillRectangle(Brushes.Black, 0, 0, _wa, _ha);

            // Надпись горизонтальная по центру сверху - "Активность, %"
            string caption = Localization.Strings.Plugins.HeatMaps.ActivityPercentage;
            graphics.DrawString(caption, font, Brushes.White, 25, 5);

            // сформируем MotionActivity и вызовем для него функцию RenderHeatMap
            MotionActivity<double> gradientActivity = new MotionActivity<double>()
            {
                Field = gradient,
                Width = barWidth,
                Height = barHeight
            };
            // The threshold applies here too, so when activityThreshold is above zero the low end
            // of the bar is transparent and shows the black background.
            using (Bitmap gradientBitmap = RenderHeatMap(gradientActivity, opacity))
            {
                graphics.DrawImage(gradientBitmap, 10, 20);
            }

            // надпись горизонтально под картинкой, равномерно - "0     25     50    75   100"
            int STEP = barWidth / 4;

            string zeroLabel = "0";
            graphics.DrawString(zeroLabel, font, Brushes.White, 7, 24 + barHeight);
            for (int i = 1; i < 4; i++)
            {
                string label = (100 * i / 4).ToString();
                graphics.DrawString(label, font, Brushes.White, STEP * i, 24 + barHeight);
            }
            graphics.DrawString("100", font, Brushes.White, _wa-30, 25 + barHeight);
        }

        return legend;
    }

    /// <summary>
    /// Maps a normalized value to one channel byte using the table passed in; the result depends on
    /// the encoder chosen for the current scale.
    /// </summary>
    public byte Encode(byte[] inX, double inY)
    {
        return encoder.Encode(inX, inY);
    }

    #endregion Methods
}
