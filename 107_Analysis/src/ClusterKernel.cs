/*
 * Builds a foreground mask for an image region from a pattern bitmap. The constructor records the
 * bitmap size and splits its pixel indices into two lists. Encode rescales the source so the
 * region matches the pattern size, lets the region grower work on copies of those lists, marks the
 * remaining primary indices and scales that mask back to the region size.
 */
using System.Collections.Generic;

using Gardalor;
using System.Drawing;


public class ClusterKernel : Gardalor.Analysis.IImageEncoder
{
    private readonly int kernelWidth;
    private readonly int kernelHeight;
    private readonly List<int> primaryIndices;
    private readonly List<int> secondaryIndices;


    public ClusterKernel(Bitmap bitmap)
    {
        kernelWidth = bitmap.Width;
        kernelHeight = bitmap.Height;
        primaryIndices = new List<int>(kernelWidth * kernelHeight);
        secondaryIndices = new List<int>(kernelWidth * kernelHeight);
        PixelIndexCollector.Split(bitmap, primaryIndices, secondaryIndices);
    }

    public int Width
    {
        get
        {
            return kernelWidth;
        }
    }

    public int Height
    {
        get
        {
            return kernelHeight;
        }
    }

    public byte[] Encode(ImageData source, Rectangle area, Point[] contour)
    {
        List<int> zone = new List<int>();
        List<int> zone2 = new List<int>();

        int width_ = source.Size.Width;
        int height_ = source.Size.Height;
        byte[] sourceBytes = source.Data;

        // Scale factors that bring the region to kernel size, so the area needs nonzero width and
        // height; for a 32x64 kernel and a 64x128 area at (100,200) in a 640x480 source, both are
        // 0.5, giving position (50,100) and a 320x240 resized image.
        double widthCoeff = (double)kernelWidth / (double)area.Width;
        double heightCoeff = (double)kernelHeight / (double)area.Height;

        int posX = (int)(area.Left * widthCoeff);
        int posY = (int)(area.Top * heightCoeff);
        int width = (int)(width_ * widthCoeff);
        int height = (int)(height_ * heightCoeff);

        ImageData buffer = PixelBufferFactory.Create(width, height, 24);
        int stride = buffer.Stride;
        byte[] resizedBytes = buffer.Data;
        // The source is read as 3 bytes per pixel, with rows of exactly width times 3 bytes.
        ImageResizer.Resize(sourceBytes, ref resizedBytes, width_, height_, 3, width_ * 3, width, height, ref stride, (IppScaleQuality)0);

        zone.Clear();
        zone2.Clear();
        // Fresh copies are made on each call, so growing the regions never changes the stored
        // index lists.
        zone.AddRange(primaryIndices);
        zone2.AddRange(secondaryIndices);

        DetectionMerger.GrowRegions(posX, posY, kernelWidth, kernelHeight, stride, resizedBytes, zone, zone2);
        byte[] mask = new byte[kernelWidth * kernelHeight];
        foreach (int index in zone)
            mask[index] = 1;

        int outWidth = area.Width;
        int outHeight = area.Height;
        byte[] result = new byte[outWidth * outHeight];
        int resultStride = outWidth;
        ImageResizer.Resize(mask, ref result, kernelWidth, kernelHeight, 1, kernelWidth, outWidth, outHeight, ref resultStride, (IppScaleQuality)0);
        return result;
    }
}
