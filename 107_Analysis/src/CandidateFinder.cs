/// <summary>
/// Finds pixels where a ClassifierParameters function, comparing the mean colour of a growing
/// square around the pixel with the pixel's own colour, first scores above 20, and returns them as
/// ColorSample records sorted by the radius reached. The buffer is read as three bytes per pixel
/// with rows stride bytes apart, and each pixel's first byte goes to the blue sums. Integral images
/// give each square's sum in four reads, from which the mean colours for every radius are built
/// before the per-pixel search. The two comparers order samples by Index, then Total, then Limit,
/// one in each direction, and FindCandidates sorts with the descending one.
/// </summary>
public static class CandidateFinder
{
    /// <summary>
    /// Larger Index comes first, with ties broken by larger Total and then larger Limit; returns 0
    /// only when all three are equal.
    /// </summary>
    public static int CompareDescending(ColorSample first, ColorSample second)
    {
        if (first.Index > second.Index)
        {
            return -1;
        }
        else if (first.Index < second.Index)
        {
            return 1;
        }
        else if (first.Total > second.Total)
        {
            return -1;
        }
        else if (first.Total < second.Total)
        {
            return 1;
        }
        else if (first.Limit > second.Limit)
        {
            return -1;
        }
        else if (first.Limit < second.Limit)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }
    /// <summary>
    /// Mirror of CompareDescending: smaller Index, then smaller Total, then smaller Limit come
    /// first.
    /// </summary>
    public static int CompareAscending(ColorSample first, ColorSample second)
    {
        if (first.Index < second.Index)
        {
            return -1;
        }
        else if (first.Index > second.Index)
        {
            return 1;
        }
        else if (first.Total < second.Total)
        {
            return -1;
        }
        else if (first.Total > second.Total)
        {
            return 1;
        }
        else if (first.Limit < second.Limit)
        {
            return -1;
        }
        else if (first.Limit > second.Limit)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }
    /// <summary>
    /// Reads an integral image with index -1 on either axis as 0, so squares touching the top or
    /// left edge need no special case.
    /// </summary>
    private static double SumAt(double[,] sum, int x, int y)
    {
        return x < 0 || y < 0 ? 0d : sum[x, y];
    }
    /// <summary>
    /// When width or height is below 3, maxRadius is 0 and no candidate is produced; memory grows
    /// with maxRadius, since each radius adds three width-by-height arrays.
    /// </summary>
    public static System.Collections.Generic.List<ColorSample> FindCandidates(byte[] pixels, int width, int height, int stride)
    {
        System.Collections.Generic.List<ColorSample> candidates = new System.Collections.Generic.List<ColorSample>();

        // Integral images of the three colour channels.
        double[,] blueSum = new double[width, height];
        double[,] greenSum = new double[width, height];
        double[,] redSum = new double[width, height];
        blueSum[0, 0] = pixels[0];
        greenSum[0, 0] = pixels[1];
        redSum[0, 0] = pixels[2];
        // The first row and column are plain running sums; the first row uses x * 3 because its
        // row offset is 0.
        for (int x = 1; x < width; x++)
        {
            int pixel = x * 3;
            blueSum[x, 0] = blueSum[x - 1, 0] + pixels[pixel];
            greenSum[x, 0] = greenSum[x - 1, 0] + pixels[pixel + 1];
            redSum[x, 0] = redSum[x - 1, 0] + pixels[pixel + 2];
        }

        for (int y = 1; y < height; y++)
        {
            int pixel = stride * y;
            blueSum[0, y] = blueSum[0, y - 1] + pixels[pixel];
            greenSum[0, y] = greenSum[0, y - 1] + pixels[pixel + 1];
            redSum[0, y] = redSum[0, y - 1] + pixels[pixel + 2];
        }

        for (int x = 1; x < width; x++)
        {
            for (int y = 1; y < height; y++)
            {
                int pixel = stride * y + 3 * x;
                // The cell above plus the cell to the left, minus their shared overlap, plus this
                // pixel.
                blueSum[x, y] = blueSum[x, y - 1] + blueSum[x - 1, y] - blueSum[x - 1, y - 1] + pixels[pixel];
                greenSum[x, y] = greenSum[x, y - 1] + greenSum[x - 1, y] - greenSum[x - 1, y - 1] + pixels[pixel + 1];
                redSum[x, y] = redSum[x, y - 1] + redSum[x - 1, y] - redSum[x - 1, y - 1] + pixels[pixel + 2];
            }
        }

        // Mean colour of the square around every pixel, for each radius.
        int maxRadius = System.Math.Min((width - 1) / 2, (height - 1) / 2);
        // maxRadius is the largest radius whose square fits in the image (3 for a 7 by 10 image);
        // slot 0 holds the pixels themselves, so the radius-0 mean is the pixel colour.
        double[][,] blueMeans = new double[maxRadius + 1][,];
        double[][,] greenMeans = new double[maxRadius + 1][,];
        double[][,] redMeans = new double[maxRadius + 1][,];
        blueMeans[0] = new double[width, height];
        greenMeans[0] = new double[width, height];
        redMeans[0] = new double[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                int pixel = stride * y + 3 * x;
                blueMeans[0][x, y] = pixels[pixel];
                greenMeans[0][x, y] = pixels[pixel + 1];
                redMeans[0][x, y] = pixels[pixel + 2];
            }
        }

