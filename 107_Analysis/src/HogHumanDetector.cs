/*
 * Detects people in a frame by handing the image, plus the motion areas to search, to a native
 * classifier and turning its hits into DetectedHuman objects. Initialize must run first, because
 * it creates the classifier and stores the settings used later in the height check. ClassifyFrame
 * upscales small frames, expands each motion rectangle and normalises it to the 0..1 range of the
 * motion map, and pins the frame bytes for the native call. It then maps the normalised result
 * rectangles back to pixels of the processed frame and keeps only those that pass the height
 * check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor;
using Gardalor.Analysis;
using Analysis.Bricks;

public class HogHumanDetector : IDisposable, IHumanClassifier
{
    private CascadeSettings settings;
    private CVHogSvmHumanClassifier hogClassifier;
    /// <summary>
    /// Created lazily on the first frame and sized from that frame's stride times height, with
    /// three times that as total capacity; later frames reuse it even if their size differs.
    /// </summary>
    private IBytesMemoryManager memoryManager;
    private const double MinFrameWidth = 550d;
    private const double MinFrameHeight = 400d;
    private const double ScanStep = 0.5;
    private const double DefaultThreshold = 0d;
    private const double HeightTolerance = 0.9;
    /// <summary>
    /// Fraction of a motion rectangle's height added above and below it before the search,
    /// truncated to whole map cells.
    /// </summary>
    private const double VerticalMargin = 0.25;
    /// <summary>
    /// Fraction of a motion rectangle's width added on the left and on the right, so the widened
    /// area is up to 2.8 times the original width.
    /// </summary>
    private const double HorizontalMargin = 0.9;
    private const double MaxHeightRatio = 1.8;

    public void Initialize(CascadeSettings cascadeSettings)
    {
        hogClassifier = new CVHogSvmHumanClassifier();
        settings = cascadeSettings;
        // The classifier gets the scale bounds from the settings through this TimedRegion, with
        // MaxScaleY as Start and MinScaleY as End.
        TimedRegion initializableParameters = new TimedRegion
        {
            Start = settings.MaxScaleY,
            End = settings.MinScaleY
        };

        hogClassifier.Initialize(initializableParameters);
    }

    public List<DetectedObjectBase> ClassifyFrame(ImageData image, MotionMap motionMap, out ImageData processedImage)
    {
        List<DetectedObjectBase> detections = new List<DetectedObjectBase>();
        List<System.Windows.Rect> regions = new List<System.Windows.Rect>();
        // Stays 0 when motion regions are given; set to 1 when there is no motion map, in which
        // case the rectangle array passed on is empty.
        byte searchWholeFrame = 0;
        Size size = new Size(image.Size.Width, image.Size.Height);

        // Frames smaller than 550x400 in either dimension are enlarged by the smaller ratio,
        // so the aspect ratio is kept. Example: 640x360 gives a factor of min(1.16, 0.9) = 0.9,
        // which yields 711x400.
        if (size.Width < MinFrameWidth || size.Height < MinFrameHeight)
        {
            double factor = Math.Min((double)image.Size.Width / MinFrameWidth, (double)image.Size.Height / MinFrameHeight);
            size.Width = (int)Math.Round((double)image.Size.Width / factor);
            size.Height = (int)Math.Round((double)image.Size.Height / factor);
            image = ImageResizer.ResizeImage(image, size, IppScaleQuality.ippResultQualityHigh);
        }

        // Callers get back the possibly resized image, and the returned rectangles are in its
        // pixel coordinates, not those of the input frame.
        processedImage = image;

        if (motionMap != null)
        {
            // The regions come back normalised to the motion map size, so they stay valid whatever
            // resize was applied to the frame above.
            regions = ExpandMotionRegions(motionMap);
        }
        else
        {
            searchWholeFrame = 1;
        }

        try
        {
            int bufferSize = image.Stride * image.Size.Height;
            if (memoryManager == null)
            {
                memoryManager = BytesMemoryManagers.Create((long)(bufferSize * 3), bufferSize);
            }

            // The nesting order matters: the pinned bytes must outlive the image view, and the raw
            // pointer in SafeImage is valid only inside the innermost using block.
            using (IReferencedBytes referencedBytes = memoryManager.CreateReferencedBytesFrom(image.Data))
            {
                using (IImageView safeImageData = new ReferencedImage(image.Timestamp, image.Size, image.Stride, image.BitPerPixel, referencedBytes))
                {
                    using (IUnsafeBytes unsafeBytes = safeImageData.TryGetUnsafeBytes())
                    {
                        SafeImage safeImage = new SafeImage(unsafeBytes.Ptr, image.Size.Width, image.Size.Height, image.Stride, (ulong)((long)image.Timestamp.Ticks));
                        MotionVector[] rects = new MotionVector[regions.Count];
                        int index = 0;

                        // Each normalised rectangle is packed into a MotionVector: Position holds
                        // its X and Y, and Velocity holds its width and height.
                        foreach (System.Windows.Rect rect in regions)
                        {
                            rects[index].Position.X = (float)rect.X;
                            rects[index].Position.Y = (float)rect.Y;
                            rects[index].Velocity.X = (float)rect.Width;
                            rects[index].Velocity.Y = (float)rect.Height;
                            index++;
                        }

                        using (SafeRectArray safeRectArray = new SafeRectArray(rects))
                        {
                            SafeClassificationData safeInput = new SafeClassificationData(safeImage, searchWholeFrame, safeRectArray);
                            SafeClassificationResult safeClassificationResult = (SafeClassificationResult)hogClassifier.Process(safeInput);

                            if (safeClassificationResult.ResponseCount != 0)
                            {
                                for (int i = 0; i < safeClassificationResult.ResponseCount; i++)
                                {
                                    Size frameSize = processedImage.Size;
                                    MotionVector region = safeClassificationResult[i].Rect;
                                    System.Windows.Rect pixelRect = ToPixelRect(region, frameSize);

                                    // Hits whose pixel top and height fail the perspective check
                                    // against the processed frame height are dropped.
                                    if (GeometryChecks.IsHeightConsistent(
                                        (int)pixelRect.Y, (int)pixelRect.Height, HeightTolerance, processedImage.Size.Height,
                                        settings.IntegralImageSource, MaxHeightRatio))
                                    {
                                        DetectedHuman detection = new DetectedHuman(
                                            pixelRect, 1.0, 0, safeClassificationResult[i].Score)
                                            {
                                                IsMarked = false
                                            };

                                        detections.Add(detection);
                                    }
                                }

                                hogClassifier.DisposeResult(safeClassificationResult);
                            }
                        }
                    }
                }
            }
        }
        catch (System.Runtime.InteropServices.SEHException)
        {
            throw;
        }

        return detections;
    }

    /// <summary>
    /// Turns a normalised rectangle into pixels by multiplying by the frame size. Example: Position
    /// (0.25, 0.1) and Velocity (0.1, 0.5) on an 800x400 frame give x 200, y 40, width 80, height
    /// 200.
    /// </summary>
    private System.Windows.Rect ToPixelRect(MotionVector region, Size frameSize)
    {
        Vector2 origin = region.Position;
        Point22 extent = region.Velocity;
        float x = origin.X * (float)frameSize.Width;
        float y = origin.Y * (float)frameSize.Height;
        float width = extent.X * (float)frameSize.Width;
        float height = extent.Y * (float)frameSize.Height;
        return new System.Windows.Rect(x, y, width, height);
    }

    private static List<System.Windows.Rect> ExpandMotionRegions(MotionMap motionMap)
    {
        List<System.Windows.Rect> regions = new List<System.Windows.Rect>();
        int count = motionMap.motionObjects.Count;

        for (int i = 0; i < count; i++)
        {
            System.Windows.Rect rect = motionMap.motionObjects[i].GetRect();
            System.Windows.Rect item = ExpandNormalized(new Size(motionMap.Width, motionMap.Height), rect);
            regions.Add(item);
        }

        return regions;
    }

    /// <summary>
    /// Widens the rectangle, clamps it to the map and divides by the map size. Example: on a
    /// 160x120 map, x 40, y 30, 20x40 gets an 18-cell side margin and a 10-cell vertical margin,
    /// giving 22..78 by 20..80. That normalises to (0.1375, 0.1667, 0.35, 0.5).
    /// </summary>
    private static System.Windows.Rect ExpandNormalized(Size mapSize, System.Windows.Rect rect)
    {
        double width = rect.Width;
        double height = rect.Height;
        double left = rect.X;
        double right = rect.Right;
        double top = rect.Y;
        double bottom = rect.Bottom;
        left -= (int)(width * HorizontalMargin);
        right += (int)(width * HorizontalMargin);
        top -= (int)(height * VerticalMargin);
        bottom += (int)(height * VerticalMargin);
        left = Math.Max(left, 0d);
        top = Math.Max(top, 0d);
        // Clamping uses the last cell index, so a rectangle touching the right or bottom edge ends
        // one cell short of 1.0 after normalising.
        right = Math.Min(right, (double)(mapSize.Width - 1));
        bottom = Math.Min(bottom, (double)(mapSize.Height - 1));
        System.Windows.Rect result = new System.Windows.Rect(left / (double)mapSize.Width, top / (double)mapSize.Height,
                                                            (right - left) / (double)mapSize.Width,
                                                            (bottom - top) / (double)mapSize.Height);
        return result;
    }

    public void Dispose()
    {
        if (hogClassifier != null)
        {
            ((IClassifierHandle)hogClassifier).Dispose();
        }
    }
}
