/*
 * Turns a grid of activity values into a coloured, semi-transparent bitmap and draws a labelled
 * colour scale for it. A palette, chosen by scheme or passed in, is split into per-channel byte
 * arrays. A value mapper chosen by the Scale setting maps each activity value to one byte from
 * each array. Configure or a constructor must run first, because RenderMotionActivity and
 * GetColorScheme read those arrays and the mapper. RenderLegend feeds a synthetic left-to-right
 * gradient through the same RenderMotionActivity path, so the scale matches the heat map.
 */
using HeatMaps.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

public class HeatMapColorizer : IByteScaler, IHeatMapRenderer
{
    public List<Color> Colors { get; private set; }

    /// <summary>
    /// Parallel to Colors: index k of each array holds the matching channel of Colors[k], and the
    /// mapper picks one entry per channel.
    /// </summary>
    private byte[] ColorListR;
    private byte[] ColorListG;
    private byte[] ColorListB;

    public Scale ScaleType
    {
        get { return _scale; }
    }

    private Scale _scale;

    private IByteScaler _scaler;

    public const double DefaultScaleFactor = 3.9;
    /// <summary>
    /// Pixels with a value below this limit are written fully transparent.
    /// </summary>
    private double _minActivityLimit;
    private double _opacity;

    public HeatMapColorizer(ImageColorScheme colorScheme, Scale scale, double opacity, double minActivity)
    {
        Configure(colorScheme, scale, opacity, minActivity);
        InitializeScaler();
    }

    /// <summary>
    /// A list given here is used as is. Opacity is set after InitializeScaler, because only the
    /// palette and the mapper depend on the scale.
    /// </summary>
    public HeatMapColorizer(List<Color> colorList, Scale scale)
    {
        Colors = colorList;
        _scale = scale;
        _minActivityLimit = 0.0;

        InitializeScaler();

        _opacity = OpacityMapping.GetOpacity(OpacityTypes.Low);
    }

    /// <summary>
    /// Here all constructors join
    /// </summary>
    private void InitializeScaler()
    {
        if (_scale == Scale.Linear)
        {
            _scaler = new LinearValueMapper();
        }

        if (_scale == Scale.Logarithmic) 
        {
            _scaler = new LogarithmicValueMapper();
        }

        if (_scale == Scale.Exponential)
        {
            _scaler = new PowerValueMapper(10);
        }

        int listCount = Colors.Count;

        ColorListR = new byte[listCount];
        ColorListG = new byte[listCount];
        ColorListB = new byte[listCount];

        int i = 0;

        foreach (var color in Colors)
        {
            ColorListR[i] = color.R;
            ColorListG[i] = color.G;
            ColorListB[i] = color.B;

            ++i;
        }
    }

    public void Configure(ImageColorScheme colorScheme, Scale scale, double opacity, double minActivity = -1)
    {
        // The -1 default acts as a marker for 0.0. For example, -1 becomes 0.0 and 0.25 stays
        // 0.25. Values within 0.001 of -1 are treated the same way.
        _minActivityLimit = Math.Abs(minActivity - -1) < 0.001 ? 0.0 : minActivity;

        switch (colorScheme)
        {
            case ImageColorScheme.BlueGreenYellowRed:
                Colors = new List<Color>
            {
                Color.Blue, 
                Color.Green,
                Color.Yellow,
                Color.Red,
            };
                break;

            case ImageColorScheme.BlueRed:
                Colors = new List<Color>
            {
                Color.Blue, 
                Color.Red,
            };
                break;

            case ImageColorScheme.VioletYellow:
                Colors = new List<Color>
            {
                Color.DarkViolet, 
                Color.Red,
                Color.Yellow,
            };
                break;

            default:
                Colors = new List<Color>
            {
                Color.Blue, 
                Color.Green,
                Color.Yellow,
                Color.Red,
            };
                break;
        }

        _scale = scale;
        _opacity = opacity;

        InitializeScaler();
    }

