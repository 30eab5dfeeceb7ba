/*
 * Scores windows with a cascade of rectangle features over summed-area tables. ProcessRegion
 * records the frame, sizes a buffer of nine integral planes of (width+1) by (height+1) cells, and
 * has the classifier fill them for the chosen region. InitializeRegion then stores each
 * rectangle's right edge and plane-relative row offsets into the feature arrays, and
 * CalculateRegionScore reads those cached offsets at every window position. The buffer, dimensions
 * and region are shared instance state, so each call works on whatever the last ProcessRegion set
 * up.
 */
using System;
using System.Drawing;

public class CascadeDetector : IFrameRegionProcessor
{
    private byte[] imageBytes;
    /// <summary>
    /// Nine consecutive planes of integralWidth*integralHeight ints: planes 0 to 7 are addressed
    /// through each rectangle's plane index, and plane 8, at lastPlaneOffset, supplies the
    /// normalizer.
    /// </summary>
    private int[] integralData;
    private int frameWidth;
    private int frameHeight;
    /// <summary>
    /// The integral dimensions only grow, so a smaller frame reuses the larger layout.
    /// </summary>
    private int integralWidth;
    private int integralHeight;
    private int regionX;
    private int regionY;
    private int regionWidth;
    private int regionHeight;
    private int stride;
    private int lastPlaneOffset;
    private DisposableClassifier classifier;
    /// <summary>
    /// Starts at -1 so that the first frame of nonzero size always allocates.
    /// </summary>
    private int allocatedSize;

    public byte[] GetImageBytes()
    {
        return imageBytes;
    }
    public int GetIntegralWidth()
    {
        return integralWidth;
    }
    public int GetIntegralHeight()
    {
        return integralHeight;
    }
    public void ProcessRegion(byte[] image, int width, int height, int imageStride, IRegionCollection regions, Rectangle region)
    {
        // The region collection must be the classifier that builds the integral images; any other
        // implementation makes this cast throw InvalidCastException.
        classifier = (DisposableClassifier)regions;
        if (!classifier.IsLoaded)
        {
            throw new InvalidOperationException();
        }
        imageBytes = image;
        if (frameWidth != width || frameHeight != height)
        {
            frameWidth = width;
            frameHeight = height;
            if (frameWidth + 1 > integralWidth)
            {
                integralWidth = frameWidth + 1;
            }
            if (frameHeight + 1 > integralHeight)
            {
                integralHeight = frameHeight + 1;
            }
            // Nine planes are needed; the array is replaced only when more cells are required, so
            // shrinking frames keep the larger buffer.
            int size = 9 * integralWidth * integralHeight;
            if (size > allocatedSize)
            {
                integralData = new int[size];
                allocatedSize = size;
            }
            // Start of the ninth plane (index 8), which CalculateRegionScore reads for the
            // normalizer.
            lastPlaneOffset = integralWidth * integralHeight * 8;
        }
        // An empty rectangle means the whole frame.
        if (region == Rectangle.Empty)
        {
            regionX = 0;
            regionY = 0;
            regionWidth = width;
            regionHeight = height;
        }
        else
        {
            regionX = region.X;
            regionY = region.Y;
            regionWidth = region.Width;
            regionHeight = region.Height;
        }
        stride = imageStride;
        ComputeIntegralImages();
    }

    private unsafe void ComputeIntegralImages()
    {
        fixed (byte* imagePtr = imageBytes)
        {
            // The image is read at three bytes per pixel, so the source starts regionY rows and
            // regionX*3 bytes in; the target starts at the matching cell of the first integral
            // plane.
            byte* source = imagePtr + regionY * stride + regionX * 3;
            fixed (int* integralPtr = integralData)
            {
                int* target = integralPtr + regionY * integralWidth + regionX;
                // The last two arguments are the plane size in cells and integralWidth*4, which is
                // the byte length of one integral row.
                classifier.BuildIntegralImages(frameWidth, frameHeight, stride, source, regionWidth, regionHeight, target, integralWidth * integralHeight, integralWidth * 4);
            }
        }
    }

