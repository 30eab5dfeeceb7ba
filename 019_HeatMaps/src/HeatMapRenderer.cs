using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Common;
using HeatMaps.Logic;
using MacroscopSDK;

/// <summary>
/// Рассчитывает цвет пикселей в зависимости от уровня движения.
/// </summary>
public class HeatMapRenderer : IImageEncoder, IHeatMapRenderer
{
    #region Поля.

    /// <summary>
    /// Набор цветов для генерации палитры.
    /// </summary>
    private List<Color> paletteColors;

    /// <summary>
    /// Набор красных составляющих цветов уровней из палитры.
    /// </summary>
    private byte[] redComponents;

    /// <summary>
    /// Набор зелёных составляющих цветов уровней из палитры.
    /// </summary>
    private byte[] greenComponents;

    /// <summary>
    /// Набор синих составляющих цветов уровней из палитры.
    /// </summary>
    private byte[] blueComponents;

    /// <summary>
    /// Тип шкалы интенсивности.
    /// Определяет, как интенсивность будет влиять на отображение.
    /// </summary>
    private Scale colorScale;
    
    /// <summary>
    /// Интерфейс интенсивности пикселя изображения.
    /// </summary>
    private IImageEncoder pixelMapper;

    /// <summary>
    /// Доля интенсивности, ниже которой пиксели не отображаются.
    /// </summary>
    private double ignoredIntensityThreshold;
    #endregion

    #region Свойства.

    /// <summary>
    /// Параметр логарифмической шкалы по умолчанию.
    /// </summary>
    public const double LogScaleBase = 3.9;    
    #endregion

    #region Методы.

    /// <summary>
    /// Конструктор 1.
    /// </summary>
    /// <param name="imageGenerator">Тип.</param>
    /// <param name="logarithmic">Логарифмический режим работы.</param>
    /// <param name="infoPercentage">Процент интенсивности для игнорируемого диапазона.</param>
    public HeatMapRenderer(ImageGenerator imageGenerator, bool logarithmic, double infoPercentage)
    {
        // Configure already calls RebuildPalette, so the palette is built twice here; the second
        // call only repeats the same work.
        Configure(imageGenerator, logarithmic, infoPercentage);
        RebuildPalette();
    }

    /// <summary>
    /// Конструктор 2.
    /// </summary>
    /// <param name="allColors">Все доступные цвета.</param>
    /// <param name="scale">Тип цветовой шкалы.</param>
    public HeatMapRenderer(List<Color> allColors, Scale scale)
    {
        // The list is kept by reference, not copied. Changes the caller makes to it later show up
        // only after the next RebuildPalette.
        paletteColors = allColors;
        colorScale = scale;
        ignoredIntensityThreshold = 0.0;

        // An empty list gives zero-length component arrays, and Apply then receives empty tables.
        RebuildPalette();
    }

    /// <summary>
    /// Устанавливает параметр логарифмической шкалы.
    /// Действует только в логарифмическом режиме.
    /// </summary>
    /// <param name="linearity">Линейность.</param>
    public void UpdateLogarithmicMapper(double linearity)
    {
        // In linear mode the call is ignored. The next RebuildPalette or Configure also replaces a
        // custom linearity with LogScaleBase.
        if (colorScale == Scale.Logarithmic)
        {
            pixelMapper = new PowerInterpolator(linearity);
        }
    }

    /// <summary>
    /// Устанавливает внутренние переменные.
    /// </summary>
    private void RebuildPalette()
    {
        // Only Linear and Logarithmic set a mapper. Any other Scale keeps the previous mapper, or
        // null if none was set yet.
        if (colorScale == Scale.Linear)
        {
            pixelMapper = new LinearInterpolator();
        }

        if (colorScale == Scale.Logarithmic)
        {
            pixelMapper = new PowerInterpolator(LogScaleBase);
        }

        // The three arrays share one index, so level i of each array comes from paletteColors[i].
        int count = paletteColors.Count;
        redComponents = new byte[count];
        greenComponents = new byte[count];
        blueComponents = new byte[count];
        int index = 0;
        foreach (Color color in paletteColors)
        {
            redComponents[index] = color.R;
            greenComponents[index] = color.G;
            blueComponents[index] = color.B;
            index++;
        }
    }

    /// <summary>
    /// Обновляет состояние генератора интенсивности пикселей.
    /// </summary>
    /// <param name="imageGenerator">Тип генератора.</param>
    /// <param name="logarithmic">Логарифмическая шкала.</param>
    /// <param name="infoPercentage">Процент интенсивности для игнорируемого диапазона.</param>
    public void Configure(ImageGenerator imageGenerator, bool logarithmic, double infoPercentage)
    {
        // This is compared against intensity normalised to 0..1, so it is a fraction, not a
        // percentage. For example, 0.1 hides the lowest tenth of the range.
        ignoredIntensityThreshold = infoPercentage;

        // If imageGenerator matches none of these branches, the previous palette is kept. On the
        // first call it stays null, and RebuildPalette then throws.
        if (imageGenerator == ImageGenerator.BlueGreenYellowRed)
            paletteColors = new List<Color> { Color.Blue, Color.Green, Color.Yellow, Color.Red };

        if (imageGenerator == ImageGenerator.BlueRed)
            paletteColors = new List<Color> { Color.Blue, Color.Red };

        if (imageGenerator == ImageGenerator.GreyScale)
            paletteColors = new List<Color> { Color.Black, Color.White };

        // Set the scale before rebuilding, because RebuildPalette picks the mapper from
        // colorScale.
        colorScale = logarithmic ? Scale.Logarithmic : Scale.Linear;
        RebuildPalette();
    }