    /// <summary>
    /// Field is read row by row, with index j*w+i. Max and Min over an empty Field throw. The range
    /// serves only to return null for a flat field when redObjectsOnly is set.
    /// </summary>
    public Bitmap RenderMotionActivity(MotionActivity<double> motionActivity, bool redObjectsOnly)
    {
        if (motionActivity == null)
        {
            return null;
        }

        double maxFieldValue = motionActivity.Field.Max();
        double minFieldValue = motionActivity.Field.Min();
        double range = maxFieldValue - minFieldValue;

        var w = motionActivity.Width;
        var h = motionActivity.Height;

        if ((range < 0.001) && (redObjectsOnly))
        {
            return null;
        }

        Bitmap bm = new Bitmap(w, h, PixelFormat.Format32bppArgb);
        Rectangle rect = new Rectangle(0, 0, w, h);

        // The pixels are built in a managed buffer of Stride*Height bytes, copied into the locked
        // memory in one Marshal.Copy, then unlocked. Rows are addressed by Stride, because Stride
        // can exceed 4*w.
        BitmapData bmp = bm.LockBits(rect, ImageLockMode.WriteOnly, bm.PixelFormat);

        IntPtr ptr = bmp.Scan0;

        int bytes = bmp.Stride * bm.Height;
        byte[] bmpData = new byte[bytes];

        for (int j = 0; j < h; j++)
        {
            for (int i = 0; i < w; i++)
            {
                double val = motionActivity.Field[j * w + i];

                if (val < _minActivityLimit)
                {
                    // Offsets 0 to 3 are blue, green, red and alpha, the byte order of a 32bppArgb
                    // pixel in memory. Zeroing all four makes the pixel transparent.
                    bmpData[j * bmp.Stride + 4 * i + 0] = 0;
                    bmpData[j * bmp.Stride + 4 * i + 1] = 0;
                    bmpData[j * bmp.Stride + 4 * i + 2] = 0;
                    bmpData[j * bmp.Stride + 4 * i + 3] = 0;

                    continue;
                }

                var color = GetColorScheme(ColorListB, val);
                bmpData[j * bmp.Stride + 4 * i + 0] = color;

                color = GetColorScheme(ColorListG, val);
                bmpData[j * bmp.Stride + 4 * i + 1] = color;

                color = GetColorScheme(ColorListR, val);
                bmpData[j * bmp.Stride + 4 * i + 2] = color;
                
                // The same alpha goes on every coloured pixel. For example, opacity 0.5 gives
                // (byte)127.5, which is 127.
                bmpData[j * bmp.Stride + 4 * i + 3] = (byte)(_opacity * 255);
            }
        }

        Marshal.Copy(bmpData, 0, ptr, bytes);
        bm.UnlockBits(bmp);
        return bm;
    }

    /// <summary>
    /// The scale fills the image minus a margin of 20 px across and 40 px down. It is drawn at
    /// offset (10, 20) over a black background, with percentage labels below it.
    /// </summary>
    public Bitmap RenderLegend(Size imageSize, double level)
    {
        const int deltaX = 20;
        const int deltaY = 40;

        int w = imageSize.Width;
        int h = imageSize.Height;
        Bitmap bm = new Bitmap(w, h);

        using (Graphics g = Graphics.FromImage(bm))
        using (Font font = new Font("Lucida Console", 12, GraphicsUnit.Pixel))
        {
            int scaleW = w - deltaX;
            int scaleH = h - deltaY;

            double[] dist = new double[scaleW * scaleH];
            for (int j = 0; j < scaleH; j++)
            {
                for (int i = 0; i < scaleW; i++)
                {
                    // The value depends only on the column: 0 at the left, rising to
                    // (scaleW-1)/scaleW at the right. The colours therefore run along the mapper's
                    // range, and values below the min activity limit stay transparent and show
                    // black.
                    dist[i + scaleW * j] = (double)i / (double)scaleW;
                }
            }

            g.FillRectangle(Brushes.Black, 0, 0, w, h);

            var text = Localization.Strings.Plugins.HeatMaps.ActivityPercentage;
            g.DrawString(text, 
                font, 
                Brushes.White, 25, 5);

            using (Bitmap bmp = RenderMotionActivity(new MotionActivity<double> 
                { Field = dist, Width = scaleW, Height = scaleH }, true))
            {
                g.DrawImage(bmp, deltaX / 2, deltaY / 2);
            }

            const int part = 4;
            // Each quarter gets a label. For example, w=220 gives scaleW=200 and dx=50, so "25",
            // "50" and "75" go at x=50, 100 and 150. The ends are drawn separately at fixed
            // offsets.
            int dx = scaleW / part;

            g.DrawString("0",
                font,
                Brushes.White, 7, (float)(24 + scaleH));
            for (int i = 1; i < part; i++)
            {
                // This is integer division: i=1 gives 100/4 = 25.
                string str = ((int)(100 * i / part)).ToString();
                g.DrawString(str, 
                    font, 
                    Brushes.White, (float)(dx * i), (float)(24 + scaleH));
            }
            
            g.DrawString("100",
                font,
                Brushes.White, (float)(w - 30), (float)(25 + scaleH));
        }

        return bm;
    }

    /// <summary>
    /// Delegates to the mapper chosen in InitializeScaler, which picks one byte from the channel
    /// array for the value.
    /// </summary>
    public byte GetColorScheme(byte[] listColor, double activityValue)
    {
        return _scaler.GetColorScheme(listColor, activityValue);
    }
}
