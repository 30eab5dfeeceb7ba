/*
 * Renders diagnostic bitmaps of motion analysis: each drawing method first builds a scaled bitmap
 * from a pixel buffer or a crop through BitmapFactory, then overlays GDI+ outlines for motion
 * objects, their cells, cluster summaries, segments or outside rectangles. Motion-map methods turn
 * map cell coordinates into image pixels with a ratio of image width to map width and then
 * multiply by scale. Rectangles, summary pixels and segments are already in image pixels and use
 * only scale. Two helpers write mask or point images to disk under a fixed directory prefix, and
 * the methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public static class MotionMapDrawing {
    public static unsafe Bitmap DrawMotionMap(int width, int height, byte[] pixels, Gardalor.Analysis.MotionMap map, int scale, List<Rectangle> rects) {
        Bitmap bitmap = BitmapFactory.FromPixels(width, height, pixels, scale);
        using (Graphics g = Graphics.FromImage(bitmap))
        using (Font font = new Font("Arial", 8f))
        using (SolidBrush textBrush = new SolidBrush(Color.Red)) {
            // Map cells are coarser than image pixels: for a 320-pixel-wide image and an 80-cell
            // map, ratio is 4, so with scale 2 cell (3, 5) is drawn as an 8×8 square at (24, 40).
            double ratio = (double)width / map.Width;
            Pen[] pens;
            // Outside rectangles are in image pixels, so they are multiplied only by scale; they
            // are drawn in green before any object, so object outlines paint over them.
            if (rects != null) {
                foreach (Rectangle rect in rects) {
                    g.DrawRectangle(new Pen(new SolidBrush(Color.Green)), rect.Left * scale, rect.Top * scale, rect.Width * scale, rect.Height * scale - 1);
                }
            }
            pens = ColorConverter.GetPens();
            for (int index = 0; index < map.motionObjects.Count; index++) {
                var motionObject = map.motionObjects[index];
                int pixelCount = motionObject.ObjectPixelsCount;
                System.Windows.Rect bounds;
                int textX, textY;
                // Pinning takes the address of element 0, so each object's motionX and motionY
                // arrays must hold at least one element; the two arrays are read in parallel for
                // ObjectPixelsCount entries.
                fixed (short* xs = &motionObject.motionX[0]) {
                    fixed (short* ys = &motionObject.motionY[0]) {
                        for (int n = 0; n < pixelCount; n++) {
                            int x = xs[n];
                            int y = ys[n];
                            Pen pen = new Pen(new SolidBrush(Color.Black));
                            // The first eleven objects take their colour from the shared pen
                            // table; later objects fall back to black.
                            if (index < 11) {
                                pen = pens[index];
                            }
                            g.DrawRectangle(pen, (int)(x * scale * ratio), (int)(y * scale * ratio), (int)(scale * ratio), (int)(scale * ratio));
                            // A cell listed by this object whose object-map entry differs from
                            // index + 1 gets an extra red square drawn one pixel inside its
                            // outline.
                            if (map.motionObjectMap[y, x] != index + 1) {
                                g.DrawRectangle(new Pen(new SolidBrush(Color.Red)), (int)(x * scale * ratio) + 1, (int)(y * scale * ratio) + 1, (int)(scale * ratio) - 2, (int)(scale * ratio) - 2);
                            }
                        }
                    }
                }
                // The overall bounds are outlined in azure one pixel outside the object, then the
                // body rectangle from IndexBuilder in deep sky blue with the same margin; the
                // label is placed from the body rectangle.
                bounds = motionObject.GetRect();
                g.DrawRectangle(new Pen(new SolidBrush(Color.Azure)), (int)(bounds.Left * scale * ratio) - 1, (int)(bounds.Top * scale * ratio) - 1, (int)(bounds.Width * scale * ratio) + 2, (int)(bounds.Height * scale * ratio) + 2);
                bounds = IndexBuilder.GetBodyRect(motionObject);
                g.DrawRectangle(new Pen(new SolidBrush(Color.DeepSkyBlue)), (int)(bounds.Left * scale * ratio) - 1, (int)(bounds.Top * scale * ratio) - 1, (int)(bounds.Width * scale * ratio) + 2, (int)(bounds.Height * scale * ratio) + 2);
                textX = (int)(bounds.Right * scale * ratio) + 1;
                textY = (int)(bounds.Top * scale * ratio) + 1;
                // The label normally sits to the right of the body's top edge; when that point is
                // above the image or past its right edge, it moves to just below the body's
                // bottom-left corner.
                if (textY < 0 || textX > bitmap.Width) {
                    textX = (int)(bounds.Left * scale * ratio) + 1;
                    textY = (int)(bounds.Bottom * scale * ratio) + 1;
                }
                // The label shows the object's cell count and the body rectangle's area in map
                // cells, truncated to an integer.
                g.DrawString("pix:" + motionObject.ObjectPixelsCount + " sq:" + (int)(bounds.Width * bounds.Height), font, textBrush, (float)textX, (float)textY);
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Outlines every object's bounds in azure; objects whose index appears in marked get a second
    /// red outline one pixel further out, so marked must not be null.
    /// </summary>
    public static Bitmap DrawObjectRects(int width, int height, byte[] pixels, Gardalor.Analysis.MotionMap map, int scale, List<int> marked) {
        Bitmap bitmap = BitmapFactory.FromPixels(width, height, pixels, scale);
        using (Graphics g = Graphics.FromImage(bitmap)) {
            double ratio = (double)width / map.Width;
            for (int index = 0; index < map.motionObjects.Count; index++) {
                var motionObject = map.motionObjects[index];
                System.Windows.Rect bounds = motionObject.GetRect();
                g.DrawRectangle(new Pen(new SolidBrush(Color.Azure)), (int)(bounds.Left * scale * ratio) - 1, (int)(bounds.Top * scale * ratio) - 1, (int)(bounds.Width * scale * ratio) + 2, (int)(bounds.Height * scale * ratio) + 2);
                if (marked.Contains(index)) {
                    g.DrawRectangle(new Pen(new SolidBrush(Color.Red)), (int)(bounds.Left * scale * ratio) - 2, (int)(bounds.Top * scale * ratio) - 2, (int)(bounds.Width * scale * ratio) + 4, (int)(bounds.Height * scale * ratio) + 4);
                }
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Shows one object's crop, enlarged by scale, to the right of a 100-pixel legend strip. Each
    /// valid cluster summary is listed in the strip as a colour swatch and type letter, and its
    /// pixels are outlined on the crop. Object bounds are used as image coordinates here, without
    /// the map ratio.
    /// </summary>
    public static Bitmap RenderObjectPatches(Gardalor.ImageData image, Gardalor.Analysis.MotionMap map, int objectIndex, List<ClusterSummary> summaries, int scale) {
        Pen[] pens = ColorConverter.GetPens();
        System.Windows.Rect bounds = map.motionObjects[objectIndex].GetRect();
        Bitmap result = new Bitmap((int)(bounds.Width * scale + 100d), (int)(bounds.Height * scale));
        using (Bitmap crop = BitmapFactory.Crop(image, new Rectangle((int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height)))
        using (Graphics g = Graphics.FromImage(result)) {
            // The summaries list stays locked for the whole drawing, so code that locks the same
            // list cannot change it while it is being read.
            lock (summaries) {
                for (int y = 0; y < crop.Height; y++) {
                    for (int x = 0; x < crop.Width; x++) {
                        // Each crop pixel becomes a scale×scale filled block, shifted right past
                        // the 100-pixel strip.
                        Color color = crop.GetPixel(x, y);
                        using (SolidBrush brush = new SolidBrush(color)) {
                            g.FillRectangle(brush, x * scale + 100, y * scale, scale, scale);
                        }
                    }
                }
                for (int n = 0; n < summaries.Count; n++) {
                    ClusterSummary summary = summaries[n];
                    if (summary.IsValid && summary.Xs != null) {
                        // Legend rows are 30 pixels apart: a 25-pixel swatch in the summary's
                        // colour, with a letter beside it for part types 2 and 3.
                        g.FillRectangle(new SolidBrush(Color.FromArgb(255, (byte)summary.Red, (byte)summary.Green, (byte)summary.Blue)), 2, n * 30, 25, 25);
                        string label = "";
                        if (summary.PartType == 2) {
                            label = "T";
                        }
                        if (summary.PartType == 3) {
                            label = "L";
                        }
                        g.DrawString(label, new Font("Arial", 7f), new SolidBrush(Color.Black), 30f, (float)(n * 30));
                        // Summaries beyond the end of the pen table reuse the first pen.
                        Pen pen = pens[0];
                        if (n < pens.Length) {
                            pen = pens[n];
                        }
                        for (int k = 0; k < summary.PixelCount; k++) {
                            // Summary pixels are in image coordinates, so they are made relative
                            // to the bounds before scaling: with bounds.Left 40, x 45 and scale 3,
                            // the outline starts at 5·3 + 100 = 115.
                            g.DrawRectangle(pen, (int)(summary.Xs[k] - bounds.Left) * scale + 100, (int)(summary.Ys[k] - bounds.Top) * scale, scale, scale);
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the unscaled crop of one object's bounds; the cast truncates the rectangle's
    /// fractional parts toward zero.
    /// </summary>
    public static Bitmap CropObject(Gardalor.ImageData image, Gardalor.Analysis.MotionMap map, int objectIndex) {
        System.Windows.Rect bounds = map.motionObjects[objectIndex].GetRect();
        return BitmapFactory.Crop(image, new Rectangle((int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height));
    }

    /// <summary>
    /// Outlines each summary pixel in red on the scaled image built from a raw pixel pointer;
    /// summary coordinates are in image pixels and are multiplied only by scale.
    /// </summary>
    public static unsafe Bitmap DrawPixelBlob(int width, int height, byte* pixels, ClusterSummary summary, int scale) {
        Bitmap bitmap = BitmapFactory.FromPixels(width, height, pixels, scale);
        Graphics g = Graphics.FromImage(bitmap);
        Pen pen = new Pen(new SolidBrush(Color.Red));
        for (int k = 0; k < summary.PixelCount; k++) {
            g.DrawRectangle(pen, summary.Xs[k] * scale, summary.Ys[k] * scale, scale, scale);
        }
        return bitmap;
    }

    public static Bitmap DrawSegments(List<Segment> segments, Gardalor.ImageData image, int scale) {
        // The cast requires the image to be an ImageDataBase<byte>; any other type throws
        // InvalidCastException.
        var source = (Gardalor.ImageDataBase<byte>)image;
        Bitmap bitmap = BitmapFactory.FromPixels(source.Size.Width, source.Size.Height, source.Data, scale);
        using (Graphics g = Graphics.FromImage(bitmap))
        using (Pen segmentPen = new Pen(Color.Aqua, 2f))
        using (Pen cellPen = new Pen(Color.CornflowerBlue)) {
            foreach (Segment segment in segments) {
                int segmentWidth = segment.Width;
                // Each segment is outlined with a 2-pixel aqua pen inset one pixel, and its
                // nonzero mask cells are outlined one by one.
                g.DrawRectangle(segmentPen, segment.X * scale + 1, segment.Y * scale + 1, segment.Width * scale - 2, segment.Height * scale - 2);
                if (segment.Mask != null) {
                    for (int k = 0; k < segment.Mask.Length; k++) {
                        if (segment.Mask[k] > 0) {
                            // The mask is row-major over the segment's width: with width 5, entry
                            // 12 is cell (2, 2), drawn offset by the segment's origin.
                            int x = k % segmentWidth;
                            int y = k / segmentWidth;
                            g.DrawRectangle(cellPen, (x + segment.X) * scale, (y + segment.Y) * scale, scale, scale);
                        }
                    }
                }
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Writes a mask, read row-major with the given width, as an image in which nonzero entries are
    /// red and all other pixels keep the new bitmap's initial colour; the file goes under a fixed
    /// directory prefix joined with fileName.
    /// </summary>
    public static void SaveMaskImage(int width, int height, byte[] mask, string fileName) {
        using (Bitmap bitmap = new Bitmap(width, height)) {
            for (int k = 0; k < mask.Length; k++) {
                if (mask[k] > 0) {
                    int x = k % width;
                    int y = k / width;
                    bitmap.SetPixel(x, y, Color.Red);
                }
            }
            bitmap.Save("c:\\temp\\1\\" + fileName);
        }
    }

    /// <summary>
    /// Marks each point blue on a blank image of the given size and saves it the same way. A null
    /// array saves the blank image, and every point must lie inside the bitmap or SetPixel throws.
    /// </summary>
    public static void SavePointImage(int width, int height, Point[] points, string fileName) {
        Bitmap bitmap = new Bitmap(width, height);
        if (points != null) {
            for (int k = 0; k < points.Length; k++) {
                bitmap.SetPixel(points[k].X, points[k].Y, Color.Blue);
            }
        }
        bitmap.Save("c:\\temp\\1\\" + fileName);
    }
}
