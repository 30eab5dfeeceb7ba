/*
 * Turns each incoming video frame into either a pixelated copy or a fully black frame, depending
 * on whether a motion mask is held. TransformFrame tracks the frame size and asks the
 * MaskRequester for a mask and blur level whenever none is held. It then hands off to DrawBlur or
 * DrawStatic. The mask, blur level and frame size are shared with the visualizer's retry timer,
 * which writes them through the public properties, and both draw methods hold _lock while they use
 * the mask.
 */
using System;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Services;
using MotionBlur.Common;

internal sealed class BlurTransformer : IVideoTransformer
{
    private readonly IImageResizer _imageResizer;
    private readonly object _lock;
    private readonly MaskRequester _clientManager;

    /// <summary>
    /// Motion mask indexed [row, column], with one cell for each 8 by 8 block of original-frame
    /// pixels. Null means no mask has been received for the current frame size.
    /// </summary>
    private short[,] _bits;
    private System.Drawing.Size _frameSize;
    private BlurOptions _blurOptions;
    private readonly bool _blurAllowed;

    public bool IsEnabled
    {
        get { return true; }
    }

    public System.Drawing.Size FrameSize
    {
        get { return _frameSize; }
        private set { _frameSize = value; }
    }

    public BlurOptions BlurOptions
    {
        get { return _blurOptions; }
        set { _blurOptions = value; }
    }

    public short[,] MotionMask
    {
        get { lock (_lock) { return _bits; } }
        set { lock (_lock) { _bits = value; } }
    }

    /// <summary>
    /// Set from the visualizer's menu. When false, every frame is reported as not transformed and
    /// neither image is written.
    /// </summary>
    public bool ShowBlur = true;
    public BlurTransformer(MaskRequester clientManager, IImageResizer imageResizer)
    {
        _clientManager = clientManager;
        _imageResizer = imageResizer;
        _lock = new object();
    }

    public float Latency => 0f;

    public bool BlurAllowed => _blurAllowed;

    public bool IsStateful => false;

    public event EventHandler StateChanged;

    public VideoTransformerResult TransformFrame(IReferencedImage originalImage, IReferencedImage transformImage)
    {
        if (!ShowBlur) return new VideoTransformerResult(false);

        // A size change discards the mask because its cells map to the old frame's pixels, so a
        // fresh mask is requested below for the new size.
        if (originalImage.Size != FrameSize)
        {
            _bits = null;
        }
        FrameSize = originalImage.Size;

        // While no mask is held, a synchronous request is made on every frame. A null reply leaves
        // the mask empty, so this frame goes to DrawStatic.
        if (_clientManager != null && _bits == null)
        {
            var analystSettings = _clientManager.GetMaskAndSettings(FrameSize);
            if (analystSettings != null)
            {
                BlurOptions = analystSettings.BlurOptions;
                MotionMask = analystSettings.MotionMask;
            }
        }

        if (_bits == null)
        {
            DrawStatic(originalImage, transformImage);
        }
        else
        {
            DrawBlur(originalImage, transformImage);
        }

        return new VideoTransformerResult(true);
    }

    /// <summary>
    /// Blanks the whole output frame. The frame is scaled first, then all three bytes of every
    /// pixel are set to zero, row by row using Stride, so nothing of the original is shown without
    /// a mask.
    /// </summary>
    private unsafe void DrawStatic(IReferencedImage originalImage, IReferencedImage transformImage)
    {
        try
        {
            lock (_lock)
            {
                var src = transformImage.Size.Width;
                var dstHeight = transformImage.Size.Height;

                _imageResizer.ScaleBgrV(originalImage, transformImage, ScaleQuality.NearestNeighbor);

                using (var destPtr = transformImage.TryGetUnsafeBytes())
                {
                    var dest = (byte*)destPtr.Ptr.ToPointer();
                    for (var r = 0; r < dstHeight; r++)
                    {
                        var rowCursor = r * transformImage.Stride;
                        for (var c = 0; c < src; c++)
                        {
                            var colCursor = rowCursor + c * 3;

                            dest[colCursor] = 0;
                            dest[colCursor + 1] = 0;
                            dest[colCursor + 2] = 0;
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            LogService.GetLoggerForAssembly()?.LogException(ex, "Blur: failed to complete transformation");
        }
    }

    /// <summary>
    /// Scales the frame, then overwrites each output pixel whose mask cell is positive with the
    /// top-left pixel of its square in the original frame. Marked areas appear as flat squares,
    /// while unmarked areas keep the scaled image.
    /// </summary>
    private unsafe void DrawBlur(IReferencedImage originalImage, IReferencedImage transformImage)
    {
        try
        {
            lock (_lock)
            {
                var oWidth = originalImage.Size.Width;
                var oHeight = originalImage.Size.Height;

                var tWidth = transformImage.Size.Width;
                var tHeight = transformImage.Size.Height;

                _imageResizer.ScaleBgrV(originalImage, transformImage, ScaleQuality.NearestNeighbor);

                using (var srcPtr = originalImage.TryGetUnsafeBytes())
                using (var destPtr = transformImage.TryGetUnsafeBytes())
                {
                    var src = (byte*)srcPtr.Ptr.ToPointer();
                    var dest = (byte*)destPtr.Ptr.ToPointer();

                    var squareSize = GetSquareSize(BlurOptions);

                    var skipRow = squareSize * originalImage.Stride;
                    var skipCol = squareSize * 3;

                    for (var r = 0; r < tHeight; r++)
                    {
                        // Output coordinates are mapped back to original-frame coordinates.
                        // Dividing by 8 picks the mask cell, and integer division then
                        // multiplication by squareSize picks the square's top edge. Example:
                        // 1920x1080 into 960x540 with Medium (18): r=100 gives tR=200, mask row 25
                        // and square top row 198; c=50 gives tC=100, mask column 12 and square
                        // left column 90.
                        var tR = r * oHeight / tHeight;
                        var tRow = tR / 8;
                        var oR = tR / squareSize * skipRow;
                        var oRow = r * transformImage.Stride;

                        for (var c = 0; c < tWidth; c++)
                        {
                            var tC = c * oWidth / tWidth;
                            var tCol = tC / 8;

                            // Cells that are zero or negative keep the scaled pixel untouched.
                            if (_bits[tRow, tCol] <= 0)
                            {
                                continue;
                            }

                            var oC = tC / squareSize;
                            var oCol = oRow + c * 3;
                            var oOffset = oR + oC * skipCol;

                            // Copying one source pixel to every output pixel inside a square
                            // produces the pixelated look. The three bytes follow the BGR layout
                            // used by the scaler.
                            dest[oCol] = src[oOffset];
                            dest[oCol + 1] = src[oOffset + 1];
                            dest[oCol + 2] = src[oOffset + 2];
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogService.GetLoggerForAssembly()?.LogException(ex, "Blur: failed to complete transformation");
        }
    }

    /// <summary>
    /// Maps the blur level to the square side in original-frame pixels, so larger squares give
    /// coarser pixelation. Any other value throws, and DrawBlur's handler catches and logs the
    /// exception.
    /// </summary>
    private static int GetSquareSize(BlurOptions option)
    {
        switch (option)
        {
            case BlurOptions.Low:
                return 12;
            case BlurOptions.Medium:
                return 18;
            case BlurOptions.High:
                return 30;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// The clone copies the visibility flag and blur level but not the mask, so it requests its own
    /// mask on its first frame.
    /// </summary>
    public object Clone()
    {
        return new BlurTransformer(_clientManager, _imageResizer)
        {
            ShowBlur = ShowBlur,
            BlurOptions = BlurOptions
        };
    }
}
