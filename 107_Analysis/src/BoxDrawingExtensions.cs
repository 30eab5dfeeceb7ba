/*
 * Extension helpers that read each cascade feature as a four-int header followed by seven-int
 * rectangle groups, using each group's x, y and sign together with the square side held in element
 * 0. The two drawing methods paint the outline of every rectangle onto a bitmap, colored by
 * feature kind and sign. CollectPoints gathers the scaled bottom-right corners of the added
 * rectangles of kind-0 features.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public static class BoxDrawingExtensions
{
    public static void DrawBoxes(this ClassifierCascade cascade, Bitmap bitmap, int scale, int offsetX, int offsetY)
    {
        foreach (int[] item in cascade.Features)
        {
            // Rectangle groups start at index 4 and take seven ints each, so a feature of length
            // 18 holds two groups; trailing ints short of a full group are dropped by the integer
            // division.
            int rectCount = (item.Length - 4) / 7;
            int size = item[0] * scale;
            for (int j = 0; j < rectCount; j++)
            {
                Color color;
                // Kind 0 features are drawn blue for added rectangles and magenta for subtracted
                // ones; other kinds use green and red.
                if (item[2] == 0)
                {
                    color = ((item[6 + j * 7] == 0) ? Color.Blue : Color.Magenta);
                }
                else
                {
                    color = ((item[6 + j * 7] == 0) ? Color.Green : Color.Red);
                }
                // The offset is added before scaling, so it is in unscaled feature units: x 3,
                // offsetX 1 and scale 2 give left 8, and a side of 5 scaled to 10 covers columns 8
                // through 17.
                int left = (item[4 + j * 7] + offsetX) * scale;
                int top = (item[5 + j * 7] + offsetY) * scale;
                for (int px = left; px < Math.Min(left + size, bitmap.Width); px++)
                {
                    // Rows are clamped to the last bitmap row, so a box whose top or bottom lies
                    // past the lower edge still leaves a line on that row.
                    bitmap.SetPixel(px, Math.Min(top, bitmap.Height - 1), color);
                    bitmap.SetPixel(px, Math.Min(top + size, bitmap.Height) - 1, color);
                }
                for (int py = top; py < Math.Min(top + size, bitmap.Height); py++)
                {
                    // Columns are clamped the same way, so a box running past the right edge still
                    // shows on the last column.
                    bitmap.SetPixel(Math.Min(left, bitmap.Width - 1), py, color);
                    bitmap.SetPixel(Math.Min(left + size, bitmap.Width) - 1, py, color);
                }
            }
        }
    }

    /// <summary>
    /// Draws the same outlines and colors as DrawBoxes, walking the feature list by index instead
    /// of with foreach.
    /// </summary>
    public static void DrawShadedBoxes(this ClassifierCascade cascade, Bitmap bitmap, int scale, int offsetX, int offsetY)
    {
        List<int[]> list = cascade.Features;
        for (int j = 0; j < cascade.Features.Count; j++)
        {
            int rectCount = (list[j].Length - 4) / 7;
            int size = list[j][0] * scale;
            for (int k = 0; k < rectCount; k++)
            {
                Color color;
                if (list[j][2] == 0)
                {
                    color = ((list[j][6 + k * 7] == 0) ? Color.Blue : Color.Magenta);
                }
                else
                {
                    color = ((list[j][6 + k * 7] == 0) ? Color.Green : Color.Red);
                }
                int left = (list[j][4 + k * 7] + offsetX) * scale;
                int top = (list[j][5 + k * 7] + offsetY) * scale;
                for (int l = left; l < Math.Min(left + size, bitmap.Width); l++)
                {
                    bitmap.SetPixel(l, Math.Min(top, bitmap.Height - 1), color);
                    bitmap.SetPixel(l, Math.Min(top + size, bitmap.Height) - 1, color);
                }
                for (int m = top; m < Math.Min(top + size, bitmap.Height); m++)
                {
                    bitmap.SetPixel(Math.Min(left, bitmap.Width - 1), m, color);
                    bitmap.SetPixel(Math.Min(left + size, bitmap.Width) - 1, m, color);
                }
            }
        }
    }

    public static Point[] CollectPoints(List<ClassifierCascade> cascades, double scale)
    {
        // A null list yields null, while an empty list yields an empty array.
        if (cascades == null)
        {
            return null;
        }
        List<Point> list = new List<Point>();
        foreach (ClassifierCascade item in cascades)
        {
            List<int[]> features = item.Features;
            for (int i = 0; i < item.Features.Count; i++)
            {
                int rectCount = (features[i].Length - 4) / 7;
                // The scaled side is truncated toward zero, so side 3 at scale 1.5 becomes 4.
                int size = (int)(features[i][0] * scale);
                for (int j = 0; j < rectCount; j++)
                {
                    // Only added rectangles (sign 0) of kind-0 features contribute a point; all
                    // others are skipped.
                    if (features[i][2] == 0 && features[i][6 + j * 7] == 0)
                    {
                        // The size is already scaled, so it is added after the coordinate is
                        // scaled; with scale 2, x 10 and side 4 this gives 10*2+8 = 28.
                        int x = (int)(features[i][4 + j * 7] * scale) + size;
                        int y = (int)(features[i][5 + j * 7] * scale) + size;
                        Point point = new Point(x, y);
                        list.Add(point);
                    }
                }
            }
        }
        return list.ToArray();
    }
}
