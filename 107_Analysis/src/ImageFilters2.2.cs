/*
 * Edge and contrast filters for 24-bit pixel buffers whose rows are stride bytes apart. The edge
 * filters and the hue filter first reduce pixels to brightness with ColorConverter.GetBrightness,
 * and every filter slides a 3x3 or larger window over the image, skipping positions where a mask
 * is zero; the mask is indexed by the window's top-left corner. The Measure and Count methods
 * return a fraction or a count. The other in-place methods fill a zeroed result buffer and copy it
 * over the input, so border, skipped and unwritten pixels end up black, and each Create method
 * runs its filter on a copy, leaving the input unchanged.
 */
using System;
using System.Drawing;


public static class ImageFilters2 {
    /// <summary>
    /// Returns the fraction of 3x3 windows whose Sobel gradient magnitude on brightness exceeds
    /// threshold. The denominator counts every window, including those skipped by the mask, and
    /// mask must be non-null because it is read without a check. Example: 500 strong windows in a
    /// 102x102 image give 500/10000 = 0.05.
    /// </summary>
    public static double MeasureEdgeDensity(byte[] pixels, byte[,] mask, int width, int height, int threshold, int stride) {
        int x, y;
        int count = 0;
        int d, dp, q;
        double[] buf = new double[width * height];
        // Brightness is computed once per pixel into a row-major width*height buffer, so each
        // value serves the nine windows that cover it; the bytes at offsets 2, 1 and 0 of each
        // triple are passed in that order.
        for (y = 0, dp = 0; y < height; y++) {
            for (x = 0, d = dp; x < width; x++, d += 3) {
                buf[y * width + x] = ColorConverter.GetBrightness(pixels[d + 2], pixels[d + 1], pixels[d], 0);
            }
            dp += stride;
        }
        // x and y are the window's top-left corner, so the last two columns and rows never start a
        // window.
        for (y = 0; y < height - 2; y++) {
            for (x = 0; x < width - 2; x++) {
                if (mask[x, y] == 0) {
                    continue;
                }
                double w, u, v;
                u = v = 0;
                for (q = 0; q < 3; q++) {
                    for (d = 0; d < 3; d++) {
                        w = buf[(y + q) * width + (x + d)];
                        // The first kernel index is the column offset and the second the row
                        // offset, so SobelX responds to left-to-right change and SobelY to
                        // top-to-bottom change.
                        u += SobelX[d, q] * w;
                        v += SobelY[d, q] * w;
                    }
                }
                if (Math.Pow(u * u + v * v, 0.5) > threshold) {
                    count++;
                }
            }
        }
        return ((double)count / ((height - 2) * (width - 2)));
    }

    /// <summary>
    /// Replaces the image with a grey Sobel gradient magnitude of brightness, capped at 255. Each
    /// value is stored at the window's top-left pixel rather than its centre. The last two rows and
    /// columns, and masked positions, stay black.
    /// </summary>
    public static void ApplySobelMagnitude(byte[] pixels, byte[,] mask, int width, int height, int threshold, int stride) {
        int x, y;
        int p;
        int d, dp, q;
        double w, u, v;
        double[] buf = new double[width * height];
        byte[] result = new byte[pixels.Length];
        for (y = 0, dp = 0; y < height; y++) {
            for (x = 0, d = dp; x < width; x++, d += 3) {
                buf[y * width + x] = ColorConverter.GetBrightness(pixels[d + 2], pixels[d + 1], pixels[d], 0);
            }
            dp += stride;
        }
        for (y = 0; y < height - 2; y++) {
            // dp follows the byte offset of the window's top-left pixel, which is where the result
            // is written.
            for (x = 0, dp = y * stride; x < width - 2; x++, dp += 3) {
                if (mask != null && mask[x, y] == 0) {
                    continue;
                }
                u = v = 0;
                for (q = 0; q < 3; q++) {
                    for (p = 0; p < 3; p++) {
                        w = buf[(y + q) * width + (x + p)];
                        u += SobelX[p, q] * w;
                        v += SobelY[p, q] * w;
                    }
                }
                w = Math.Min(255, Math.Pow(u * u + v * v, 0.5));
                result[dp + 2] = result[dp + 1] = result[dp] = (byte)w;
            }
        }
        Array.Copy(result, pixels, pixels.Length);
    }

    public static byte[] CreateSobelMagnitudeImage(byte[] pixels, byte[,] mask, int width, int height, int threshold, int stride) {
        byte[] result = new byte[pixels.Length];
        Array.Copy(pixels, result, pixels.Length);
        ApplySobelMagnitude(result, mask, width, height, threshold, stride);
        return result;
    }