        for (int radius = 1; radius <= maxRadius; radius++)
        {
            blueMeans[radius] = new double[width, height];
            greenMeans[radius] = new double[width, height];
            redMeans[radius] = new double[width, height];
            int side = 2 * radius + 1;
            // The loops start at radius; left and top index one cell before the square and read
            // as 0 when that cell lies outside the image. Border pixels keep a mean of 0 for this radius.
            for (int x = radius; x < width - radius; x++)
            {
                for (int y = radius; y < height - radius; y++)
                {
                    int left = x - radius - 1;
                    int right = x + radius;
                    int top = y - radius - 1;
                    int bottom = y + radius;
                    // Sum over columns left+1 to right and rows top+1 to bottom, divided by side
                    // squared. Example: radius 1 at x = 1, y = 1 gives left = top = -1, so the
                    // result is blueSum[2, 2] over the 3 by 3 corner, divided by 9.
                    blueMeans[radius][x, y] = (blueSum[right, bottom] - SumAt(blueSum, left, bottom) - SumAt(blueSum, right, top) + SumAt(blueSum, left, top)) / side / side;
                    greenMeans[radius][x, y] = (greenSum[right, bottom] - SumAt(greenSum, left, bottom) - SumAt(greenSum, right, top) + SumAt(greenSum, left, top)) / side / side;
                    redMeans[radius][x, y] = (redSum[right, bottom] - SumAt(redSum, left, bottom) - SumAt(redSum, right, top) + SumAt(redSum, left, top)) / side / side;
                }
            }
        }

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Tries radii from 1 upward and stops at the first whose score passes 20; a pixel
                // where no radius passes yields nothing. For border pixels the mean is 0 at radii
                // whose square does not fit.
                for (int radius = 1; radius <= maxRadius; radius++)
                {
                    // The cast to byte drops the fraction; means of byte values stay within 0 to
                    // 255.
                    byte meanBlue = (byte)blueMeans[radius][x, y];
                    byte meanGreen = (byte)greenMeans[radius][x, y];
                    byte meanRed = (byte)redMeans[radius][x, y];
                    byte pixelBlue = (byte)blueMeans[0][x, y];
                    byte pixelGreen = (byte)greenMeans[0][x, y];
                    byte pixelRed = (byte)redMeans[0][x, y];
                    if (ClassifierParameters._9kcBHwG90PcZmk2aR0Bx3lOUTYm(meanBlue, meanGreen, meanRed, pixelBlue, pixelGreen, pixelRed) > 20d)
                    {
                        ColorSample sample = new ColorSample();
                        // The sample keeps the colour and radius one step before the threshold was
                        // crossed, along with x in Total and y in Limit.
                        sample.Blue = (byte)blueMeans[radius - 1][x, y];
                        sample.Green = (byte)greenMeans[radius - 1][x, y];
                        sample.Red = (byte)redMeans[radius - 1][x, y];
                        sample.Total = x;
                        sample.Limit = y;
                        sample.Index = radius - 1;
                        // A crossing at radius 1 gives Index 0, which is dropped, but the break
                        // still ends that pixel's search.
                        if (radius > 1)
                        {
                            candidates.Add(sample);
                        }

                        break;
                    }
                }
            }
        }

        // Largest Index first, then larger x, then larger y.
        candidates.Sort(CompareDescending);
        return candidates;
    }
}