    /// <summary>
    /// Calls are removed from builds without the DEBUG symbol. Each cell's recovered value
    /// (bottom-right plus top-left minus the other two corners) must lie in 0..255 for planes 0 to
    /// 7 and in 0..2047 for plane 8. The scan starts one row and column inside the region so that
    /// the previous row and column exist.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public void ValidateIntegralImage()
    {
        int planeSize = integralWidth * integralHeight;
        int plane = 0;
        for (; plane < 8; plane++)
        {
            for (int row = regionY + 1; row < regionY + regionHeight; row++)
            {
                for (int column = regionX + 1; column < regionX + regionWidth; column++)
                {
                    int planeOffset = planeSize * plane;
                    int rowOffset = row * integralWidth;
                    int value = integralData[planeOffset + rowOffset + column] + integralData[planeOffset + rowOffset - integralWidth + (column - 1)] - integralData[planeOffset + rowOffset - integralWidth + column] - integralData[planeOffset + rowOffset + (column - 1)];
                    if (value < 0 || value >= 256)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
        plane = 8;
        for (int row = regionY + 1; row < regionY + regionHeight; row++)
        {
            for (int column = regionX + 1; column < regionX + regionWidth; column++)
            {
                int value = integralData[planeSize * plane + row * integralWidth + column] + integralData[planeSize * plane + (row - 1) * integralWidth + (column - 1)] - integralData[planeSize * plane + (row - 1) * integralWidth + column] - integralData[planeSize * plane + row * integralWidth + (column - 1)];
                if (value < 0 || value >= 2048)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when every rectangle of every feature fits inside the frame and its square
    /// in the mask, read at frameWidth bytes per row, has at least one nonzero byte. It stops at
    /// the first failure and returns true for a cascade with no features.
    /// </summary>
    public bool TryValidateRegion(byte[] mask, ClassifierCascade cascade)
    {
        bool valid = true;
        int featureIndex = 0;
        while (valid && featureIndex < cascade.Features.Count)
        {
            int[] feature = cascade.Features[featureIndex];
            featureIndex++;
            int size = feature[0];
            int offset = 0;
            int limit = feature.Length - 4;
            while (valid && offset < limit)
            {
                // The test uses strict less-than, so a square ending exactly on the last row or
                // column is rejected.
                if (feature[offset + 5] + size < frameHeight && feature[offset + 4] + size < frameWidth)
                {
                    // Cleared so that the scan below ends as soon as one nonzero mask byte is
                    // found.
                    valid = false;
                    int index = feature[offset + 5] * frameWidth + feature[offset + 4];
                    int row = 0;
                    while (!valid && row < size)
                    {
                        for (int column = 0; !valid && column < size; column++)
                        {
                            valid = mask[index] > 0;
                            index++;
                        }
                        row++;
                        // Moves from past the square's right edge to its left edge on the next
                        // mask row.
                        index += frameWidth - size;
                    }
                    offset += 7;
                }
                else
                {
                    valid = false;
                }
            }
        }
        return valid;
    }

    /// <summary>
    /// Caches, per rectangle group, the right column at element 8, the cell offset of the top row
    /// within the group's plane at element 9, and the offset size rows below at element 10. With an
    /// integral of 101 by 81, x 10, y 20, plane 2 and side 8, this gives 18, (20+162)*101 = 18382
    /// and 18382+808 = 19190. It must be rerun whenever the integral dimensions change.
    /// </summary>
    public void InitializeRegion(ClassifierCascade cascade)
    {
        foreach (int[] item in cascade.Features)
        {
            int size = item[0];
            // For a feature of length 4+7n this visits each of the n groups exactly once.
            for (int i = 0; i < item.Length - 7; i += 7)
            {
                item[i + 8] = item[i + 4] + size;
                item[i + 9] = (item[i + 5] + item[i + 7] * integralHeight) * integralWidth;
                item[i + 10] = item[i + 9] + size * integralWidth;
            }
        }
    }

    /// <summary>
    /// Scores the window whose top-left integral cell is (x, y), using offsets prepared by
    /// InitializeRegion. Each feature maps to a ScoreTable value or -1. With Polarity 1 the cascade
    /// keeps the minimum, starting from 1; otherwise it keeps the maximum, starting from -1.
    /// </summary>
    public double CalculateRegionScore(int x, int y, ClassifierCascade cascade)
    {
        double score = ((cascade.Polarity != 1) ? (-1) : 1);
        int origin = y * integralWidth + x;
        foreach (int[] item in cascade.Features)
        {
            int lastIndex = item.Length - 11;
            int count = 0;
            int tableIndex;
            int thresholdIndex = item[1];
            int kind = item[2];
            double scale = DisposableClassifier.Scales[item[3]];
            double sum = 0.0;
            double normalizer = 0.0;
            for (int i = 0; i <= lastIndex; i += 7)
            {
                int left = item[i + 4];
                int right = item[i + 8];
                int top = origin + item[i + 9];
                int bottom = origin + item[i + 10];
                // The four-corner lookup gives the total over the size-by-size square in the
                // rectangle's plane.
                double area = integralData[bottom + right] + integralData[top + left] - integralData[bottom + left] - integralData[top + right];
                if (item[i + 6] == 0)
                {
                    sum += area;
                }
                else
                {
                    sum -= area;
                }
                count++;
            }
            if (kind == 0)
            {
                sum *= scale;
                // The scaled sum becomes a percentage of the threshold times the rectangle count,
                // and a negative index maps to -1. With sum 50, scale 1, threshold 25 and two
                // rectangles, the index is 100.
                tableIndex = (int)(100.0 * sum / (DisposableClassifier.Thresholds[thresholdIndex] * count));
                sum = ((tableIndex >= 0) ? DisposableClassifier.ScoreTable[tableIndex] : (-1.0));
            }
            else
            {
                for (int i = 0; i <= lastIndex; i += 7)
                {
                    // Subtracting the rectangle's plane offset, which element 9 includes, makes
                    // this lookup land on the same square in plane 8.
                    int planeOrigin = lastPlaneOffset + origin - item[i + 7] * integralWidth * integralHeight;
                    int left = item[i + 4];
                    int right = item[i + 8];
                    int top = planeOrigin + item[i + 9];
                    int bottom = planeOrigin + item[i + 10];
                    normalizer += integralData[bottom + right] + integralData[top + left] - integralData[bottom + left] - integralData[top + right];
                }
                // The window gets -1 when the sum is at most one eighth of the normalizer, or when
                // the normalizer is below the rectangle count; the second test also keeps the
                // division below away from zero.
                if (normalizer >= sum * 8.0 || normalizer < count)
                {
                    sum = -1.0;
                }
                else
                {
                    // With sum 40, normalizer 160 and a ratio threshold of 0.25, the index is
                    // 100*(2-1)/(2-1) = 100.
                    tableIndex = (int)(100.0 * (sum * 8.0 / normalizer - 1.0) / (DisposableClassifier.RatioThresholds[thresholdIndex] * 8.0 - 1.0));
                    sum = ((tableIndex >= 0) ? DisposableClassifier.ScoreTable[tableIndex] : (-1.0));
                }
            }
            score = ((cascade.Polarity == 1) ? Math.Min(score, sum) : Math.Max(score, sum));
        }
        return score;
    }

    public CascadeDetector()
    {
        allocatedSize = -1;
    }
}