    /// <summary>
    /// Computes a grey gradient magnitude with 3, 10, 3 weighted kernels on brightness and writes
    /// it at each window's centre, leaving a one-pixel black border. radius is forced to 1 whatever
    /// is passed, and brightness is recomputed for all nine samples of every window. Each side of
    /// these kernels sums to 16 against 4 for SobelX and SobelY, so magnitudes come out larger and
    /// reach the 255 cap sooner.
    /// </summary>
    static public void ApplySobelOperator(byte[] pixels, int width, int height, int depth, int radius, int stride) {
        radius = 1;
        // Read as [column, row]: d gives left-minus-right change and d2 gives top-minus-bottom
        // change.
        double[,] d = new double[3, 3]{{ 3, 10, 3 }, { 0, 0, 0 }, { -3, -10, -3 }};
        double x, y, buf;
        int t, u, v;
        int dp;
        byte red, green, blue;
        double[,] d2 = new double[3, 3] { { 3, 0, -3 }, { 10, 0, -10 }, { 3, 0, -3 } };
        byte[] result = new byte[pixels.Length];
        // t and u are the centre pixel's row and column, and v is its byte offset, where the
        // output goes.
        for (t = radius, dp = radius * stride; t < height - radius; t++, dp += stride) {
            for (u = radius, v = dp + radius * 3; u < width - radius; u++, v += 3) {
                x = 0;
                y = 0;
                int l, m;
                for (l = -radius, m = (t - radius) * stride; l <= radius; l++, m += stride) {
                    int column, offset;
                    for (column = -radius, offset = m + (u - radius) * 3; column <= radius; column++, offset += 3) {
                        blue = pixels[offset + 2];
                        green = pixels[offset + 1];
                        red = pixels[offset];
                        // The byte at offset 2 is passed first, the same argument order the other
                        // filters use.
                        buf = ColorConverter.GetBrightness(blue, green, red, 0);
                        x += buf * d[column + radius, l + radius];
                        y += buf * d2[column + radius, l + radius];
                    }
                }
                x = Math.Min(255, Math.Pow(x * x + y * y, 0.5));
                result[v + 2] = result[v + 1] = result[v] = (byte)x;
            }
        }
        Array.Copy(result, pixels, pixels.Length);
    }

    /// <summary>
    /// Replaces the image with the absolute Laplacian of brightness, capped at 255 and rounded by
    /// adding 0.5. kernelIndex 0 picks the 4-neighbour kernel and 1 the 8-neighbour kernel. Flat
    /// areas give 0 and sharp brightness changes give high values.
    /// </summary>
    static public void ApplyLaplacian(byte[] pixels, byte[,] mask, int width, int height, int threshold, int kernelIndex, int stride) {
        int cx, cy;
        int ax, ay;
        int dx, dp;
        double x;
        double[] buf = new double[width * height];
        byte[] result = new byte[pixels.Length];
        for (cy = 0, dp = 0; cy < height; cy++) {
            for (cx = 0, dx = dp; cx < width; cx++, dx += 3) {
                buf[cy * width + cx] = ColorConverter.GetBrightness(pixels[dx + 2], pixels[dx + 1], pixels[dx], 0);
            }
            dp += stride;
        }
        // dp and dx start one row and one pixel in, so the result lands on the window centre (cx +
        // 1, cy + 1) while the mask and brightness buffer are read from the top-left corner.
        for (cy = 0, dp = stride; cy < height - 2; cy++, dp += stride) {
            for (cx = 0, dx = dp + 3; cx < width - 2; cx++, dx += 3) {
                if (mask != null && mask[cx, cy] == 0) {
                    continue;
                }
                x = 0;
                for (ay = 0; ay < 3; ay++) {
                    for (ax = 0; ax < 3; ax++) {
                        x += buf[(cy + ay) * width + (cx + ax)] * LaplacianKernels[kernelIndex, ax, ay];
                    }
                }
                x = Math.Min(255, Math.Abs(x)) + 0.5;
                result[dx + 2] = result[dx + 1] = result[dx] = (byte)x;
            }
        }
        Array.Copy(result, pixels, pixels.Length);
    }

    /// <summary>
    /// Horizontal and vertical Sobel kernels, read as [column offset, row offset].
    /// </summary>
    static private double[,] SobelX = new double[3, 3] { { -1, -2, -1 }, { 0, 0, 0 }, { 1, 2, 1 } };
    static private double[,] SobelY = new double[3, 3] { { -1, 0, 1 }, { -2, 0, 2 }, { -1, 0, 1 } };

