/*
 * Writes debug images of the detection stages to disk. DumpDebugImages makes one 24-bit bitmap for
 * each stage enabled in the debug flags. It copies a frame pixel into a stage's bitmap only where
 * that stage's mask is above 0.5. The Rect image copies the whole frame and then has the found
 * rectangle drawn on it. Each image is saved under its stage folder, named by a frame counter
 * shared by all stages. The static helpers render bitmaps faster with LockBits and Marshal.Copy:
 * one shows frame colours through a mask, the other a blue-to-red heat map of a probability
 * matrix. They save through the SaveBitmap overload with a suffix, which disposes the bitmap.
 */
using Gardalor;
using SmokeFireDetector.Server;
using FireDetectorLogics = SmokeFireDetector.Server.FireDetectorLogics;
using System;
using System.Linq;
using System.Windows;

public class FireDebugWriter
{
    private readonly FireDetectorLogics.FireDebugFlag _debugFlags;

    /// <summary>
    /// The counter advances once per dumped frame and gives every stage the same file index for
    /// that frame.
    /// </summary>
    private int _frameIndex;

    public FireDebugWriter(
        FireDetectorLogics.FireDebugFlag debugFlags
        )
    {
        _debugFlags = debugFlags;
        _frameIndex = 0;
    }

    /// <summary>
    /// Save images
    /// </summary>
    public unsafe void
        DumpDebugImages(
        PixelBufferDescriptor frame,
        DoubleMatrix colorMask,
        DoubleMatrix temporalMask,
        DoubleMatrix spatialMask,
        DoubleMatrix fireMask,
        Int32Rect rect
        )
    {
        // The flags are readonly, so a writer created with None never writes files or advances its
        // counter.
        if (_debugFlags == FireDetectorLogics.FireDebugFlag.None)
            return;

        // Masks are indexed with the frame width, so each must hold at least Width * Height values
        // in row-major order.
        int w = frame.Width, h_ = frame.Height;
     
        // A bitmap stays null when its flag is off; every later use checks the same flag, so a
        // null bitmap is never touched.
        System.Drawing.Bitmap rx=null, sx=null, tx=null, ux=null, vx=null;

        bool c_flag = (_debugFlags & FireDetectorLogics.FireDebugFlag.Colors) != 0;
        bool t_flag = (_debugFlags & FireDetectorLogics.FireDebugFlag.Temporal) != 0;
        bool s_flag = (_debugFlags & FireDetectorLogics.FireDebugFlag.Spatial) != 0;
        bool f_flag = (_debugFlags & FireDetectorLogics.FireDebugFlag.Fire) != 0;
        bool r_flag = (_debugFlags & FireDetectorLogics.FireDebugFlag.Rect) != 0;

        if (c_flag)
            rx = new System.Drawing.Bitmap(w, h_, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        if (t_flag)
            sx = new System.Drawing.Bitmap(w, h_, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        if (s_flag)
            tx = new System.Drawing.Bitmap(w, h_, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        if (f_flag)
            ux = new System.Drawing.Bitmap(w, h_, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        if (r_flag)
            vx = new System.Drawing.Bitmap(w, h_, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        // The frame's row length in bytes, which can be larger than 3 * Width because of padding,
        // so rows must be found with it rather than with the width.
        var wl = frame.Stride;

        // we need only visible data
        for (int row = 0; row < h_; row++)
        {
            for (int col = 0; col < w; col++)
            {
                // this formula works only with 3 component
                var pix_l = wl * row + 3 * col;

                // The frame stores bytes in blue, green, red order; FromArgb takes red first, so
                // the channels go back into RGB order here. For example, row 2 and column 5 with a
                // stride of 1920 start at byte 3855.
                var b = frame.Data[pix_l];
                var g_ = (frame.Data + pix_l)[1];
                var r_ = (frame.Data + pix_l)[2];

                // setting the resulting bitmap
                if (c_flag && colorMask.Data[col + row * w] > 0.5)
                    rx.SetPixel(col, row, System.Drawing.Color.FromArgb(255, r_, g_, b));

                if (t_flag && temporalMask.Data[col + row * w] > 0.5)
                    sx.SetPixel(col, row, System.Drawing.Color.FromArgb(255, r_, g_, b));

                if (s_flag && spatialMask.Data[col + row * w] > 0.5)
                    tx.SetPixel(col, row, System.Drawing.Color.FromArgb(255, r_, g_, b));

                if (f_flag && fireMask.Data[col + row * w] > 0.5)
                    ux.SetPixel(col, row, System.Drawing.Color.FromArgb(255, r_, g_, b));

                // The Rect image ignores every mask and copies the full frame, which becomes the
                // background for the rectangle.
                if (r_flag)
                    vx.SetPixel(col, row, System.Drawing.Color.FromArgb(255, r_, g_, b));

            }
        }

        if (r_flag)
        {
            // The rectangle is drawn after every pixel has been copied, so it lies on top of the
            // frame.
            using (System.Drawing.Graphics gx = System.Drawing.Graphics.FromImage(vx))
            {
                using (var pen = new System.Drawing.Pen(System.Drawing.Color.Red))
                    gx.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            }

            // SaveBitmap disposes the bitmap, so each bitmap is saved once and never used after
            // this call.
            SaveBitmap(vx, "Rects", _frameIndex);
        }

        if (c_flag)
            SaveBitmap(rx, "ColoredPixels", _frameIndex);

        if (t_flag)
            SaveBitmap(sx, "TemporalPixels", _frameIndex);

        if (s_flag)
            SaveBitmap(tx, "SpatialPixels", _frameIndex);

        if (f_flag)
            SaveBitmap(ux, "FirePixels", _frameIndex);

        // The counter is advanced only after every stage is saved, so all images of one frame
        // share one index.
        _frameIndex += 1;

    }

    /// <summary>
    /// Save stage data
    /// </summary>
    public static void
        SaveBitmap(
        System.Drawing.Bitmap bitmap,
        string stage,
        int index
        )
    {
        // The index is zero-padded to six digits, so index 42 becomes "000042.bmp" in the stage's
        // folder.
        var content_path = OutputPaths.CreateOutputPath(stage,
                string.Format("{0:D6}.bmp", index)
                );

        bitmap.Save(content_path, System.Drawing.Imaging.ImageFormat.Jpeg);

        // The bitmap is disposed here, so the caller hands over ownership and must not use it
        // afterwards.
        bitmap.Dispose();
    }

    public static unsafe System.Drawing.Bitmap
        RenderMaskedColorBitmap(
        PixelBufferDescriptor frame,
        DoubleMatrix mask
        )
    {
        

        // The buffer has the same size and layout as the source frame, so one byte offset
        // addresses both; unmasked pixels stay zero, which is black.
        byte[] buffer = new byte[
            frame.Stride * 
            frame.Height
            ];

        var wl = frame.Stride;
        var w = frame.Width;
        var h_ = frame.Height;

        System.Drawing.Bitmap output
            = new System.Drawing.Bitmap(w, h_,
            System.Drawing.Imaging.PixelFormat.Format24bppRgb
        );
        
        // Rectangle representing the area of the image
        System.Drawing.Rectangle rect 
            = new System.Drawing.Rectangle(0, 0, w, h_);
        
        // Lock the bits of the Bitmap.
        System.Drawing.Imaging.BitmapData bmp_d = output.LockBits(rect, 
            System.Drawing.Imaging.ImageLockMode.WriteOnly, 
            System.Drawing.Imaging.PixelFormat.Format24bppRgb 
            );

        // portion in bytes to copy
        int ps = w * 3;
        // The bitmap's stride is padded to a multiple of four and can differ from the frame's, so
        // rows are copied one by one. With width 641, ps is 1923 bytes but the bitmap stride is
        // 1924.
        int stride = bmp_d.Stride;

        // base address from where we start reading
        int read_shift = 0;
        // base address we will write to
        IntPtr v = bmp_d.Scan0;

        wl = frame.Stride;

        for (int r = 0; r < h_; r++)
        {
            for (int c = 0; c < w; c++)
            {
                // are we pursuing current pixel or not?
                if (mask.Data[c + r * w] > 0.0d)
                {
                    // calculating the pointer addres byte array
                    var buffer_i = wl * r + (3 * c);

                    // this formula works only with 3 component

                    byte b = frame.Data[buffer_i];
                    byte g_ = (frame.Data + buffer_i)[1];
                    byte r_ = (frame.Data + buffer_i)[2];

                    // The bytes are copied in stored order; Format24bppRgb also keeps pixels as
                    // blue, green, red in memory, so no swap is needed here. Any mask value above
                    // zero passes, not only values above 0.5.
                    buffer[buffer_i] = b;

                    buffer[buffer_i + 1] = g_;

                    buffer[buffer_i + 2] = r_;

                }
            }
        }

        for (int r = 0; r < h_; r++)
        {
            System.Runtime.InteropServices.Marshal.Copy(
                    buffer,
                    read_shift,
                    v,
                    ps);

            // The destination moves by the bitmap's stride and the source by the frame's stride,
            // so padding on either side is skipped.
            v = IntPtr.Add(v, stride);

            read_shift += wl;

        }

        // Unlocking writes the copied rows back into the bitmap.
        output.UnlockBits(bmp_d);

        return output;
    }

    public static System.Drawing.Bitmap
        RenderProbabilityBitmap(
        DoubleMatrix map
        )
    {
        // using the framework class to access pixels has performance penalties

        var w = map.Width;
        var h = map.Height;

        // The buffer is tightly packed, three bytes per pixel and no row padding; pixels whose
        // value is zero or less stay black.
        byte[] test_e = new byte[w * h * 3];

        for (var r = 0; r < h; r++)
        {
            for (var c = 0; c < w; c++)
            {
                // same array index between images
                int ind = w * r + c;
                int bi = ind * 3;

                if (map.Data[ind] > 0.0d)
                {

                    // Values are scaled by 150 and capped at 255, then split between blue and red.
                    // For example, 0.5 gives val 75, so blue is 180 and red 75; 2.0 gives 300,
                    // which is capped to pure red.
                    var val = (int)(map.Data[ind] * 150.0d);

                    if (val > 255)
                        val = 255;

                    // The bytes are written as blue, green, red, so low probabilities look blue
                    // and high ones look red.
                    test_e[bi] = (byte)(255 - val);
                    test_e[bi + 1] = (byte)0;
                    test_e[bi + 2] = (byte)val;
                }
            }
        }

        // we calculate data ourselves and do not want to set the pixels manually, 
        // just copy the array data in the bitmap

        System.Drawing.Bitmap output = new System.Drawing.Bitmap(w, h,
            System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        // Rectangle representing the area of the image
        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, w, h);

        // Lock the bits of the Bitmap.
        System.Drawing.Imaging.BitmapData bmp_d = output.LockBits(rect,
            System.Drawing.Imaging.ImageLockMode.WriteOnly,
            System.Drawing.Imaging.PixelFormat.Format24bppRgb
            );

        // portion in bytes to copy
        int ps = w * 3;
        int stride = bmp_d.Stride;

        // base address from where we start reading
        int read_shift = 0;
        // Source rows advance by the packed width of w * 3 bytes, while destination rows advance
        // by the bitmap's padded stride.
        int r_b = w * 3;
        // base address we will write to
        IntPtr v = bmp_d.Scan0;

        for (var r = 0; r < h; r++)
        {
            System.Runtime.InteropServices.Marshal.Copy(
                    test_e,
                    read_shift,
                    v,
                    ps
                );

            // we use the current pointer + stride
            // stride must be padded to 4 etc
            v = IntPtr.Add(v, stride);

            read_shift += r_b;
        }

        output.UnlockBits(bmp_d);

        return output;
    }

    public static void SaveProbabilityImage(
        int idx, 
        int width, int height,
        PixelBufferDescriptor frame,
        DoubleMatrix fdata,
        string stage_name, string frame_name
        )
    {
        // Only the matrix decides the image; the bitmap is saved with the suffix overload and
        // disposed there.
        var bmp = RenderProbabilityBitmap(fdata);

        SaveBitmap(bmp, stage_name, idx, frame_name);
    }

    public static void SaveMaskedColorImage(
        int idx,
        int width, int height,
        PixelBufferDescriptor frame,
        DoubleMatrix fdata,
        string stage_name, string frame_name
        )
    {
        // The frame supplies the colours and fdata chooses which pixels show; the result is saved
        // and disposed by SaveBitmap.
        var bmp = RenderMaskedColorBitmap(frame, fdata);

        SaveBitmap(bmp, stage_name, idx, frame_name);
    }


    /// <summary>
    /// Save stage data
    /// </summary>
    public static void
        SaveBitmap(
        System.Drawing.Bitmap bitmap,
        string stage,
        int index,
        string suffix
        )
    {
        // The suffix goes between the padded index and the extension, so index 7 with suffix "_a"
        // gives "000007_a.bmp".
        var content_path = OutputPaths.CreateOutputPath(stage, 
                string.Format("{0:D6}" + suffix + ".bmp", index)
                );

        bitmap.Save(content_path, System.Drawing.Imaging.ImageFormat.Bmp);

        bitmap.Dispose();

    }
}
