/*
 * Video transformer that zooms each frame onto a rectangle given in normalised 0..1 frame
 * coordinates. ZoomRect holds the target and is guarded by a lock. TransformFrame reads it and
 * falls back to the full frame unless the source is more than 10% larger than the output in both
 * dimensions. It widens the rectangle to at least the smaller output-to-source ratio, then moves
 * _realZoomRect 10% of the way toward it. While that smoothed rectangle equals the full frame, it
 * returns false and does not call the resizer.
 */
using System;
using System.Drawing;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Services;
using AutoZoom.Client.Visualisator;
using Size = System.Drawing.Size;

class AutoZoomTransformer : IVideoTransformer, IDisposable, ICloneable
{
    private readonly IImageResizer _imageResizer;

    /// <summary>
    /// Each frame, current = 0.1 × target + 0.9 × current. With X at 0 and a target of 0.5, X goes
    /// to 0.05, then 0.095, and so on.
    /// </summary>
    private const double RealRectSmoothingFactor = 0.1;
    /// <summary>
    /// The unit rectangle means no zoom; TransformFrame tests it by exact equality, which the
    /// snapping in SmoothAnimationStep makes reachable.
    /// </summary>
    public static readonly Rect FullFrameRect = new Rect(0, 0, 1, 1);
    /// <summary>
    /// Идеальный прямоугольник без масштабирования, которое можно добиться за одну итерацию.
    /// </summary>
    private readonly object _idealRectLock = new object();
    private Rect _idealZoomRect = FullFrameRect;
    /// <summary>
    /// Прямоугольник фрейма, который в данный момент ложится поверх объектов.
    /// </summary>
    private Rect _realZoomRect = FullFrameRect;
    /// <summary>
    /// Starts false and changes only through SetMode, so a new transformer is disabled until then.
    /// </summary>
    private bool _isEnabled;

    public event EventHandler ModeChanged;

    public AutoZoomTransformer(IImageResizer imageResizer)
    {
        _imageResizer = imageResizer;
    }

    public Rect ZoomRect
    {
        get { lock (_idealRectLock) return _idealZoomRect; }
        set { lock (_idealRectLock) _idealZoomRect = value; }
    }

    protected Rect TransformRect
    {
        get { return _realZoomRect; }
        set { _realZoomRect = value; }
    }

    public float Priority => 0;

    public bool RequiresOriginalImage => false;

    public bool IsEnabled => _isEnabled;

    public bool IsReadOnly => false;

    public VideoTransformerResult TransformFrame(IReferencedImage originalImage, IReferencedImage transformImage)
    {
        Rect rectToFrame = ZoomRect;

        bool needZoom = NeedZoom(originalImage.Size, transformImage.Size);
        if (!needZoom)
        {
            rectToFrame = FullFrameRect;
        }

        rectToFrame = ApproximateToRealRatio(rectToFrame, originalImage.Size, transformImage.Size);

        // _realZoomRect is read and written here without the lock; it carries the animation state
        // from one frame to the next.
        UpdateRealZoomRect(rectToFrame);
        if (_realZoomRect == FullFrameRect)
        {
            return new VideoTransformerResult(false);
        }

        var result = _imageResizer.ZoomRegion(originalImage, transformImage, _realZoomRect);
        return new VideoTransformerResult(result);
    }

    public void SetMode(AutoZoomModes mode)
    {
        // Only FullScreen enables the transformer; NoZoom and MultipleAreas both disable it, and
        // ModeChanged is raised on every call.
        _isEnabled = mode == AutoZoomModes.FullScreen;
        ModeChanged?.Invoke(this, new EventArgs());
    }

    public void Dispose()
    {
    }

    public object Clone()
    {
        // The clone copies the target and the smoothed rectangle but not _isEnabled or ModeChanged
        // subscribers, so it starts disabled.
        var clone = new AutoZoomTransformer(_imageResizer)
        {
            ZoomRect = ZoomRect,
            TransformRect = TransformRect,
        };
        return clone;
    }

    private static bool NeedZoom(Size sourceImageSize, Size targetImageSize)
    {
        // For a 1920×1080 source and 1280×720 output, 1920 > 1408 and 1080 > 792, so the frame is
        // zoomed. For a 1800×1000 output, 1920 > 1980 fails and the full frame is used.
        return sourceImageSize.Width > targetImageSize.Width * 1.1 && sourceImageSize.Height > targetImageSize.Height * 1.1;
    }

    private static Rect ApproximateToRealRatio(Rect rect, Size sourceImageSize, Size targetImageSize)
    {
        // For a 1280×720 output from a 1920×1080 source, both ratios are 0.667. A rectangle of
        // height 0.2 at Y 0.1 grows to 0.667 with delta 0.233, giving Y -0.133, which is clamped
        // to 0.
        var xRatio = (double)targetImageSize.Width / sourceImageSize.Width;
        var yRatio = (double)targetImageSize.Height / sourceImageSize.Height;
        var minRatio = Math.Min(xRatio, yRatio);
        // When the output is larger than the source in both dimensions, the rectangle passes
        // through unchanged.
        if (minRatio > 1)
            return rect;

        if (rect.Height < minRatio)
        {
            var delta = 0.5 * (minRatio - rect.Height);
            rect.Height = minRatio;
            rect.Y -= delta;
            if (rect.Y < 0)
                rect.Y = 0;
            // After growing around the centre and clamping at the top, the rectangle is shifted up
            // if its bottom passes 1. Because minRatio is at most 1, it then fits.
            var yOverhang = 1 - rect.Bottom;
            if (yOverhang < 0)
                rect.Y += yOverhang;
        }
        if (rect.Width < minRatio)
        {
            var delta = 0.5 * (minRatio - rect.Width);
            rect.Width = minRatio;
            rect.X -= delta;
            if (rect.X < 0)
                rect.X = 0;
            var xOverhang = 1 - rect.Right;
            if (xOverhang < 0)
                rect.X += xOverhang;
        }
        // Intersect trims any part that is still outside the unit square.
        rect.Intersect(FullFrameRect);
        return rect;
    }

    private void UpdateRealZoomRect(Rect newRect)
    {
        // Each edge value is smoothed on its own, so position and size converge at the same 10%
        // rate.
        _realZoomRect.X = SmoothAnimationStep(newRect.X, _realZoomRect.X);
        _realZoomRect.Width = SmoothAnimationStep(newRect.Width, _realZoomRect.Width);
        _realZoomRect.Y = SmoothAnimationStep(newRect.Y, _realZoomRect.Y);
        _realZoomRect.Height = SmoothAnimationStep(newRect.Height, _realZoomRect.Height);
    }

    private double SmoothAnimationStep(double value, double originalValue)
    {
        var result = (value * RealRectSmoothingFactor) + (originalValue * (1 - RealRectSmoothingFactor));
        // Values within 0.0001 of 0 or 1 are snapped, so a rectangle heading back to the full
        // frame reaches it exactly; a width of 0.99995 becomes 1.
        if (result < 0.0001)
            result = 0;
        if (1 - result < 0.0001)
            result = 1;
        return result;
    }
}