    /// <summary>
    /// Генерация битмап изображения тепловой карты.
    /// </summary>
    /// <param name="motionMap">Карта интенсивности движения.</param>
    /// <param name="layerOpacity">Непрозрачность. [0-1].</param>
    /// <returns>Битмап карты движения. Если отрисовать нельзя, то возвращает null.</returns>
    public Bitmap RenderMotionMap(MotionActivity<double> motionMap, double layerOpacity)
    {
        if (motionMap == null)
            return null;

        // Max and Min throw on an empty Field, so a map with no cells fails here instead of
        // returning null.
        double max = motionMap.Field.Max();
        double min = motionMap.Field.Min();
        double range = max - min;

        int width = motionMap.Width;
        int height = motionMap.Height;

        // A flat field cannot be normalised, because it would divide by near zero. For example,
        // all cells equal to 5 give range 0 and no bitmap.
        if (range < 0.001)
            return null;

        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);

        Rectangle rect = new Rectangle(0, 0, width, height);
        BitmapData data = bitmap.LockBits(rect, ImageLockMode.WriteOnly, bitmap.PixelFormat);

        IntPtr scan0 = data.Scan0;

        int length = data.Stride * bitmap.Height;

        // The pixel buffer is filled assuming stride equals width*4. This holds for 32bpp ARGB
        // because each row is already 4-byte aligned.
        System.Diagnostics.Debug.Assert(data.Stride == width * 4);

        byte[] pixels = new byte[length];

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Field is row-major with Width cells per row. For example, with width 100, cell
                // (x=3, y=2) is index 203.
                double intensity = (motionMap.Field[y * width + x] - min) / range;

                // Weak cells get alpha 0 as well as black, so the layer under them shows through
                // completely.
                if (intensity < ignoredIntensityThreshold)
                {
                    // Format32bppArgb stores bytes as B, G, R, A in memory. That is why blue is
                    // written first.
                    pixels[y * data.Stride + 4 * x] = 0;
                    pixels[y * data.Stride + 4 * x + 1] = 0;
                    pixels[y * data.Stride + 4 * x + 2] = 0;
                    pixels[y * data.Stride + 4 * x + 3] = 0;
                    continue;
                }

                byte component = Encode(blueComponents, intensity);
                pixels[y * data.Stride + 4 * x] = component;
                component = Encode(greenComponents, intensity);
                pixels[y * data.Stride + 4 * x + 1] = component;
                component = Encode(redComponents, intensity);
                pixels[y * data.Stride + 4 * x + 2] = component;
                // For example, layerOpacity 0.5 gives 127 because the cast truncates. Values
                // outside 0..1 wrap instead of clamping.
                pixels[y * data.Stride + 4 * x + 3] = (byte)(layerOpacity * 255);
            }
        }

        // The whole image is copied in one call, and UnlockBits must come after it to commit the
        // pixels.
        Marshal.Copy(pixels, 0, scan0, length);

        bitmap.UnlockBits(data);
        return bitmap;
    }

    /// <summary>
    /// Генерация тепловой карты с указанными параметрами размера и непрозрачности.
    /// </summary>
    /// <param name="imageSize">Размер битмапа.</param>
    /// <param name="layerOpacity">Непрозрачность наложения[0-1].</param>
    /// <returns>Битмап изображения.</returns>
    public Bitmap RenderBlankMap(Size imageSize, double layerOpacity)
    {
        int width = imageSize.Width;
        int height = imageSize.Height;
        Bitmap result = new Bitmap(width, height);
        using (Graphics graphics = Graphics.FromImage(result))
        using (Font font = new Font("Lucida Console", 12, GraphicsUnit.Pixel))
        {
            // The gradient leaves a 10 px margin on each side and room for the title above and the
            // labels below. Sizes up to 20x40 give an empty or negative gradient.
            int gradientWidth = width - 20;
            int gradientHeight = height - 40;

            double[] field = new double[gradientWidth * gradientHeight];

            for (int y = 0; y < gradientHeight; y++)
                for (int x=0; x < gradientWidth; x++)
                    field[x + gradientWidth * y] = (double)x / gradientWidth;

            graphics.FillRectangle(Brushes.Black, 0, 0, width, height);

            string title = Localization.Strings.Plugins.HeatMaps.ActivityPercentage;
            graphics.DrawString(title, font, Brushes.White, 25, 5);

            MotionActivity<double> gradient = new MotionActivity<double>() { Field = field, Width = gradientWidth, Height = gradientHeight };
            // RenderMotionMap returns null when the gradient is narrower than 2 px, and DrawImage
            // then throws.
            using (Bitmap gradientBitmap = RenderMotionMap(gradient, layerOpacity))
            {
                graphics.DrawImage(gradientBitmap, 10, 20);
            }

            // Quarter marks are placed at multiples of step. For example, a gradient width of 130
            // gives step 32, so labels sit at x=32, 64 and 96.
            int step = gradientWidth / 4;
            graphics.DrawString("0", font, Brushes.White, 7, 24 + gradientHeight);
            for (int i = 1; i < 4; i++)
            {
                // Integer arithmetic gives 25, 50 and 75.
                string label = (100 * i / 4).ToString();
                graphics.DrawString(label, font, Brushes.White, step * i, 24 + gradientHeight);
            }
            graphics.DrawString("100", font, Brushes.White, width - 30, 25 + gradientHeight);
        }        

        return result;
    }

    /// <summary>
    /// Генерация байта от интенсивности.
    /// </summary>
    /// <param name="bytes">Составляющие цвета уровней палитры.</param>
    /// <param name="intensity">Интенсивность.</param>
    /// <returns>Байт.</returns>
    public byte Encode(byte[] bytes, double intensity)
    {
        return pixelMapper.Encode(bytes, intensity);
    }
    #endregion
}
