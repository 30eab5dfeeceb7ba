/*
 * Adapts the detector to IFaceAnalyzer for two inputs: video frames and stored face photos.
 * DetectFaces runs video-mode detection on a BGR24 frame. It turns each pixel box into a rectangle
 * scaled to 0..1 and clamped inside the frame, then pairs it with the face's index and the frame
 * time. CreateIndex decodes a pattern photo, converts it to 24-bit RGB, runs still-image detection
 * and requires exactly one face. Frame errors other than out-of-memory are logged, and the faces
 * already added are returned.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;
using FaceRecognition;
using FaceRecognition.Common;
using FaceRecognition.Server.ThreeDiVi;
using Gardalor.Analysis;

internal class FaceFrameProcessor : IFaceAnalyzer
{
    private readonly ThreeDiViFaceDetector detector;
    public bool IsFaceCountLimited => true;

    public bool IsReady
    {
        get
        {
            return isActive;
        }
    }

    /// <summary>
    /// Never changed after construction, so IsReady always reports true.
    /// </summary>
    readonly bool isActive = true;

    public FaceFrameProcessor(string configFile)
    {
        detector = new ThreeDiViFaceDetector(configFile);
    }

    public List<TrackedFace> DetectFaces(DateTime timestamp, byte[] frame, int width, int height, int stride)
    {
        List<TrackedFace> list = new List<TrackedFace>();

        try
        {
            foreach (DetectedFace i in this.detector.DetectFaces(frame, width, height, stride, false))
            {
                // Example: in a 640x480 frame, a box at X=600, Y=100, W=80, H=60 gives X=0.9375,
                // Y≈0.208, W=0.125, H=0.125. X+W=1.0625 exceeds 1, so the next lines shift X to
                // 0.875.
                Rect keyRect = new Rect((double)i.bounds.X / (double)width, (double)i.bounds.Y / (double)height,
                    (double)i.bounds.Width / (double)width, (double)i.bounds.Height / (double)height);
                if((keyRect.Height + keyRect.Y) > 1) keyRect.Y = 1 - keyRect.Height;
                if ((keyRect.Width + keyRect.X) > 1) keyRect.X = 1 - keyRect.Width;
                // These checks run after the right and bottom shifts. A box wider than the frame
                // first gets a negative X, then X=0, and it still extends past the right edge.
                if (keyRect.X < 0) keyRect.X = 0;
                if (keyRect.Y < 0) keyRect.Y = 0;
                list.Add(new TrackedFace(i.ToFaceIndex(), keyRect, timestamp));
            }
            return list;
        }
#pragma warning disable CC0004 // Catch block cannot be empty
        catch (System.OutOfMemoryException)
        {
            // Out-of-memory is rethrown so the general handler below does not swallow it.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure, including one raised partway through the loop, is logged at debug
            // level and ends the loop, leaving the partial list.
            LogManager.LogDebug("Ошибка в процессе обработки кадра: " + ex.Message);
        }
#pragma warning restore CC0004 // Catch block cannot be empty

        return list;
    }

    public IFaceIndex CreateIndex(FacePattern pattern)
    {
        // An empty list also covers an undecodable photo or a logged detector error, since
        // DetectFacesOnPattern returns no faces in those cases.
        List<DetectedFace> list = DetectFacesOnPattern(pattern);
        if (list.Count == 0) throw new ThreeDiViException("Не смогли найти лицо на изображении");
        if (list.Count > 1) throw new ThreeDiViException("На изображении больше одного лица");
        return list[0].ToFaceIndex();
    }

    public VAPixelFormat GetPixelFormat()
    {
        // Matches the 3-byte-per-pixel row layout that the detector's stride check assumes for
        // frames.
        return VAPixelFormat.VAPixelFormatBGR24;
    }

    public void Dispose()
    {
        this.detector.Dispose();
    }

    private List<DetectedFace> DetectFacesOnPattern(FacePattern pattern)
    {
        List<DetectedFace> list = new List<DetectedFace>();
        System.Drawing.Image im;
        try
        {
            // Image.FromStream throws ArgumentException for data it cannot decode; that case
            // returns an empty list instead of throwing.
            im = System.Drawing.Image.FromStream(new MemoryStream(pattern.CompressedPhoto.Data));
        }
        catch (ArgumentException)
        {
            return list;
        }
        Bitmap bitmap = new Bitmap(im);
        RectangleF area = new RectangleF(0f, 0f, (float)bitmap.Width, (float)bitmap.Height);
        // Cloning to Format24bppRgb gives the 3-byte pixel layout the detector expects, whatever
        // the photo's original format.
        Bitmap bitmap2 = bitmap.Clone(area, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        int stride;
        // GDI+ strides are rounded up to a multiple of 4 bytes, so the detector may have to repack
        // these rows.
        byte[] buffer = this.GetBitmapBytes(bitmap2, out stride);
        try
        {
            // Passes true for isStillImage, unlike the video path, which passes false.
            DetectedFace[] faces = this.detector.DetectFaces(buffer, bitmap.Width, bitmap.Height, stride, true);
            list.AddRange(faces);
        }
        catch (ThreeDiViException ex)
        {
#pragma warning disable CC0004 // Catch block cannot be empty
            // Only ThreeDiViException is caught here; any other exception from detection reaches
            // CreateIndex's caller.
            LogManager.LogDebug("Ошибка при обработке изображений: " + ex.Message);
#pragma warning restore CC0004 // Catch block cannot be empty
        }
        return list;
    }

    private byte[] GetBitmapBytes(Bitmap bitmap, out int stride)
    {
        Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
        BitmapData bitmapData = null;
        byte[] result;
        try
        {
            bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            stride = bitmapData.Stride;
            int byteCount = bitmapData.Stride * bitmap.Height;
            byte[] bytes = new byte[byteCount];
            // Copies Stride*Height bytes, so the padding at the end of each row is kept and
            // matches the reported stride.
            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, bytes, 0, byteCount);
            result = bytes;
        }
        finally
        {
            if (bitmapData != null)
            {
                bitmap.UnlockBits(bitmapData);
            }
        }
        return result;
    }
}
