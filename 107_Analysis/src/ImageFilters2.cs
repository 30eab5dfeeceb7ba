/*
 * Provides edge and local-contrast filters for three-bytes-per-pixel images whose rows are stride
 * bytes apart. The Sobel, edge-density and Laplacian methods first build a width-by-height buffer
 * holding one CalculateHSV value per pixel and convolve 3x3 windows over it. The Scharr filter
 * recomputes that value inside each window, and the block filters compare raw channels or hues
 * within square windows. Each Apply method fills a zeroed output and copies it over the input, so
 * pixels it never writes come out black. The Create methods run an Apply method on a copy and
 * return the copy. Masks are indexed [column, row] at a window's top-left corner.
 */
using System;
using System.Drawing;

public static class ImageFilters2
{
    /// <summary>
    /// Returns the fraction of 3x3 windows whose Sobel gradient magnitude exceeds threshold. Only
    /// windows with a non-zero mask entry are counted, but the divisor is all (height-2)*(width-2)
    /// windows. Example: a 10x10 image with 16 windows above threshold gives 16/64 = 0.25. mask
    /// must not be null.
    /// </summary>
    public static double ComputeEdgeDensity(byte[] pixels, byte[,] mask, int width,int height,int threshold,int stride)
    {
        int err_count = 0;
        int x, y, rx, cx, sqx, siy;
        double val, gx, gy;

        double[] lum = new double[width * height];

        for (y = 0, siy = 0; y < height; y++)
        {
            for (x = 0, sqx = siy; x < width; x++)
            {
                lum[y * width + x] = ColorConverter.CalculateHSV(pixels[sqx + 2], pixels[sqx + 1], pixels[sqx], 0);
                sqx += 3;
            }
            siy += stride;
        }

        for (y = 0; y < height-2; y++)
        {
            for (x = 0; x < width-2; x++)
            {
                if (mask[x, y] != 0)
                {
                    gx = gy = 0;
                    for (cx = 0;cx < 3; cx++)
                    {
                        for (rx = 0; rx < 3;rx++)
                        {
                            val = lum[(y + cx) * width + (x + rx)];
                            gx += SobelKernelX[rx, cx] * val;
                            gy += SobelKernelY[rx, cx] * val;
                        }
                    }

                    if (Math.Pow(gx*gx+gy*gy,0.5)>threshold)
                    {
                        err_count++;
                    }
                }
            }
        }

        return (double)err_count / ((height-2) * (width-2));
    }

    /// <summary>
    /// Replaces each pixel with gray equal to the Sobel magnitude of the 3x3 window whose top-left
    /// corner it is, capped at 255. Edges therefore sit one pixel up and left of their window
    /// centre. The last two rows and columns, masked positions and row padding become 0. A null
    /// mask processes every window.
    /// </summary>
    public static void ApplySobelEdges(byte[] pixels, byte[,] mask, int width, int height, int threshold, int stride)
    {
        int x, rx, cx, by, cl, sqx;
        double val, gx, gy;

        double[] lum = new double[width * height];
        byte[] output = new byte[pixels.Length];

        for (cx = 0, sqx = 0; cx < height; cx++)
        {
            for (x = 0, by = sqx; x < width; x++)
            {
                lum[cx * width + x] = ColorConverter.CalculateHSV(pixels[by + 2], pixels[by + 1], pixels[by], 0);
                by += 3;
            }
            sqx += stride;
        }

        for (cx = 0; cx < height - 2; cx++)
        {
            for (x = 0, by = cx * stride; x < width - 2; x++)
            {
                if (mask == null || mask[x, cx] != 0)
                {
                    gx = gy = 0;
                    for (rx = 0; rx < 3; rx++)
                    {
                        for (cl = 0; cl < 3; cl++)
                        {
                            val = lum[(cx + rx) * width + (x + cl)];
                            gx += SobelKernelX[cl, rx] * val;
                            gy += SobelKernelY[cl, rx] * val;
                        }
                    }
                    // A step of 100 from the left to the right column gives gx = 400, which is
                    // capped at 255.
                    gx = Math.Min(255, Math.Pow(gx * gx + gy * gy, 0.5));

                    output[by + 2] = (byte)gx;
                    output[by + 1] = (byte)gx;
                    output[by] = (byte)gx;
                }
                by += 3;
            }
        }
        Array.Copy(output, pixels, pixels.Length);
    }
    /// <summary>
    /// Runs ApplySobelEdges on a copy, so the caller's pixels stay unchanged.
    /// </summary>
    public static byte[] CreateSobelEdgeImage(byte[] pixels, byte[,] mask, int width, int height, int threshold, int stride)
    {
        byte[] output = new byte[pixels.Length];
        Array.Copy(pixels, output, pixels.Length);

        ApplySobelEdges(output, mask, width, height, threshold, stride);

        return output;
    }

