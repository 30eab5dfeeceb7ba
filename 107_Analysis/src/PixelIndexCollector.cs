/*
 * Sorts the pixels of a mask image by exact colour, ignoring alpha.
 */
using System.Drawing;
using System.Collections.Generic;


public static class PixelIndexCollector
{
    public static readonly Color ShadowHueColor = Color.White;
    public static readonly Color TrueHueColor = Color.Black;

    /// <summary>
    /// Appends, without clearing, the linear index y*width+x of every pure white pixel to
    /// shadowIndex and of every pure black pixel to trueIndex; other colours are left out of both.
    /// </summary>
    public static void Split(Bitmap img, List<int> shadowIndex, List<int> trueIndex)
    {
        int w = img.Width;
        int h = img.Height;
        int i = 0;

        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                i = y * img.Width + x;

                Color c = img.GetPixel(x, y);

                if (c.R == ShadowHueColor.R && c.B == ShadowHueColor.B && c.G == ShadowHueColor.G)
                {
                    shadowIndex.Add(i);
                }

                if (c.R == TrueHueColor.R && c.B == TrueHueColor.B && c.G == TrueHueColor.G)
                {
                    trueIndex.Add(i);
                }
            }
        }
    }
}
