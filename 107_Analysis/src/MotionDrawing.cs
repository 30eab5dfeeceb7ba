/*
 * Renders diagnostic bitmaps of motion-analysis results over an 8-bit frame that
 * BitmapFactory.from_index_8bpxl enlarges by ratio. Each drawing method builds its own base image
 * and Graphics, then draws outlines given in motion-map, region or detection coordinates, scaled
 * to output pixels. Motion-map coordinates are multiplied by both ratio and el, the frame width
 * divided by the map width, so one map cell can span several frame pixels. The two Save methods
 * write a byte mask or a point list as colored pixels to a file in a fixed folder. The methods
 * share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using System.Drawing;
using System.Windows;
using Gardalor.Analysis;
using Macroscop.Analysis;
using Gardalor.Analysis.ObjectIndexing.HumanIndex;
using Gardalor.Analysis.ObjectIndexing;

public static class MotionDrawing
{
    /// <summary>
    /// Draws the optional rects in green, then handles each motion object in turn. Every listed
    /// pixel cell gets an outline in a palette color, and a red inner square where the map
    /// disagrees. The object then gets an azure bounding box, a deep-sky-blue box for its largest
    /// connected rectangle, and a red text label.
    /// </summary>
    public unsafe static Bitmap DrawMotionMap(int w, int h, byte[] data, Gardalor.Analysis.MotionMap mmap, int ratio, List<System.Drawing.Rectangle> rects)
    {
        Bitmap bmp = BitmapFactory.from_index_8bpxl(w, h, data, ratio);
        System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp);
        // Worked example: w=640 and a map width of 160 give el=4. With ratio=2, map cell x=10 then
        // starts at output pixel 80 and is 8 pixels wide. The double cast keeps fractional scales
        // such as 640/256 = 2.5.
        double el = (double)w / mmap.Width;
        if (rects != null)
        {
            foreach (var r in rects)
            {
                // These rectangles are in frame pixels, so only ratio scales them, not el. The
                // height loses one output pixel.
                gr.DrawRectangle(new Pen(new System.Drawing.SolidBrush(System.Drawing.Color.Green)),
                      (float)(r.X * ratio),
                      (float)(r.Y * ratio),
                      (float)(r.Width * ratio),
                      (float)(r.Height * ratio - 1));
            }
        }
            
        Pen[] pcolors = ColorConversion.GetPalettePens();
        for (int n = 0; n < mmap.motionObjects.Count; n++)
        {
            MotionObject mo = mmap.motionObjects[n];
            int m_cnt = mo.ObjectPixelsCount;

            
            // Taking &array[0] throws IndexOutOfRangeException on an empty array, so each object
            // needs at least one entry in motionX and motionY.
            fixed (short* mox = &mo.motionX[0])
            fixed (short* moy = &mo.motionY[0])
            {
                // The pointers are not bounds-checked, so ObjectPixelsCount must not exceed the
                // length of either array.
                for (var k = 0; k < m_cnt; k++)
                {
                    int x = mox[k];
                    int y = moy[k];
                    Pen sp1 = System.Drawing.Pens.Black;
                    // Objects from index 11 onward are all drawn in black.
                    if (n < 11) sp1 = pcolors[n];
                    gr.DrawRectangle(sp1,
                        (int)(x * ratio * el),
                        (int)(y * ratio * el),
                        (int)(ratio * el),
                        (int)(ratio * el));

                    // The map is indexed [y, x], and object n is expected to carry label n + 1
                    // there. A listed pixel whose map label differs gets a red square inset by one
                    // pixel.
                    if (mmap.motionObjectMap[y, x] != n + 1)
                    {
                        gr.DrawRectangle(new Pen(new System.Drawing.SolidBrush(System.Drawing.Color.Red)),
                            (int)(x * ratio * el) + 1, (int)(y * ratio * el) + 1, (int)(ratio * el) - 2, (int)(ratio * el) - 2);
                    }
                }
            }
            Rect r1 = mo.GetRect();
            gr.DrawRectangle(new Pen(new System.Drawing.SolidBrush(System.Drawing.Color.Azure)),
                (int)(r1.Left * ratio * el) - 1, (int)(r1.Top * ratio * el) - 1,
                 (int)(r1.Width * ratio * el) + 2, (int)(r1.Height * ratio * el) + 2);
            // r1 is reused, so the label position and the "sq" area below come from the largest
            // connected rectangle, not from the bounding box.
            r1 = MotionGeometry.get_max_connected_rect_area(mo);
            gr.DrawRectangle(new Pen(new System.Drawing.SolidBrush(System.Drawing.Color.DeepSkyBlue)),
                (int)(r1.Left * ratio * el) - 1, (int)(r1.Top * ratio * el) - 1,
                 (int)(r1.Width * ratio * el) + 2, (int)(r1.Height * ratio * el) + 2);
            int rt_x = (int)(r1.Right * ratio * el) + 1;
            int rt_y = (int)(r1.Top * ratio * el) + 1;
            // If the top-right anchor would fall above the image or past its right edge, the label
            // moves to the rectangle's bottom-left corner.
            if (rt_y < 0 || rt_x > bmp.Width)
            {
                rt_x = (int)(r1.Left * ratio * el) + 1;
                rt_y = (int)(r1.Bottom * ratio * el) + 1;
            }

            using (var lf = new System.Drawing.Font("Arial", 8))
                gr.DrawString("pix:" + mo.ObjectPixelsCount +
                   " sq:" + ((int)(r1.Width * r1.Height)), lf,
                  System.Drawing.Brushes.Red, rt_x, rt_y);

        }
        gr.Dispose();
        return bmp;
    }
    /// <summary>
    /// Outlines each motion object's bounding box in azure. Objects whose list index is in ids get
    /// a second red box two pixels further out. ids must not be null, since Contains is called on
    /// it for every object.
    /// </summary>
    public static Bitmap DrawMotionObjects(int w, int h, byte[] data, Gardalor.Analysis.MotionMap mmap, int ratio, List<int> ids)
    {
        Bitmap bmp = BitmapFactory.from_index_8bpxl(w, h, data, ratio);
        System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp);
        double el = (double)w / mmap.Width;
        Pen[] pcolors = ColorConversion.GetPalettePens();
        for (int n = 0; n < mmap.motionObjects.Count; n++)
        {
            MotionObject mo = mmap.motionObjects[n];
            int m_cnt = mo.ObjectPixelsCount;
            Rect r1 = mo.GetRect();
            gr.DrawRectangle(new Pen(new System.Drawing.SolidBrush(System.Drawing.Color.Azure)),
                (int)(r1.Left * ratio * el) - 1, (int)(r1.Top * ratio * el) - 1,
                 (int)(r1.Width * ratio * el) + 2, (int)(r1.Height * ratio * el) + 2);
            if (ids.Contains(n))
            {
                gr.DrawRectangle(new Pen(new System.Drawing.SolidBrush(System.Drawing.Color.Red)),
                (int)(r1.Left * ratio * el) - 2, (int)(r1.Top * ratio * el) - 2,
                 (int)(r1.Width * ratio * el) + 4, (int)(r1.Height * ratio * el) + 4);
            }

        }
        return bmp;
    }
    /// <summary>
    /// Crops the bounding box of object n from the raw image and draws each pixel as a ratio-sized
    /// square, shifted 100 pixels right. The 100-pixel strip on the left holds a legend row every
    /// 30 pixels for each active cluster that has pixel indices: a 25x25 swatch of its mean color
    /// and a letter. Each such cluster's pixels are then outlined in its palette color.
    /// </summary>
    public static Bitmap DrawObjectGrid(ImageData im, Gardalor.Analysis.MotionMap mmap, int n, List<ClusterStatistics> prps, int ratio)
    {
        Pen[] pcolors = ColorConversion.GetPalettePens();
        Rect r1 = mmap.motionObjects[n].GetRect();
        Bitmap cbmp = BitmapFactory.CutRawBitmap(im, 
            new System.Drawing.Rectangle((int)r1.Left, (int)r1.Top, (int)r1.Width, (int)r1.Height));
        // The extra 100 pixels of width hold the legend strip at the left.
        Bitmap bmp = new Bitmap((int)(r1.Width * ratio + 100), (int)(r1.Height * ratio));
        System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp);
        // The lock on prps is held for all of the drawing, so code that locks the same list cannot
        // change it while it is being read.
        lock (prps)
        {
            for (int y = 0; y < cbmp.Height; y++)
            {
                for (int x = 0; x < cbmp.Width; x++)
                {
                    System.Drawing.Color c = cbmp.GetPixel(x, y);
                    using (var sb = new System.Drawing.SolidBrush(c))
                        gr.FillRectangle(sb, x * ratio + 100, y * ratio, ratio, ratio);
                }
            }
            cbmp.Dispose();
            for (int i = 0; i < prps.Count; i++)
            {
                var prp = prps[i];
                if (prp.IsActive && prp.PixelIndices != null)
                {
                    gr.FillRectangle(new System.Drawing.SolidBrush(
                        System.Drawing.Color.FromArgb(255, (byte)(prp.MeanRed), (byte)(prp.MeanGreen), (byte)(prp.MeanBlue))),
                                    2, i * 30, 25, 25);
                    // Only ClusterId 2 and 3 get a letter; any other id leaves the label empty.
                    string cfn = "";
                    if (prp.ClusterId == 2) cfn = "T";
                    if (prp.ClusterId == 3) cfn = "L";
                    gr.DrawString(cfn, new System.Drawing.Font("Arial", 7),
                        new System.Drawing.SolidBrush(System.Drawing.Color.Black), 30, i * 30);
                    Pen pen0 = pcolors[0];
                    // Clusters past the end of the palette fall back to pen 0.
                    if (i < pcolors.Length) pen0 = pcolors[i];
                    for (int k = 0; k < prp.PixelCount; k++)
                    {
                        // PixelIndices and PixelOffsets are used as the x and y of each pixel in
                        // image coordinates and shifted by the crop's top-left corner. Worked
                        // example: pixel (45,30), crop origin (40,20) and ratio 3 give an output
                        // square at (115,30).
                        gr.DrawRectangle(pen0,
                        (int)(prp.PixelIndices[k] - r1.Left) * ratio + 100,
                        (int)(prp.PixelOffsets[k] - r1.Top) * ratio,
                        ratio, ratio);
                    }
                }
            }
        }      
        return bmp;
    }
    /// <summary>
    /// Returns object n's bounding box cut from the raw image. The corner and size are truncated to
    /// int before cutting.
    /// </summary>
    public static Bitmap CropObject(ImageData im, Gardalor.Analysis.MotionMap mmap, int n)
    {
        Rect r1 = mmap.motionObjects[n].GetRect();
        return BitmapFactory.CutRawBitmap(im,
            new System.Drawing.Rectangle((int)r1.Left, (int)r1.Top, (int)r1.Width, (int)r1.Height));
       
    }
    /// <summary>
    /// Outlines every pixel of one cluster in red, using its PixelIndices as x and PixelOffsets as
    /// y in frame coordinates, scaled only by ratio.
    /// </summary>
    public unsafe static Bitmap DrawRegionRectangles(int w, int h, byte* data, ClusterStatistics prp, int ratio)
    {
        Bitmap bmp = BitmapFactory.from_index_8bpxl(w, h, data, ratio);
        System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp);
        System.Drawing.Pen pen = new System.Drawing.Pen(new System.Drawing.SolidBrush(
                        System.Drawing.Color.Red));
        for (int i = 0; i < prp.PixelCount; i++)
        {
            gr.DrawRectangle(pen,
               (prp.PixelIndices[i]) * ratio,
               (prp.PixelOffsets[i]) * ratio,
               ratio, ratio);
        }
        return bmp;
    }
    /// <summary>
    /// Draws a 2-pixel aqua box for each detection, inset by one pixel. When colors_list is present
    /// it is read as a row-major mask as wide as the detection, and every nonzero entry is outlined
    /// in cornflower blue.
    /// </summary>
    public static Bitmap DrawDetectedRegions(List<DetectedObjectBase> prps, ImageData bmp, int ratio)
    {
        Bitmap bmp1 = BitmapFactory.from_index_8bpxl(bmp.Size.Width, bmp.Size.Height, bmp.Data, ratio);
        System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmp1);
        foreach (DetectedObjectBase prp in prps)
        {
            int w = prp.Width;
            int h = prp.Height;
            gr.DrawRectangle(new System.Drawing.Pen(new System.Drawing.SolidBrush(
                        System.Drawing.Color.Aqua)){Width = 2},
                        (prp.X * ratio) +1,
                        (prp.Y * ratio) + 1,
                        (prp.Width * ratio)-2,
                        (prp.Height * ratio) - 2);
            if (prp.colors_list != null)
            {
                
                System.Drawing.Pen pen = new System.Drawing.Pen(new System.Drawing.SolidBrush(
                        System.Drawing.Color.CornflowerBlue));
                for (int i = 0; i < prp.colors_list.Length; i++)
                {
                    if (prp.colors_list[i] > 0) 
                    {
                        // Worked example: with w=10, index 23 maps to cell (3,2), which is then
                        // offset by the detection's X and Y.
                        int x = i % w;
                        int y = i / w;
                        gr.DrawRectangle(pen,
                            (x + prp.X) * ratio,
                            (y + prp.Y) * ratio,
                            ratio, ratio);
                    }
                }
            }
            
        }
        return bmp1;
    }


    /// <summary>
    /// Paints every nonzero mask byte red at (i % w, i / w); the other pixels keep the new bitmap's
    /// initial value. im.Length must not exceed w*h, or SetPixel is given a row outside the bitmap.
    /// n is appended to the fixed folder path as the file name.
    /// </summary>
    public static void SaveMaskImage(int w, int h, byte[] im, string n)
    {
        Bitmap bmp = new Bitmap(w, h);
        int size = im.Length;
        for (int i = 0; i < size; i++)
        {
            if (im[i] > 0)
            {
                int x = (int)(i % w);
                int y = (int)(i / w);
                bmp.SetPixel(x, y, System.Drawing.Color.Red);
            }
            
        }
        bmp.Save(@"c:\temp\1\"+ n);
        bmp.Dispose();
    }

    /// <summary>
    /// Paints each point blue on a new w-by-h bitmap and saves it; a null list still writes an
    /// empty image. Every point must lie inside the bitmap, or SetPixel throws.
    /// </summary>
    public static void SavePointImage(int w, int h, System.Drawing.Point[] lst, string n)
    {
        Bitmap bmp = new Bitmap(w, h);

        if (lst != null)
        {
            int size = lst.Length;
            for (int i = 0; i < size; i++)
            {
                bmp.SetPixel(lst[i].X, lst[i].Y, System.Drawing.Color.Blue);
            }
        }
            
        bmp.Save(@"c:\temp\1\" + n);
    }
}
