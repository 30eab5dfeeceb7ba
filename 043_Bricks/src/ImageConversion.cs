/*
 * Moves packed 3-byte-per-pixel frames between ImageData and SafeImage and runs small pixel and
 * coordinate helpers over them. Pixel loops address a byte as row times Stride plus column times
 * 3, so rows may carry padding; ToImageData drops it and gives a tightly packed buffer. Coordinate
 * helpers map normalized fractions to pixels by multiplying by width or height and truncating.
 */
using Gardalor;
using System;
using System.Windows;


public static class ImageConversion
{
    public static Analysis.Bricks.SafeImage ToSafeImage(ImageData fra)
    {
        // The timestamp travels as DateTime ticks, which ToImageData turns back into a DateTime.
        return new Analysis.Bricks.SafeImage(fra.Data, fra.Size.Width, fra.Size.Height, fra.Stride, (ulong)fra.Timestamp.Ticks);
    }

    public static ImageData ToImageData(Analysis.Bricks.SafeImage sfra)
    {
        byte[] bdata = new byte[sfra.Width * sfra.Height * 3];

        int dstOffet = 0;
        int srcOffet = 0;
        int lineBytes = sfra.Width * 3;
        for (int i = 0; i < sfra.Height; ++i)
        {
            for (int j = 0; j < lineBytes; ++j)
            {
                // Source rows are Stride apart and destination rows exactly Width*3 apart, so any
                // row padding is skipped.
                srcOffet = i * sfra.Stride + j;

                dstOffet = i * sfra.Width * 3 + j;
                bdata[dstOffet] = sfra[srcOffet];
            }
        }

        ImageData data = new ImageData();
        data.BitPerPixel = 3;
        data.Data = bdata;
        data.Size = new System.Drawing.Size(sfra.Width, sfra.Height);
        data.Stride = sfra.Width * 3;
        data.Timestamp = new DateTime((long)sfra.Time);
        return data;
    }

    public static void CopyRegion(Analysis.Bricks.SafeImage dst, Analysis.Bricks.SafeImage src, Rect r)
    {
        // r is in fractions of the image, scaled by dst's size and truncated; for example, Left
        // 0.25 on a 640-wide image gives column 160. The same pixel coordinates are read from src
        // with src's own stride, so the region must lie inside src as well.
        int left = (int)(r.Left * dst.Width);
        int top = (int)(r.Top * dst.Height);
        int right = (int)(r.Right * dst.Width);
        int bottom = (int)(r.Bottom * dst.Height);

        int dstOffet;
        int srcOffet = 0;
        for (int i = top; i < bottom; ++i)
        {
            for (int j = left; j < right; ++j)
            {
                srcOffet = i * src.Stride + j * 3;
                dstOffet = i * dst.Stride + j * 3;

                dst[dstOffet] = src[srcOffet];
                dst[dstOffet + 1] = src[srcOffet + 1];
                dst[dstOffet + 2] = src[srcOffet + 2];
            }
        }
    }

    public static byte GetMaxChannelValue(Analysis.Bricks.SafeImage sfra)
    {
        int width = sfra.Width;
        int height = sfra.Height;

        int offset = 0;
        // Starts at 0, so an empty image yields 0; otherwise the result is the largest byte over
        // all three channels of every pixel.
        byte m = 0;
        for (int i = 0; i < height; ++i)
        {
            for (int j = 0; j < width; ++j)
            {
                offset = i * sfra.Stride + j * 3;

                byte c = sfra[offset];
                if (c > m)
                {
                    m = c;
                }

                c = sfra[offset + 1];
                if (c > m)
                {
                    m = c;
                }

                c = sfra[offset + 2];
                if (c > m)
                {
                    m = c;
                }
            }
        }
        return m;
    }

    public static float Extrapolate(float min, float max, float data)
    {
        // Maps data around 0.5 onto a line through max with slope twice the span: min 0, max 10,
        // data 0.75 gives 20 * 0.25 + 10 = 15, and data 0.5 returns max.
        float range = (max - min) * 2f;
        float pos = data - 0.5f;
        return max + range * pos;
    }

    public static FloatRange[] ToContourArray(Analysis.Bricks.SafeContour contour)
    {
        int count = contour.Count;
        FloatRange[] points = new FloatRange[count];
        for (int i = 0; i < count; ++i)
        {
            points[i] = contour[i];
        }
        return points;
    }

    public static PairedSlot ScaleCoordinates(MixedPair rect, int width, int height)
    {
        PairedSlot scaled = new PairedSlot();
        // Min is taken as the x fraction and Max as the y fraction, and Extra is scaled the same
        // way; results truncate toward zero into shorts.
        scaled.Pair.X = (short)(rect.Pair.Min * width);
        scaled.Pair.Y = (short)(rect.Pair.Max * height);
        scaled.Extra.X = (short)(rect.Extra.X * width);
        scaled.Extra.Y = (short)(rect.Extra.Y * height);
        return scaled;
    }

    public static ShortVector ScaleCoordinates(FloatRange point, int width, int height)
    {
        ShortVector scaled = new ShortVector();
        scaled.X = (short)(point.Min * width);
        scaled.Y = (short)(point.Max * height);
        return scaled;
    }

    public static Rect ToRect(PairedSlot rect)
    {
        // Extra is used as width and height, which matches how FromRect stores them.
        return new Rect(rect.Pair.X, rect.Pair.Y, rect.Extra.X, rect.Extra.Y);
    }

    public static MixedPair FromRect(Rect rect)
    {
        return new MixedPair()
        {
            Pair = new FloatRange() { Min = (float)rect.X, Max = (float)rect.Y },
            Extra = new FloatVector2() { X = (float)rect.Width, Y = (float)rect.Height }
        };
    }
}
