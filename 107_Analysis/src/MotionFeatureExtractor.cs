/*
 * Gathers per-object colour statistics from a packed 24-bit BGR frame. Each Extract method walks a
 * set of pixel coordinates and keeps those whose hue, and in the two-dimensional variants also
 * brightness or gray level, falls in a histogram bin whose dataUsed label equals colorType. It
 * returns a ClusterStatistics holding the kept coordinates with their mean position and colour.
 * ExtractObjectStatistics starts from a MotionMap object and records claimed pixels in a shared
 * mask, while the other extractors refine an existing ClusterStatistics pixel list. The remaining
 * methods reshape mean colours through HSV or render and dump histogram contents.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis;

public static class MotionFeatureExtractor
{
    /// <summary>
    /// Расчет положения маркера для прямоугольной гистограммы
    /// </summary>

    public static unsafe ClusterStatistics ExtractObjectStatistics(HueHistogram histogram, byte colorType, int W, int H, byte* pRGB, int objectNumber, MotionMap motionMap, byte[] pixelMask, byte pixelDone)
    {
        // Reads the object's coordinate lists from the motion map. The fixed blocks below take the
        // address of element 0, so motionX and motionY must be non-empty or that step throws.
        MotionObject m_obj = motionMap.motionObjects[objectNumber];

        int n, k, x, y;
        byte r, g, b;
        int offset;
        int offset2;
        Color color;
        double hue;

        int N = m_obj.ObjectPixelsCount;
        // Every field is set explicitly so the sums below start at zero; they become means only
        // after the division at the end.
        ClusterStatistics motionMarker = new ClusterStatistics();
        motionMarker.ObjectIndex = objectNumber;
        motionMarker.IsActive = true;
        motionMarker.PixelCount = 0;
        motionMarker.MeanX = 0;
        motionMarker.MeanY = 0;
        motionMarker.MeanRed = 0;
        motionMarker.MeanGreen = 0;
        motionMarker.MeanBlue = 0;
        motionMarker.Mark = 0;
        motionMarker.ClusterId = 0;

        List<int> xList = new List<int>();
        List<int> yList = new List<int>();

        fixed (short* pX = &m_obj.motionX[0])
        fixed (short* pY = &m_obj.motionY[0])
        fixed (byte* pColor = histogram.dataUsed)
        fixed (byte* pMask = pixelMask)
        {
            for (n = 0; n < N; n++)
            {
                x = *(pX + n);
                y = *(pY + n);
                // The frame is row-major with three bytes per pixel and no row padding. For W =
                // 10, x = 5, y = 2, offset2 = 25 indexes the mask and offset = 75 is the first
                // (blue) byte.
                offset2 = y * W + x;
                offset = offset2 * 3;

                // Only pixels whose mask value is still zero are considered. A kept pixel is set
                // to pixelDone below, so a later call sharing the same mask, for example for
                // another colour type, skips it.
                if (pMask[offset2] == 0)
                {
                    b = *(pRGB + offset);
                    g = *(pRGB + offset + 1);
                    r = *(pRGB + offset + 2);

                    color = Color.FromArgb(255, r, g, b);
                    // Color.GetHue gives degrees in [0, 360), which the bin test compares against
                    // multiples of BinWidth.
                    hue = color.GetHue();

                    int index = 0;

                    // Scans every bin, and index always equals k, so dataUsed[k] is the bin's
                    // label. The pixel is kept when that label is colorType and the hue lies in
                    // [k*BinWidth, (k+1)*BinWidth); with BinWidth 30, hue 95 matches only k = 3.
                    for (k = 0; k < histogram.N; k++)
                    {
                        if (*(pColor + index) == colorType && hue >= k * histogram.BinWidth && hue < (k + 1) * histogram.BinWidth)
                        {
                            xList.Add(x);
                            yList.Add(y);

                            motionMarker.MeanX += x;
                            motionMarker.MeanY += y;
                            motionMarker.MeanRed += r;
                            motionMarker.MeanGreen += g;
                            motionMarker.MeanBlue += b;
                            motionMarker.PixelCount++;

                            pMask[offset2] = pixelDone;
                        }

                        index++;
                    }
                }
            }
        }

        // SetPixels receives the kept coordinates. The sums become means only when at least one
        // pixel was kept, so an empty result keeps zero means instead of dividing by zero.
        motionMarker.SetPixels(xList, yList, xList.Count);

        if (motionMarker.PixelCount > 0)
        {
            motionMarker.MeanRed /= motionMarker.PixelCount;
            motionMarker.MeanGreen /= motionMarker.PixelCount;
            motionMarker.MeanBlue /= motionMarker.PixelCount;
            motionMarker.MeanX /= motionMarker.PixelCount;
            motionMarker.MeanY /= motionMarker.PixelCount;
        }

        return motionMarker;
    }

    public static unsafe ClusterStatistics ExtractHueBinStatistics(HueHistogram histogram, byte colorType, int W, int H, byte* pRGB, ClusterStatistics objectMarker, byte pixelDone)
    {
        // Refines an existing marker: as the offset formula y*W+x shows, PixelIndices hold x and
        // PixelOffsets hold y, and only the first PixelCount entries are read.
        int N = objectMarker.PixelCount;
        ClusterStatistics motionMarker = new ClusterStatistics();
        motionMarker.IsActive = true;
        motionMarker.PixelCount = 0;
        motionMarker.MeanX = 0;
        motionMarker.MeanY = 0;
        motionMarker.MeanRed = 0;
        motionMarker.MeanGreen = 0;
        motionMarker.MeanBlue = 0;
        motionMarker.Mark = 0;
        motionMarker.ClusterId = 0;

        List<int> xList = new List<int>();
        List<int> yList = new List<int>();

        fixed (byte* pColor = histogram.dataUsed)
        {
            for (int n = 0; n < N; n++)
            {
                int offset = (objectMarker.PixelOffsets[n] * W + objectMarker.PixelIndices[n]) * 3;

                byte b = pRGB[offset];
                byte g = *(pRGB + offset + 1);
                byte r = *(pRGB + offset + 2);

                double h, s, v;
                // Hue comes from ColorConverter.RgbToHsv rather than Color.GetHue, and only h is
                // tested. No mask is read or written here, so a pixel is counted regardless of
                // earlier claims.
                ColorConverter.RgbToHsv(r, g, b, out h, out s, out v);

                int index = 0;

                for (int k = 0; k < histogram.N; k++)
                {
                    if (*(pColor + index) == colorType && h >= k * histogram.BinWidth && h < (k + 1) * histogram.BinWidth)
                    {
                        xList.Add(objectMarker.PixelIndices[n]);
                        yList.Add(objectMarker.PixelOffsets[n]);

                        motionMarker.MeanX += objectMarker.PixelIndices[n];
                        motionMarker.MeanY += objectMarker.PixelOffsets[n];
                        motionMarker.MeanRed += r;
                        motionMarker.MeanGreen += g;
                        motionMarker.MeanBlue += b;

                        motionMarker.PixelCount++;
                    }
                    index++;
                }
            }
        }

        motionMarker.SetPixels(xList, yList, xList.Count);

        if (motionMarker.PixelCount > 0)
        {
            motionMarker.MeanRed /= motionMarker.PixelCount;
            motionMarker.MeanGreen /= motionMarker.PixelCount;
            motionMarker.MeanBlue /= motionMarker.PixelCount;
            motionMarker.MeanX /= motionMarker.PixelCount;
            motionMarker.MeanY /= motionMarker.PixelCount;
        }

        return motionMarker;
    }

    public static unsafe ClusterStatistics ExtractHueSaturationStatistics(HueSaturationHistogram histogram, byte colorType, int W, int H, byte* pRGB, ClusterStatistics objectMarker, byte pixelDone)
    {
        // Same refinement as ExtractHueBinStatistics, but a kept pixel must match both the hue
        // column and the brightness row of a two-dimensional bin.
        ClusterStatistics motionMarker = new ClusterStatistics();
        motionMarker.IsActive = true;
        motionMarker.PixelCount = 0;
        motionMarker.MeanX = 0;
        motionMarker.MeanY = 0;
        motionMarker.MeanRed = 0;
        motionMarker.MeanGreen = 0;
        motionMarker.MeanBlue = 0;
        motionMarker.Mark = 0;
        motionMarker.ClusterId = 0;

        List<int> xList = new List<int>();
        List<int> yList = new List<int>();

        fixed (byte* pColor = histogram.dataUsed)
        {
            for (int n = 0; n < objectMarker.PixelCount; n++)
            {
                // Coordinates at or beyond W or H are skipped, so the computed offset stays inside
                // the frame.
                if (objectMarker.PixelOffsets[n] < H && objectMarker.PixelIndices[n] < W)
                {
                    int offset = (objectMarker.PixelOffsets[n] * W + objectMarker.PixelIndices[n]) * 3;
                    byte b = pRGB[offset];
                    byte g = *(pRGB + offset + 1);
                    byte r = *(pRGB + offset + 2);

                    Color color = Color.FromArgb(255, r, g, b);
                    double h = color.GetHue();
                    // GetBrightness is the HSL lightness in [0, 1], used as the second histogram
                    // axis.
                    double v = color.GetBrightness();

                    int index = 0;
                    for (int k = 0; k < histogram.N; k++)
                    {
                        if (*(pColor + index) == colorType)
                        {
                            // The flat bin index k splits into a hue column index1 and a
                            // brightness row index2 of a grid h columns wide. With h = 8, k = 19
                            // is row 2, column 3, and that row spans [2*SmoothingScale,
                            // 3*SmoothingScale).
                            int index2 = k / histogram.h;
                            int index1 = k % histogram.h;

                            if (h >= index1 * histogram.BinWidth && h < (index1 + 1) * histogram.BinWidth && v >= index2 * histogram.SmoothingScale && v < (index2 + 1) * histogram.SmoothingScale)
                            {
                                xList.Add(objectMarker.PixelIndices[n]);
                                yList.Add(objectMarker.PixelOffsets[n]);

                                motionMarker.MeanX += objectMarker.PixelIndices[n];
                                motionMarker.MeanY += objectMarker.PixelOffsets[n];
                                motionMarker.MeanRed += r;
                                motionMarker.MeanGreen += g;
                                motionMarker.MeanBlue += b;
                            }
                        }
                        index++;
                    }
                }
            }
        }

        motionMarker.SetPixels(xList, yList, xList.Count);

        if (motionMarker.PixelCount > 0)
        {
            motionMarker.MeanRed /= motionMarker.PixelCount;
            motionMarker.MeanGreen /= motionMarker.PixelCount;
            motionMarker.MeanBlue /= motionMarker.PixelCount;
            motionMarker.MeanX /= motionMarker.PixelCount;
            motionMarker.MeanY /= motionMarker.PixelCount;
        }

        return motionMarker;
    }

    /// <summary>
    /// Расчет положения маркера для круглостолбчатой гистограммы
    /// </summary>
    public static unsafe ClusterStatistics ExtractHueValueStatistics(HueSaturationHistogram histogram, int[] grayscale, byte colorType, int W, int H, byte* pRGB, ClusterStatistics objectMarker, byte pixelDone)
    {
        // Like the hue/brightness extractor, but a pixel's row is chosen by its gray level against
        // the boundaries in the grayscale table.
        ClusterStatistics motionMarker = new ClusterStatistics();
        motionMarker.MeanX = 0;
        motionMarker.MeanY = 0;
        motionMarker.MeanRed = 0;
        motionMarker.MeanGreen = 0;
        motionMarker.MeanBlue = 0;
        motionMarker.IsActive = true;
        motionMarker.PixelCount = 0;
        motionMarker.MeanX = 0;
        motionMarker.MeanY = 0;
        motionMarker.MeanRed = 0;
        motionMarker.MeanGreen = 0;
        motionMarker.MeanBlue = 0;
        motionMarker.Mark = 0;
        motionMarker.ClusterId = 0;

        List<int> xList = new List<int>();
        List<int> yList = new List<int>();

        fixed (byte* pColor = histogram.dataUsed)
        {
            int index = 0;
            // Bins form the outer loop and pixels the inner one, so the pixel list comes out
            // ordered bin by bin and the frame is reread for each selected bin.
            for (int k = 0; k < histogram.N; k++)
            {
                if (*(pColor + index) == colorType)
                {
                    int index2 = k / histogram.h;
                    int index1 = k % histogram.h;

                    for (int n = 0; n < objectMarker.PixelCount; n++)
                    {
                        if (objectMarker.PixelOffsets[n] < H && objectMarker.PixelIndices[n] < W)
                        {
                            int offset = (objectMarker.PixelOffsets[n] * W + objectMarker.PixelIndices[n]) * 3;
                            byte b = pRGB[offset];
                            byte g = *(pRGB + offset + 1);
                            byte r = *(pRGB + offset + 2);

                            double h, s, v;
                            ColorConverter.RgbToHsv(r, g, b, out h, out s, out v);
                            // Only h of the HSV triple is used. The row test uses the gray level
                            // from ComputeGrayLevel (mode 2), and grayscale[index2] and
                            // grayscale[index2 + 1] bound row index2, so the table needs one more
                            // entry than the highest row reached.
                            byte v2 = (byte)ColorConverter.ComputeGrayLevel(r, g, b, 2);

                            if (h >= index1 * histogram.BinWidth && h < (index1 + 1) * histogram.BinWidth && v2 >= grayscale[index2] && v2 < grayscale[index2 + 1])
                            {
                                xList.Add(objectMarker.PixelIndices[n]);
                                yList.Add(objectMarker.PixelOffsets[n]);

                                motionMarker.MeanX += objectMarker.PixelIndices[n];
                                motionMarker.MeanY += objectMarker.PixelOffsets[n];
                                motionMarker.MeanRed += r;
                                motionMarker.MeanGreen += g;
                                motionMarker.MeanBlue += b;
                            }
                        }
                    }
                }
                index++;
            }
        }

        motionMarker.SetPixels(xList, yList, xList.Count);

        if (motionMarker.PixelCount > 0)
        {
            motionMarker.MeanRed = motionMarker.MeanRed / motionMarker.PixelCount;
            motionMarker.MeanGreen = motionMarker.MeanGreen / motionMarker.PixelCount;
            motionMarker.MeanBlue = motionMarker.MeanBlue / motionMarker.PixelCount;
            motionMarker.MeanX = motionMarker.MeanX / motionMarker.PixelCount;
            motionMarker.MeanY = motionMarker.MeanY / motionMarker.PixelCount;
        }

        return motionMarker;
    }

    public static unsafe ClusterStatistics ComputeNormalizedHueValueStatistics(HueSaturationHistogram histogram, int[] grayscale, byte colorType, int W, int H, byte* pRGB, ClusterStatistics motionMarker, byte pixelDone)
    {
        ClusterStatistics motionMarker2 = ExtractHueValueStatistics(histogram, grayscale, colorType, W, H, pRGB, motionMarker, pixelDone);

        double h, s, v;
        // The averaged colour is converted to HSV, saturation is cut by 15%, and value goes
        // through a shifted logistic curve. So v = 0 maps to 0 and v = 1 maps to 1.5*(0.924-0.5),
        // about 0.64, which compresses bright values.
        ColorConverter.RgbToHsv((float)motionMarker2.MeanRed, (float)motionMarker2.MeanGreen, (float)motionMarker2.MeanBlue, out h, out s, out v);

        s *= 0.85;
        v = 1.5 * ((1.0 / (1.0 + Math.Exp(-2.5 * v))) - 0.5);

        if (v > 1.0)
        {
            v = 1.0;
        }

        byte r, g, b;
        ColorConversion.HsvToRgb(h, s, v, out r, out g, out b);

        // Only the mean colour is replaced; coordinates, mean position and the pixel list stay as
        // ExtractHueValueStatistics produced them.
        motionMarker2.MeanRed = r;
        motionMarker2.MeanGreen = g;
        motionMarker2.MeanBlue = b;

        return motionMarker2;
    }

    
    /// <summary>
    /// Расчет положения маркера для полутоновой столбчатой гистограммы
    /// </summary>
    public static unsafe ClusterStatistics ExtractGrayscaleHueStatistics(HueSaturationHistogram histogram, int[] grayscale, byte colorType, int W, int H, byte* pRGB, ClusterStatistics objectMarker, byte pixelDone)
    {
        ClusterStatistics motionMarker = new ClusterStatistics();
        motionMarker.MeanX = 0;
        motionMarker.MeanY = 0;
        motionMarker.IsActive = true;
        motionMarker.PixelCount = 0;
        motionMarker.MeanX = 0;
        motionMarker.MeanY = 0;
        motionMarker.MeanRed = 0;
        motionMarker.MeanGreen = 0;
        motionMarker.MeanBlue = 0;
        motionMarker.Mark = 0;
        motionMarker.ClusterId = 0;

        List<int> xList = new List<int>();
        List<int> yList = new List<int>();
        // Colour sums live in local floats rather than in the marker because the marker later
        // receives a reshaped colour instead of the plain mean.
        float r = 0;
        float g = 0;
        float b = 0;

        fixed (byte* pColor = histogram.dataUsed)
        {
            int index = 0;
            for (int k = 0; k < histogram.N; k++)
            {
                if (*(pColor + index) == colorType)
                {
                    int index2 = k / histogram.h;
                    int index1 = k % histogram.h;

                    for (int n = 0; n < objectMarker.PixelCount; n++)
                    {
                        if (objectMarker.PixelOffsets[n] < H && objectMarker.PixelIndices[n] < W)
                        {
                            int offset = (objectMarker.PixelOffsets[n] * W + objectMarker.PixelIndices[n]) * 3;
                            // gy, gg and gr hold the blue, green and red bytes, in that order in
                            // the BGR layout.
                            byte gy = pRGB[offset];
                            byte gg = *(pRGB + offset + 1);
                            byte gr = *(pRGB + offset + 2);
                            double h, s, v;
                            ColorConverter.RgbToHsv(gr, gg, gy, out h, out s, out v);
                            byte v2 = (byte)ColorConverter.ComputeGrayLevel(gr, gg, gy, 2);

                            if (h >= index1 * histogram.BinWidth && h < (index1 + 1) * histogram.BinWidth && v2 >= grayscale[index2] && v2 < grayscale[index2 + 1])
                            {
                                xList.Add(objectMarker.PixelIndices[n]);
                                yList.Add(objectMarker.PixelOffsets[n]);

                                motionMarker.MeanX += objectMarker.PixelIndices[n];
                                motionMarker.MeanY += objectMarker.PixelOffsets[n];
                                r += gr;
                                g += gg;
                                b += gy;
                            }
                        }
                    }
                }
                index++;
            }
        }

        motionMarker.SetPixels(xList, yList, xList.Count);

        if (motionMarker.PixelCount > 0)
        {
            r = r / motionMarker.PixelCount;
            g = g / motionMarker.PixelCount;
            b = b / motionMarker.PixelCount;

            double h, s, v;
            ColorConverter.RgbToHsv(r, g, b, out h, out s, out v);
            // The sign of green minus red, beyond a dead zone of 10, picks the adjustment.
            // Red-leaning means (diff < -10) get saturation squared and value square-rooted, and
            // green-leaning ones get only the square root. For values in [0, 1] this lowers
            // saturation and lifts brightness; for example, 0.49 becomes 0.7 under the root. Means
            // within 10 of each other pass through unchanged.
            double diff = g - r;
            if (diff < -10.0)
            {
                s = s * s;
                v = Math.Sqrt(v);
            }
            else if (diff > 10.0)
            {
                v = Math.Sqrt(v);
            }
            
            byte __r, __g, __b;
            ColorConversion.HsvToRgb(h, s, v, out __r, out __g, out __b);

            motionMarker.MeanRed = __r;
            motionMarker.MeanGreen = __g;
            motionMarker.MeanBlue = __b;
            // Position is averaged inside the same positive-count check as the colour, so an empty
            // result keeps zero coordinates.
            motionMarker.MeanX = motionMarker.MeanX / motionMarker.PixelCount;
            motionMarker.MeanY = motionMarker.MeanY / motionMarker.PixelCount;
        }

        return motionMarker;
    }

    public static Bitmap CreateDensityImage(HueSaturationHistogram histogram, int cellSize)
    {
        int k, n;
        // The image is h cells wide (hue) and SaturationBins cells tall, with each cell cellSize
        // pixels square; bin k*h+n is drawn at column n, row k.
        Bitmap oImage = new Bitmap(histogram.h * cellSize, histogram.SaturationBins * cellSize);
        Graphics objGraphics = Graphics.FromImage(oImage);
        
        double max = 0;
        for (k = 0; k < histogram.N; k++)
        {
            if (histogram.dataIntegral[k] > max)
            {
                max = histogram.dataIntegral[k];
            }
        }

        // Scales the largest dataIntegral value to 255: with max 40, a bin of 10 becomes gray 63.
        // When every bin is zero the multiplier is zero, so the image is black rather than
        // dividing by zero.
        double multiplier = max > 0 ? 255.0 / max : 0;

        for (k = 0; k < histogram.SaturationBins; k++)
        {
            for (n = 0; n < histogram.h; n++)
            {
                int v = (int)(histogram.dataIntegral[k * histogram.h + n] * multiplier);
                // Each brush is disposed per cell and the Graphics after drawing; the caller owns
                // the returned bitmap.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, v, v, v)))
                {
                    objGraphics.FillRectangle(brush, n * cellSize, k * cellSize, cellSize, cellSize);
                }
            }
        }

        objGraphics.Dispose();
        return oImage;
    }

    public static void WriteDensityGridToFile(HueSaturationHistogram histogram, string fileName)
    {
        // FileMode.Create overwrites any existing file, and closing the writer at the end also
        // closes this stream.
        FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        StreamWriter sw = new StreamWriter(fs);

        for (int k = 0; k < histogram.SaturationBins; k++)
        {
            // Each line is one saturation row of values rounded to whole numbers, each followed by
            // a tab, including the last.
            string row = "";
            for (int n = 0; n < histogram.h; n++)
            {
                row += histogram.dataIntegral[k * histogram.h + n].ToString("0") + "\t";
            }
            sw.WriteLine(row);
        }

        sw.Close();
    }

    public static void WriteBinCountsToFile(HueHistogram histogram, string fileName)
    {
        // FileMode.Create replaces any existing file, and closing the writer at the end also
        // closes this stream.
        FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        StreamWriter sw = new StreamWriter(fs);

        for (int k = 0; k < histogram.N; k++)
        {
            // One line per bin: the bin's dataUsed label, a tab, then its dataIntegral value with
            // two decimals.
            sw.WriteLine(histogram.dataUsed[k] + "\t" + histogram.dataIntegral[k].ToString("0.00"));
        }

        sw.Close();
    }
}
