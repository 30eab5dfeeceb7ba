/*
 * Converts between SafeImage and ImageData, and copies or scans packed three-byte pixels inside
 * strided rows. It also maps vectors, rectangles and contours between the native-facing types and
 * WPF Rect. Every method is static and keeps no state. The pixel loops find each pixel at row
 * times Stride plus column times three, so any padding bytes at the end of a row are skipped.
 */
using Gardalor;
using Analysis.Bricks;
using System;
using System.Windows;

public static class Convert4AB
{
    public static SafeImage ToSafeImage(ImageData i)
    {
        // The timestamp's ticks are passed as an unsigned count, and ToImageData rebuilds a
        // DateTime from that same tick value.
        return new SafeImage(i.Data, i.Width, i.Height, i.Stride, (ulong)i.Timestamp.Ticks);
    }

    public static ImageData ToImageData(SafeImage i)
    {
        // The output has no row padding and three bytes per pixel, so it holds exactly
        // Width*Height*3 bytes.
        byte[] mass = new byte[i.Width * i.Height * 3];
        int forImageDataIndex = 0, handledImageIndex = 0;
        int curWidthBlackPixelsEnd = i.Width * 3;
        for (int j = 0; j < i.Height; j++)
        {
            for (int k = 0; k < curWidthBlackPixelsEnd; ++k)
            {
                // Source offsets step by Stride per row while destination offsets step by Width*3,
                // which drops the padding. For example, with Width 10 and Stride 32, byte 0 of row
                // 1 is read at 32 and written at 30.
                handledImageIndex = j * i.Stride + k;
                forImageDataIndex = j * i.Width * 3 + k;
                mass[forImageDataIndex] = i[handledImageIndex];
            }
        }
        return new ImageData(i.Width, i.Height, mass, new DateTime((long)i.Time), 24, 0);
    }
    public static void CopyRegion(SafeImage target, SafeImage source, Rect area)
    {
        int X, Y, H, V;
        // area is given in fractions of the image size, scaled by the target's dimensions and
        // truncated. For example, Left 0.25 on a 640-wide target gives column 160. Right and
        // Bottom are exclusive ends.
        X = (int)(area.Left * target.Width);
        Y = (int)(area.Top * target.Height);
        H = (int)(area.Right * target.Width);
        V = (int)(area.Bottom * target.Height);

        int indX;

        int sourceInd = 0;
        for (int j = Y; j < V; j++)
        {
            for (int k = X; k < H; k++)
            {
                // The same pixel coordinates are read from source using its own Stride, so source
                // must be at least as large as the region derived from target.
                sourceInd = j * source.Stride + k * 3;
                indX = j * target.Stride + k * 3;

                target[indX] = source[sourceInd];
                target[indX + 1] = source[sourceInd + 1];
                target[indX + 2] = source[sourceInd + 2];
            }
        }
    }

    public static byte MaxPixelValue(SafeImage image)
    {
        int width = image.Width;
        int height = image.Height;
        int ind = 0;
        byte result = 0;
        // Checks all three channel bytes of every pixel and keeps the largest; an image with zero
        // width or height returns 0.
        for (int j = 0; j < height; j++)
        {
            for (int k = 0; k < width; k++)
            {
                ind = j * image.Stride + k * 3;
                byte v = image[ind];
                if (v > result)
                {
                    result = v;
                }

                v = image[ind + 1];
                if (v > result)
                {
                    result = v;
                }
                v = image[ind + 2];
                if (v > result)
                {
                    result = v;
                }
            }
        }
        return result;
    }

    public static float Interpolate(float from, float to, float progress)
    {
        float valueDelta = (to - from) * 2;
        float progressOffset = progress - 0.5f;
        return to + valueDelta * progressOffset;
    }

    public static Vector2[] ToPointArray(SafeContour contour)
    {
        int Count = contour.Count;
        Vector2[] result = new Vector2[Count];
        for (int i = 0; i < Count; i++)
        {
            result[i] = contour[i];
        }
        return result;
    }

    public static NativePairArgs Mult(MotionVector Source, int X, int Y)
    {
        NativePairArgs Result = new NativePairArgs();
        // Scales by integer factors and casts to short, which drops the fraction. For example,
        // Position.X 0.5 with X 640 gives 320. Products beyond the short range wrap in the default
        // unchecked context.
        Result.First.X = (short)(Source.Position.X * X);
        Result.First.Y = (short)(Source.Position.Y * Y);
        Result.Second.X = (short)(Source.Velocity.X * X);
        Result.Second.Y = (short)(Source.Velocity.Y * Y);
        return Result;
    }
    public static ShortPoint Mult(Vector2 Source, int X, int Y)
    {
        ShortPoint Result;
        Result.X = (short)(Source.X * X);
        Result.Y = (short)(Source.Y * Y);
        return Result;
    }
    public static Rect ToWindowsRect(NativePairArgs Source)
    {
        // First supplies the Rect's location and Second its width and height. WPF's Rect throws
        // ArgumentException when either size is negative.
        Rect Result = new Rect(
            Source.First.X,
            Source.First.Y,
            Source.Second.X,
            Source.Second.Y
            );
        return Result;
    }
    public static MotionVector FromWindowsRect(Rect Source)
    {
        // Uses the same layout as ToWindowsRect in reverse: the location goes to Position and the
        // width and height to Velocity, each narrowed to float.
        return new MotionVector()
        {
            Position = new Vector2()
            {
                X = (float)Source.X,
                Y = (float)Source.Y
            },
            Velocity = new Point22()
            {
                X = (float)Source.Width,
                Y = (float)Source.Height
            }
        };
    }
}
