/*
 * Draws the rectangles in a LayerStack's rows as outlines on a Bitmap for debugging, and collects
 * corner points from a list of stacks. Each method reads rows in the same layout: index 0 holds
 * the rectangle size and index 2 the feature type. From index 4 on, each rectangle takes seven
 * ints, the first three being x, y and polarity. Both drawing methods scale size and shifted
 * position by one integer factor and choose one of four colors from type and polarity. The point
 * method uses a fractional scale and does no shift.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

public static class FeatureDrawingExtensions
{
    public static void DrawFeatures(this LayerStack stack, Bitmap bitmap, int scale, int xShift, int yShift) // debug visualization
    {
        foreach (int[] features in stack.rows)
        {
            // The rectangle count drops the four header ints and counts whole 7-int blocks: a row
            // of 18 ints gives (18 - 4) / 7 = 2 rectangles.
            int columnCount = (features.Length - 4) / 7;
            // Size is scaled once here, so each outline is features[0] * scale pixels on a side.
            int size = features[0] * scale;
            
            for (int j = 0; j < columnCount; j++)
            {
                // Type comes from the row header, so every rectangle in a row shares it; only
                // polarity varies per rectangle.
                int type = features[2];
                int polarity = features[6 + j * 7];
                
                Color polarityColor;
                if(type == 0)
                {
                    polarityColor = polarity == 0 ? Color.Blue  : Color.Magenta;
                }
                else
                {
                    polarityColor = polarity == 0 ? Color.Green : Color.Red;
                }
                
                // The shift is added before scaling, so it is in unscaled feature units: x 5,
                // xShift 2 and scale 3 give x1 = 21.
                int x1 =  (features[4 + j * 7] + xShift) * scale,
                    y1 =  (features[5 + j * 7] + yShift) * scale;

                // Only the right and bottom bitmap bounds are clamped, so the shifted corner must
                // not be negative, or SetPixel gets an out-of-range coordinate.
                for (int i = x1; i < Math.Min(x1 + size, bitmap.Width); i++)
                {
                    bitmap.SetPixel(i, Math.Min(y1, bitmap.Height - 1), polarityColor);
                    // The far edge is pulled in to the last bitmap row: with height 100, y1 96 and
                    // size 8 it lands on row 99, while the near edge stays on 96.
                    bitmap.SetPixel(i, Math.Min(y1 + size, bitmap.Height) - 1, polarityColor);
                }

                for (int y = y1; y < Math.Min(y1 + size, bitmap.Height); y++)
                {
                    bitmap.SetPixel(Math.Min(x1, bitmap.Width - 1), y, polarityColor);
                    bitmap.SetPixel(Math.Min(x1 + size, bitmap.Width) - 1, y, polarityColor);
                }
            }
        }
    }

    /// <summary>
    /// Outlines each rectangle exactly as DrawFeatures does, with the same size, shift, scale,
    /// clamping and color choice.
    /// </summary>
    public static void DrawWeightedFeatures(this LayerStack stack, Bitmap bitmap, int scale, int xShift, int yShift) // debug visualization
    {
        int y, x;
        Color polarityColor;

        List<int[]> rows = stack.rows;
        for (int jj = 0; jj < stack.rows.Count; jj++)
        {
            int idWeakClassifier = rows[jj][1];
            int columnCount = (rows[jj].Length - 4) / 7;
            int size = rows[jj][0] * scale;
            for (int j = 0; j < columnCount; j++)
            {
                int type = rows[jj][2];
                int polarity = rows[jj][6 + j * 7];
                if (type == 0)
                {
                    int fillColor = Math.Min((int)(127.0 + FeatureSearch.ScaleSteps[idWeakClassifier]), 255);
                    polarityColor = polarity == 0 ? Color.Blue : Color.Magenta;
                }
                else
                {
                    int fillColor = Math.Min((int)(255.0 * (0.25 + FeatureSearch.ScaleRatios[idWeakClassifier])), 255);
                    polarityColor = polarity == 0 ? Color.Green : Color.Red;
                }
                int x1 = (rows[jj][4 + j * 7] + xShift) * scale,
                    y1 = (rows[jj][5 + j * 7] + yShift) * scale;
            
                int cor_id = rows[jj][7 + j * 7];

                for (x = x1; x < Math.Min(x1 + size, bitmap.Width); x++)
                {
                    bitmap.SetPixel(x, Math.Min(y1, bitmap.Height - 1), polarityColor);
                    bitmap.SetPixel(x, Math.Min(y1 + size, bitmap.Height) - 1, polarityColor);
                }

                for (y = y1; y < Math.Min(y1 + size, bitmap.Height); y++)
                {
                    bitmap.SetPixel(Math.Min(x1, bitmap.Width - 1), y, polarityColor);
                    bitmap.SetPixel(Math.Min(x1 + size, bitmap.Width) - 1, y, polarityColor);
                }
            }
        }
    }

    /// <summary>
    /// Returns null for a null list. Only type-0 rectangles with polarity 0 add a point, set at the
    /// far corner: x and y times scale, plus size, which is already scaled.
    /// </summary>
    public static Point[] GetFeaturePoints(List<LayerStack> rtProposedObjects, double scale)
    {
            if (rtProposedObjects == null)
            {
                return null;
            }

            int featureC, x1, y1;
            // A list whose stacks have no qualifying rectangles yields an empty array, not null.
            List <Point> points = new List<Point>();
            foreach (LayerStack detector in rtProposedObjects)
            {
                List<int[]> rows = detector.rows;
                for (int jj = 0; jj < detector.rows.Count; jj++)
                {
                    featureC = (rows[jj].Length - 4) / 7;
                    // Size is truncated after scaling and apart from the corner, so a row size of
                    // 5 at scale 1.5 gives 7.
                    int size = (int)(rows[jj][0] * scale);
                    for (int j = 0; j < featureC; j++)
                    {
                        if (rows[jj][2] == 0 && rows[jj][6 + j * 7] == 0)
                        {
                            // Each coordinate is scaled and truncated on its own before size is
                            // added: x 10, scale 1.5 and size 7 give 15 + 7 = 22.
                            x1 = (int)(rows[jj][4 + j * 7] * scale) + size;
                            y1 = (int)(rows[jj][5 + j * 7] * scale) + size;
                            Point p = new Point(x1, y1);
                            points.Add(p);
                        }
                    }
                }
            }

        return points.ToArray();
    }
}