    /// <summary>
    /// Computes a Scharr gradient magnitude from CalculateHSV values recomputed for each window and
    /// writes it as gray at the window centre. The one-pixel border and row padding come out as 0.
    /// Whatever radius is passed, 1 is used.
    /// </summary>
    public static void ApplyScharrFilter(byte[] pixels,int width,int height, int threshold, int radius, int stride)
    {
        radius = 1;
        byte b2, b3;
        int rx, cx, cy, cb;
        double[,] gxArray = new double[,] { { 3, 10, 3 }, { 0, 0, 0 }, { -3, -10, -3 } };
        double[,] gyArray = new double[,] { { 3, 0, -3 }, { 10, 0, -10 }, { 3, 0, -3 } };
        double val, gx, gy;

        byte[] output = new byte[pixels.Length];
        
        for (cx = radius, cy = radius * stride; cx < height - radius; cx++)
        {
            for (rx = radius, cb = cy + radius * 3; rx < width - radius; rx++)
            {
                gx = gy = 0;
                // ky starts at the window's top row and krb at its left pixel. The kernels are
                // indexed [column, row], so gxArray weighs the left column minus the right with
                // weights 3, 10, 3, and gyArray weighs the top row minus the bottom.
                for (int kx = -radius, ky = (cx - radius) * stride; kx <= radius; kx++)
                {
                    for (int kb = -radius, krb = ky + (rx - radius) * 3; kb <= radius; kb++)
                    {
                        b2 = pixels[krb + 2];
                        b3 = pixels[krb + 1];
                        byte r = pixels[krb];
                        val = ColorConverter.CalculateHSV(b2, b3, r, 0);
                        gx += val * gxArray[kb + radius, kx + radius];
                        gy += val * gyArray[kb + radius, kx + radius];
                        krb = krb + 3;
                    }
                    ky = ky + stride;
                }
                gx = Math.Min(255, Math.Pow(gx * gx + gy * gy, 0.5));
                
                output[cb + 2] = output[cb + 1] = output[cb] = (byte)gx;
                cb = cb + 3;
            }
            cy = cy + stride;
        }

        Array.Copy(output, pixels, pixels.Length);
    }
    /// <summary>
    /// Writes the absolute Laplacian response of the CalculateHSV buffer at the window centre,
    /// capped at 255 and rounded, while mask is tested at the window's top-left. kernelIndex 0
    /// selects the 4-neighbour kernel and 1 the 8-neighbour kernel. Any other value throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static void ApplyLaplacianFilter(byte[] pixels, byte[,] mask, int width, int height, int threshold, int kernelIndex, int stride)
    {
        int  x,  rx, cx, by, cl, l;
        double gx;


        double[] sq = new double[width * height];
        byte[] output = new byte[pixels.Length];

        for (cx = 0, l = 0; cx < height; cx++)
        {
            for (x = 0, by = l; x < width; x++)
            {
                sq[cx * width + x] = ColorConverter.CalculateHSV(pixels[by + 2], pixels[by + 1], pixels[by], 0);
                by += 3;
            }
            l += stride;
        }

        cx = 0; 
        // by starts at row 1 and cl at column 1 of that row, which puts each result at its
        // window's centre.
        for (by = stride; cx < height - 2; cx++)
        {
            for (x = 0, cl = by + 3; x < width - 2; x++)
            {
                if (mask == null || mask[x, cx] != 0)
                {
                    gx = 0;
                    for (rx = 0; rx < 3; rx++)
                    {
                        for (int cb = 0; cb < 3; cb++)
                        {
                            gx += sq[(cx + rx) * width + (x + cb)] * LaplacianKernels[kernelIndex, cb, rx];
                        }
                    }

                    // Example with kernel 0: an isolated value of 50 on a 0 background gives -200,
                    // stored as 200, while a flat area gives 0.
                    gx = Math.Min(255, Math.Abs(gx)) + 0.5;

                    output[cl + 2] = output[cl + 1] = output[cl] = (byte)gx;
                }
                cl += 3;
            }
            by += stride;
        }

        Array.Copy(output, pixels, pixels.Length);
    }
    