    /// <summary>
    /// Counts window positions where some pixel in the (2*radius+1)-square neighbourhood lies far
    /// from the centre pixel in RGB, meaning the largest squared distance exceeds threshold
    /// squared. Example: centre (100,100,100) against a neighbour (130,140,100) gives 900 + 1600 =
    /// 2500, which passes threshold 40 (1600). mask is required and is indexed by the window's
    /// top-left corner.
    /// </summary>
    static public int CountContrastingBlocks(byte[] pixels, short[,] mask, int width, int height, int radius, int threshold, int stride) {
        int size = 2 * radius + 1;
        int count = 0;
        int x, y;
        int d, dp, q, z, z2;
        int w;
        // z is the byte offset of the window's top row and z2 the byte offset of its left column
        // within that row.
        for (y = 0, z = 0; y < height - size + 1; y++) {
            for (x = 0, z2 = 0; x < width - size + 1; x++, z2 += 3) {
                if (mask[x, y] == 0) {
                    continue;
                }
                int red, green, blue;
                // radius * (stride + 3) steps radius rows down and radius pixels right, reaching
                // the window centre.
                blue = pixels[z + z2 + radius * (stride + 3) + 2];
                green = pixels[z + z2 + radius * (stride + 3) + 1];
                red = pixels[z + z2 + radius * (stride + 3)];
                int r1, g1, b1;
                double distance;
                // The centre is compared with itself inside the loop, so mx ends at least 0.
                double mx = double.MinValue;
                for (q = 0, dp = z; q < size; q++) {
                    for (d = 0, w = dp + z2; d < size; d++) {
                        b1 = pixels[w + 2];
                        g1 = pixels[w + 1];
                        r1 = pixels[w];
                        distance = ((double)blue - b1) * (blue - b1) + ((double)green - g1) * (green - g1) + ((double)red - r1) * (red - r1);
                        mx = Math.Max(mx, distance);
                        w += 3;
                    }
                    dp += stride;
                }
                if (mx > threshold * threshold) {
                    count++;
                }
            }
            z += stride;
        }
        return count;
    }

    static public byte[] CreateHighContrastImage(byte[] pixels, byte[,] mask, int width, int height, int radius, int threshold, int stride) {
        byte[] result = new byte[pixels.Length];
        Array.Copy(pixels, result, pixels.Length);
        MarkHighContrastBlocks(result, mask, width, height, radius, threshold, stride);
        return result;
    }

    /// <summary>
    /// Writes white at each window centre that passes the same largest-distance test as
    /// CountContrastingBlocks and black where it fails. Unvisited pixels, a border radius pixels
    /// wide, and masked positions stay black. Pixels are read from the unchanged input while
    /// results go to a separate buffer, so earlier decisions never feed into later windows.
    /// </summary>
    static public void MarkHighContrastBlocks(byte[] pixels, byte[,] mask, int width, int height, int radius, int threshold, int stride) {
        int size = 2 * radius + 1;
        int x, y;
        int d, dp, q, z, z2, w;
        byte red, green, blue;
        int r1, g1, b1;
        double distance;
        byte[] result = new byte[pixels.Length];
        for (y = 0, z = 0; y < height - size + 1; y++) {
            for (x = 0, z2 = 0; x < width - size + 1; x++, z2 += 3) {
                if (mask != null && mask[x, y] == 0) {
                    continue;
                }
                int i2 = z + z2 + radius * (stride + 3);
                blue = pixels[i2 + 2];
                green = pixels[i2 + 1];
                red = pixels[i2];
                double mx = double.MinValue;
                for (q = 0, dp = z; q < size; q++) {
                    for (d = 0, w = dp + z2; d < size; d++) {
                        b1 = pixels[w + 2];
                        g1 = pixels[w + 1];
                        r1 = pixels[w];
                        distance = ((double)blue - b1) * (blue - b1) + ((double)green - g1) * (green - g1) + ((double)red - r1) * (red - r1);
                        mx = Math.Max(mx, distance);
                        w += 3;
                    }
                    dp += stride;
                }
                if (mx > threshold * threshold) {
                    blue = red = green = 255;
                }
                else {
                    blue = green = red = 0;
                }
                result[i2 + 2] = blue;
                result[i2 + 1] = green;
                result[i2] = red;
            }
            z += stride;
        }
        Array.Copy(result, pixels, pixels.Length);
    }

