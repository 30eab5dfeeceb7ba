/*
 * Adjusts the colours of three-bytes-per-pixel images in place: a hue-preserving saturation boost,
 * a damped white-balance correction toward neutral gray, a gamma curve that maps a chosen level to
 * mid-gray, and a per-channel contrast stretch that also returns an average change. Each method
 * pins the array and writes through pointers straight into the caller's buffer. The saturation and
 * stretch methods step rows by stride. White balance walks width*height*3 bytes and gamma walks
 * the whole array, so neither skips row padding.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Gardalor.Analysis;

public partial class ImageColorProcessor
{
    /// <summary>
    /// Changes only pixels whose channel range exceeds minRange and whose saturation (1 - min/max)
    /// exceeds minSaturation. Each such pixel is split into hue sector and saturation, given more
    /// saturation, and rebuilt with its brightest channel unchanged. Other pixels are written back
    /// as read. b1, b2 and b3 are blue, green and red.
    /// </summary>
    public static void EnhanceSaturation(byte[] pixels, int width, int height, int stride, int minRange, double minSaturation, double strength)
    {
        unsafe
        {
            fixed (byte* pixel = pixels)
            {
                for (int y = 0; y < height; y++)
                {
                    byte* p = pixel + y * stride;
                    for (int x = 0; x < width; x++)
                    {
                        byte b1 = *p;
                        byte b2 = (byte)*(p + 1);
                        byte b3 = (byte)*(p + 2);
                        byte max = Math.Max(Math.Max(b1, b2), b3);
                        byte min = Math.Min(Math.Min(b1, b2), b3);
                        // A black pixel gives 0/0 = NaN here, so the test fails and black pixels
                        // are never changed.
                        if (max - min > minRange && (1-(double)min / max) > minSaturation)
                        {
                            double val;
                            // Hue is measured in sixths of the circle, from 0 to under 6. Example
                            // B50 G100 R200: red is the max and green is not below blue, so val =
                            // 50/150 = 0.333, which gives sector fh 0 and fraction f 0.333.
                            if (max == b3 && b2 >= b1)
                            {
                                val = (double)(b2 - b1) / (max - min);
                            }
                            else if (max == b3 && b2 < b1)
                            {
                                val = (double)(b2 - b1) / (max - min) + 6.0;
                            }
                            else if (max == b2)
                            {
                                val = (double)(b1 - b3) / (max - min) + 2.0;
                            }
                            else
                            {
                                val = (double)(b3 - b2) / (max - min) + 4.0;
                            }
                            int fh = (int)Math.Floor(val);
                            double f = val - fh;
                            fh = fh % 6;
                            double s = 1;
                            if (max == 0)
                            {
                                s = 0;
                            }
                            else
                            {
                                double ss = 0;
                                // The exponent is 1 - strength, floored at 0.2 for strengths above
                                // 0.8. Exponents below 1 raise saturation, and exponents above 1
                                // (negative strength) lower it.
                                if (strength > 0.8)
                                {
                                    ss = 0.2;
                                }
                                else
                                {
                                    ss = 1 - strength;
                                }
                                s = 1 - (double)min / max;
                                // Only the part of saturation above minSaturation is curved, so
                                // minSaturation and 1 map to themselves. Example s 0.75,
                                // minSaturation 0.2, strength 0.5: (0.55/0.8)^0.5 = 0.829, times
                                // 0.8 plus 0.2 gives 0.863.
                                s = minSaturation + Math.Pow((s - minSaturation) / (1 - minSaturation), ss) * (1 - minSaturation);
                            }

                            if (s > 1)
                                s = 1;

                            // HSV-to-RGB conversion with value = max: pp is the lowest channel,
                            // while q falls and t rises across the sector. For the example, pp =
                            // 27 and t = 84, so sector 0 yields R200 G84 B27, the same hue with
                            // higher saturation. The byte casts truncate.
                            byte pp = (byte)(max * (1 - s));
                            byte q = (byte)(max * (1 - f * s));
                            byte t = (byte)(max * (1 - (1 - f) * s));
                            switch (fh)
                            {
                                case 0:
                                    b3 = max;
                                    b2 = t;
                                    b1 = pp;
                                    break;
                                case 1:
                                    b3 = q;
                                    b2 = max;
                                    b1 = pp;
                                    break;
                                case 2:
                                    b3 = pp;
                                    b2 = max;
                                    b1 = t;
                                    break;
                                case 3:
                                    b3 = pp;
                                    b2 = q;
                                    b1 = max;
                                    break;
                                case 4:
                                    b3 = t;
                                    b2 = pp;
                                    b1 = max;
                                    break;
                                default:
                                    b3 = max;
                                    b2 = pp;
                                    b1 = q;
                                    break;
                            }
                        }
                        *p = b1;
                        *(p + 1) = b2;
                        *(p + 2) = b3;
                        p = p + 3;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Compares the colour returned by GetAverageColor with gray (200,200,200) to get per-channel
    /// factors, then damps them. The factors are divided out of every pixel only when all three lie
    /// strictly between 0.8 and 1.2. They are copied to the gains whether applied or not, and the
    /// average colour is returned. Rows are taken as packed, with no padding.
    /// </summary>
    public Color CorrectWhiteBalance(MotionMap motionMap, byte[] pixels, int width, int height,
        ref double redGain, ref double greenGain, ref double blueGain,
        ref double redFactor, ref double greenFactor, ref double blueFactor)
    {
        int l = width * height * 3;

        Color pp = Color.FromArgb(255, 0, 0, 0);
        Color q = Color.FromArgb(255, 200, 200, 200);

        unsafe
        {
            pp = GetAverageColor(pixels, width, height);
            // For a black average the factors keep the values the caller passed in, and those
            // alone decide the range test below.
            if (pp.R != 0 || pp.B != 0 || pp.G != 0)
            {
                // Each factor is the channel divided by the mean of the average's channels.
                // Example: average R120 G100 B80 gives x = 600/300 = 2 and factors 1.2, 1.0 and
                // 0.8.
                double x = (double)(q.R + q.G + q.B) / (pp.R + pp.G + pp.B);
                redFactor = x * pp.R / q.R;
                greenFactor = x * pp.G / q.G;
                blueFactor = x * pp.B / q.B;

                // Keeps 70% of each deviation from 1, so the example becomes 1.14, 1.0 and 0.86
                // and passes. Raw factors outside about 0.714 to 1.286 fail the test.
                redFactor = (redFactor - 1) * 0.7 + 1;
                greenFactor = (greenFactor - 1) * 0.7 + 1;
                blueFactor = (blueFactor - 1) * 0.7 + 1;
            }
            if (redFactor > 0.8 && redFactor < 1.2 && greenFactor > 0.8 && greenFactor < 1.2 && blueFactor > 0.8 && blueFactor < 1.2)
            {
                fixed (byte* pixel = pixels)
                {
                    for (int i = 0; i < l; i += 3)
                    {
                        // Byte 0 is divided by the blue factor and byte 2 by the red one. A factor
                        // below 1 brightens, so only the upper clamp is needed.
                        byte d = pixel[i];
                        byte e = *(pixel + i + 1);
                        byte f = *(pixel + i + 2);
                        double x = d;
                        x = x / blueFactor;
                        if (x > 255) x = 255;
                        d = (byte)x;
                        double y = e;
                        y = y / greenFactor;
                        if (y > 255) y = 255;
                        e = (byte)y;
                        double z = f;
                        z = z / redFactor;
                        if (z > 255) z = 255;
                        f = (byte)z;

                        pixel[i] = d;
                        *(pixel + i + 1) = e;
                        *(pixel + i + 2) = f;
                    }
                }
            }
        }
        redGain = redFactor;
        greenGain = greenFactor;
        blueGain = blueFactor;
        return pp;
    }
    /// <summary>
    /// A level of 0 leaves the pixels untouched. Otherwise every byte outside a trailing partial
    /// triple gets the same curve, so channel order does not matter.
    /// </summary>
    public static void ApplyGammaCorrection(byte[] pixels, byte level)
    {
        int length = pixels.Length;
        if (level == 0)
            return;
        unsafe
        {
            fixed (byte* pixel = pixels)
            {
                double i1 = ((double)level / 255);
                // Solving (level/255)^gamma = 0.5 makes an input equal to level land on mid-gray.
                // Example level 64: gamma is about 0.50, so 64 becomes 127 and 16 becomes 63.
                // Levels above 127 give gamma above 1 and darken the image.
                double gamma = Math.Log(0.5) / Math.Log(i1);
                for (int i = 0; i + 2 < length; i += 3)
                {
                    byte r = *(pixel + i);
                    byte g = *(pixel + i + 1);
                    byte bb = *(pixel + i + 2);
                    double x = r;
                    x = 255 * Math.Pow(x / 255, gamma);
                    if (x < 0)
                        x = 0;
                    else if (x > 255)
                        x = 255;
                    *(pixel + i) = (byte)x;
                    x = g;
                    x = 255 * Math.Pow(x / 255, gamma);
                    if (x < 0)
                        x = 0;
                    else if (x > 255)
                        x = 255;
                    *(pixel + i + 1) = (byte)x;
                    x = bb;
                    x = 255 * Math.Pow(x / 255, gamma);
                    if (x < 0)
                        x = 0;
                    else if (x > 255)
                        x = 255;
                    *(pixel + i + 2) = (byte)x;
                }
            }
        }
    }
    /// <summary>
    /// Stretches each channel so its min maps to 0 and its max to 255, writing the result in place.
    /// It returns the mean of CalculateHSV over each pixel's stretched-minus-original differences,
    /// rounded. Byte 0 is stretched with the red bounds and byte 2 with the blue bounds.
    /// </summary>
    public static int ComputeAverageChannelDelta(int minBlue, int maxBlue, int minGreen, int maxGreen, int minRed, int maxRed, byte[] pixels,
        int width,int height,int stride)
    {
        double d = 0;

        // Example minRed 20, maxRed 220: the scale is 1.275, so 120 maps to 127.5 and is stored as
        // 127. Inputs below 20 clamp to 0 and inputs above 220 clamp to 255.
        double midMax = (double)255 / (maxRed - minRed);
        double midGreen = (double)255 / (maxGreen - minGreen);
        double midBlue = (double)255 / (maxBlue - minBlue);

        unsafe
        {
            fixed (byte* pixel = pixels)
            {
                for (int y = 0;y < height; y++)
                {
                    byte* pix = pixel + y * stride;
                    for (int x = 0; x < width; x++)
                    {
                        byte red = *pix;
                        byte green = *(pix + 1);
                        byte blue = *(pix + 2);
                        double R = midMax * (red - minRed);
                        double G = midGreen * (green - minGreen);
                        double B = midBlue * (blue - minBlue);

                        if (R > 255)
                            R = 255;
                        else if (R < 0)
                            R = 0;

                        if (G > 255)
                            G = 255;
                        else if (G < 0)
                            G = 0;

                        if (B > 255)
                            B = 255;
                        else if (B < 0)
                            B = 0;

                        // The differences use the clamped values before truncation, can be
                        // negative, and are passed blue first.
                        d += ColorConverter.CalculateHSV((int)(B - blue), (int)(G - green), (int)(R - red), 0);

                        *pix = (byte)R;
                        *(pix+1) = (byte)G;
                        *(pix + 2) = (byte)B;
                        pix = pix + 3;
                    }
                }
            }
        }

        // Adding 0.5 before truncating rounds a non-negative mean to the nearest integer.
        d = d / (height * width);
        return (int)(d + 0.5);
    }
}