    /// <summary>
    /// Counts windows of side 2*radius+1 in which some pixel's squared RGB distance to the window
    /// centre exceeds threshold squared. Windows with a zero mask entry are skipped. Here x walks
    /// rows and y walks columns.
    /// </summary>
    public static int CountHighVarianceBlocks(byte[] pixels, short[,] mask,int width,int height,int radius,int threshold, int stride)
    {
        int diamater = 2 * radius + 1;
        int number = 0;
        for (int x = 0; x < height - diamater + 1; x++)
        {
            for (int y = 0; y < width - diamater + 1; y++)
            {
                if (mask[y, x] == 0)
                    continue;
                // sc is the window centre: the top-left offset plus radius rows (stride each) and
                // radius pixels (3 bytes each).
                int sc = x * stride + y*3 + (stride+3)*radius;
                int R = pixels[sc + 2];
                int G = pixels[sc + 1];
                int B = pixels[sc];
                double maximumError=double.MinValue;
                for (int ix = 0; ix < diamater;ix++)
                {
                    for (int iy = 0; iy < diamater;iy++)
                    {
                        int cc = (x + ix) * stride + (y + iy) * 3;
                        int rR = pixels[cc + 2];
                        int rG = pixels[cc + 1];
                        int rB = pixels[cc];

                        // The centre compared with itself gives 0, so the maximum is never
                        // negative. Example radius 1, threshold 10: a neighbour differing by
                        // (6,6,6) gives 108 > 100, so the window counts.
                        double d = (R - rR) * (R - rR) + (G - rG) * (G - rG) + (B - rB) * (B - rB);
                        maximumError = Math.Max(maximumError, d);
                    }
                }

                if (maximumError > threshold*threshold)
                {
                    number++;
                }
            }
        }
        return number;
    }
    /// <summary>
    /// Runs ApplyBlockVarianceFilter on a copy and returns it, leaving the input unchanged.
    /// </summary>
    public static byte[] CreateBlockVarianceImage(byte[] pixels, byte[,] mask, int width, int height, int radius, int threshold,int stride)
    {
        byte[] output = new byte[pixels.Length];
        Array.Copy(pixels, output, pixels.Length);

        ApplyBlockVarianceFilter(output, mask, width, height, radius, threshold, stride);

        return output;
    }
    /// <summary>
    /// Applies the same window test as CountHighVarianceBlocks, but writes the centre white when it
    /// passes and black otherwise. A null mask processes every window, and the radius-wide border
    /// stays black.
    /// </summary>
    public static void ApplyBlockVarianceFilter(byte[] pixels, byte[,] mask, int width, int height, int radius, int threshold, int stride)
    {
        int diamater = 2 * radius + 1;
        byte[] output = new byte[pixels.Length];
        for (int x = 0; x < height - diamater + 1; x++)
        {
            for (int y = 0; y < width - diamater + 1; y++)
            {
                if (mask != null && mask[y, x] == 0)
                    continue;
                int sc = x * stride + y * 3 + (stride + 3) * radius;
                int R = pixels[sc + 2];
                int G = pixels[sc + 1];
                int B = pixels[sc];
                double maximumError = double.MinValue;
                for (int ix = 0; ix < diamater; ix++)
                {
                    for (int iy = 0; iy < diamater; iy++)
                    {
                        int cc = (x + ix) * stride + (y + iy) * 3;
                        int rR = pixels[cc + 2];
                        int rG = pixels[cc + 1];
                        int rB = pixels[cc];

                        double d = (R - rR) * (R - rR) + (G - rG) * (G - rG) + (B - rB) * (B - rB);
                        maximumError = Math.Max(maximumError, d);
                    }
                }

                if (maximumError > threshold * threshold)
                {
                    R = 255;
                    G = 255;
                    B = 255;
                }
                else
                {
                    int l = 0;
                    B = (byte)l;
                    G = (byte)l;
                    R = (byte)l;
                }
                output[sc + 2] = (byte)R;
                output[sc+1] = (byte)G;
                output[sc] = (byte)B;
            }
        }
        Array.Copy(output, pixels, pixels.Length);
    }
    /// <summary>
    /// Slides a block one pixel at a time and keeps the block's centre pixel only where the block
    /// is uniform. The test is: the RMS hue deviation from the hue of the block's mean colour,
    /// times 3, plus the spread of CalculateHSV values, must be below 30. Otherwise the centre
    /// becomes white. Right and bottom borders and masked positions stay black.
    /// </summary>
    public static void ApplyBlockHueSimilarityFilter(byte[] pixels, byte[,] mask, int width, int height, int stride)
    {
        // The block side is a twentieth of each dimension, at least 8. Width 640 gives 32, and
        // width 100 gives 8.
        int di = width / 20;
        if (di < 8) 
            di = 8;

        int dj = height / 20;
        if (dj < 8)
            dj = 8;

        int x, cr, j, jj, y, ii,index;
        byte r1, g1, b1;
        double dHSV, dH;
        var outInt = new byte[pixels.Length];

        for (x = 0, y = 0; x <= height - dj; x++)
        {
            for (cr = 0, ii = 0; cr <= width - di; cr++)
            {
                if (mask == null || mask[cr,x] != 0)
                {
                    double i_rm = 0;
                    double i_gm = 0;
                    double i_bm = 0;
                    double i_hm = 0;
                    for (j = 0, jj = y; j < dj; j++)
                    {
                        for (int i = 0, iii = jj + ii; i < di; i++)
                        {
                            b1 = pixels[iii + 2];
                            g1 = pixels[iii + 1];
                            r1 = pixels[iii];
                            dH = ColorConverter.CalculateHSV(b1, g1, r1, 0);

                            i_rm += r1;
                            i_gm += g1;
                            i_bm += b1;
                            i_hm += dH;

                            iii += 3;
                        }
                        jj += stride;
                    }
                    i_rm /= di * dj;
                    i_gm /= di * dj;
                    i_bm /= di * dj;
                    i_hm /= di * dj;

                    // The mean of byte 2 becomes red and the mean of byte 0 becomes blue, so hue
                    // is read from blue-green-red storage.
                    Color avg = Color.FromArgb((int)i_bm, (int)i_gm, (int)i_rm);
                    var avg_hue = avg.GetHue();

                    double hd = 0;
                    double sd = 0;

                    for (j = 0, jj = y; j < dj; j++)
                    {
                        for (int i = 0, iii = jj + ii; i < di; i++)
                        {
                            r1 = pixels[iii];
                            g1 = pixels[iii + 1];
                            b1 = pixels[iii + 2];
                            dHSV = ColorConverter.CalculateHSV(b1, g1, r1, 0);

                            var hsv = Color.FromArgb(b1, g1, r1);
                            dH = hsv.GetHue();
                            // Hue differences are taken the short way round: an average of 350 and
                            // a pixel of 10 gives 370, a difference of 20 rather than 340.
                            if (dH - avg_hue > 180)
                                dH = dH - 360;
                            else if (avg_hue - dH > 180)
                                dH = dH + 360;

                            hd += (dHSV - i_hm) * (dHSV - i_hm);
                            sd += (dH - avg_hue) * (dH - avg_hue);

                            iii += 3;
                        }
                        jj += stride;
                    }

                    hd = Math.Sqrt(hd / (di * dj));
                    sd = Math.Sqrt(sd / (di * dj));

                    // The centre lies half the block height in rows and half its width in pixels
                    // from the top-left. With even block sizes it falls just below and right of
                    // the exact middle.
                    index = y + ii + dj/2 * stride + di/2 * 3;
                    // Example: a hue spread of 5 degrees and a CalculateHSV spread of 10 give 25,
                    // so the original pixel is kept.
                    if (sd*3 + hd < 30)
                    {
                            outInt[index] = pixels[index];
                            outInt[index + 1] = pixels[index + 1];
                            outInt[index + 2] = pixels[index + 2];
                    }
                    else
                    {
                        outInt[index] = (outInt[index + 1] = outInt[index + 2] = 255);
                    }
                }
                ii += 3;
            }
            y += stride;
        }
        Array.Copy(outInt, pixels, pixels.Length);
    }



    /// <summary>
    /// Indexed [column, row], this kernel weighs the right column minus the left with 1, 2, 1.
    /// </summary>
    private static double[,] SobelKernelX = new double[,] {
        {-1.0, -2.0, -1.0},
        {0.0, 0.0, 0.0},
        {+1.0, +2.0, +1.0}
    };
    /// <summary>
    /// Indexed [column, row], this kernel weighs the bottom row minus the top with 1, 2, 1.
    /// </summary>
    private static double[,] SobelKernelY = new double[,]{
            {-1.0, 0.0, +1.0},
            {-2.0, 0.0, +2.0},
            {-1.0, 0.0, +1.0}
    };
    /// <summary>
    /// The first index is kernelIndex: 0 is the 4-neighbour Laplacian and 1 the 8-neighbour one.
    /// Both kernels are symmetric, so the index order used by ApplyLaplacianFilter does not change
    /// the result.
    /// </summary>
    private static double[,,] LaplacianKernels = new double[,,] {{{ 0, 1, 0},
                                                                                {1,-4, 1},
                                                                                {0, 1, 0}},
                                                                               {{1,1,1},
                                                                                {1,-8, 1},
                                                                                {1,1,1}}};
}