    /// <summary>
    /// Keeps the centre pixel of each block where hue and brightness vary little and paints it
    /// white otherwise. Blocks are a twentieth of each image dimension, at least 8 pixels, and one
    /// starts at every pixel, so the work grows with image area times block area. Pixels never
    /// chosen as a centre, including a border about half a block wide, end up black.
    /// </summary>
    public static void SmoothSimilarHueBlocks(byte[] pixels, byte[,] mask, int width, int height, int stride) {
        int blockWidth = width / 20, blockHeight = height / 20;
        if (blockWidth < 8) {
            blockWidth = 8;
        }
        if (blockHeight < 8) {
            blockHeight = 8;
        }
        int x, y, d, dp, dp2, q, z, z2;
        byte red, green, blue;
        double hue, hsl;
        byte[] result = new byte[pixels.Length];
        for (y = 0, dp = 0; y <= height - blockHeight; y++) {
            for (x = 0, z2 = 0; x <= width - blockWidth; x++, z2 += 3) {
                if (mask != null && mask[x, y] == 0) {
                    continue;
                }
                double blue_2 = 0, green_2 = 0, red_2 = 0, hsl_2 = 0;
                for (q = 0, dp2 = dp; q < blockHeight; q++) {
                    for (d = 0, z = dp2 + z2; d < blockWidth; d++) {
                        blue = pixels[z];
                        green = pixels[z + 1];
                        red = pixels[z + 2];
                        hsl = ColorConverter.GetBrightness(red, green, blue, 0);
                        blue_2 += blue;
                        green_2 += green;
                        red_2 += red;
                        hsl_2 += hsl;
                        z += 3;
                    }
                    dp2 += stride;
                }
                blue_2 /= blockWidth * blockHeight;
                green_2 /= blockWidth * blockHeight;
                red_2 /= blockWidth * blockHeight;
                hsl_2 /= blockWidth * blockHeight;
                // The mean hue comes from the averaged colour through Color.GetHue, in degrees
                // from 0 to 360.
                double meanHue = Color.FromArgb((int)red_2, (int)green_2, (int)blue_2).GetHue();
                double sl, sh;
                sl = 0;
                sh = 0;
                for (q = 0, dp2 = dp; q < blockHeight; q++) {
                    for (d = 0, z = dp2 + z2; d < blockWidth; d++) {
                        blue = pixels[z];
                        green = pixels[z + 1];
                        red = pixels[z + 2];
                        hsl = ColorConverter.GetBrightness(red, green, blue, 0);
                        hue = Color.FromArgb((int)red, (int)green, (int)blue).GetHue();
                        // Wraps differences into 180 degrees either way: with a mean hue of 350
                        // and a pixel hue of 10, the hue becomes 370 and counts as 20 degrees off
                        // rather than 340.
                        if (hue - meanHue > 180) {
                            hue -= 360;
                        }
                        else if (meanHue - hue > 180) {
                            hue += 360;
                        }
                        sl += (hsl - hsl_2) * (hsl - hsl_2);
                        sh += (hue - meanHue) * (hue - meanHue);
                        z += 3;
                    }
                    dp2 += stride;
                }
                // sl and sh become the standard deviations of brightness and of hue in degrees.
                sl = Math.Sqrt(sl / (blockWidth * blockHeight));
                sh = Math.Sqrt(sh / (blockWidth * blockHeight));
                z = dp + z2 + blockHeight / 2 * stride + blockWidth / 2 * 3;
                // Hue spread counts three times as much as brightness spread: 5 degrees of hue
                // spread and a brightness spread of 10 give 25, below 30, so the pixel is kept.
                if (sh * 3 + sl < 30) {
                    result[z] = pixels[z];
                    result[z + 1] = pixels[z + 1];
                    result[z + 2] = pixels[z + 2];
                }
                else {
                    result[z] = result[z + 1] = result[z + 2] = 255;
                }
            }
            dp += stride;
        }
        Array.Copy(result, pixels, pixels.Length);
    }

    /// <summary>
    /// Indexed [kernelIndex, column, row]; both kernels are symmetric, so the order of the last two
    /// indices does not change the result.
    /// </summary>
    static private double[,,] LaplacianKernels = new double[,,] {
      {{ 0, 1, 0 }, { 1, -4, 1 }, { 0, 1, 0 }},//4
      {{ 1, 1, 1}, { 1, -8, 1 }, { 1, 1, 1 }}//8
  };
}
