/*
 * Composites report images from a chain of layers, each holding a parent link and its own
 * generated bitmap. GetBitmap regenerates a layer when it has no bitmap or needsRefresh is set,
 * then asks the parent for its bitmap and draws its own output over it, stretched to the parent's
 * size. The layer without a parent returns its own OutputBitmap, so every overlay is drawn into
 * that root bitmap in place. SolidColorLayer serves as such a root and supplies the size that
 * ImageSize passes down the chain.
 */
using Gardalor;
using Gardalor.Config;
using System;

public abstract class ImageLayer
{
    protected ImageLayer parentLayer = null;

    public ImageLayer GetParent()
    {
        return parentLayer;
    }

    public void SetParent(ImageLayer value)
    {
        parentLayer = value;

        needsRefresh = true;
    }

    public System.Drawing.Bitmap OutputBitmap = null;

    public System.Drawing.Bitmap GetBitmap()
    {
        if (OutputBitmap == null || needsRefresh)
            Generate();

        if (parentLayer == null)
            return OutputBitmap;


        System.Drawing.Bitmap res = parentLayer.GetBitmap();

        if (res != null && OutputBitmap != null)
        {
            using (var g = System.Drawing.Graphics.FromImage(res))
            {
                // Bounds is empty unless the parent already has a bitmap. Otherwise it spans the
                // size taken from the root of the chain, so the overlay is scaled to cover the
                // whole background.
                g.DrawImage(OutputBitmap, Bounds);
            }
        }
        return res;
    }

    public void DisposeImages()
    {
        if (parentLayer != null)
        {
            // Disposes the chain from this layer upward, parents first, and then this layer's own
            // bitmap.
            parentLayer.DisposeImages();

            if (OutputBitmap != null)
                OutputBitmap.Dispose();
        }
        else
        {
            if (OutputBitmap != null)
                OutputBitmap.Dispose();
        }
    }

    protected virtual System.Drawing.Rectangle Bounds
    {
        get
        {
            if (parentLayer != null && parentLayer.OutputBitmap != null)
                return new System.Drawing.Rectangle(0, 0, parentLayer.ImageSize.Width, parentLayer.ImageSize.Height);

            return new System.Drawing.Rectangle();
        }
    }

    protected virtual System.Drawing.Size ImageSize
    {
        get
        {
            if (parentLayer != null)
                return parentLayer.ImageSize;

            return new System.Drawing.Size();
        }
    }

    protected abstract void Generate();

    #region rotate images

    protected static System.Drawing.Bitmap RotateImage(System.Drawing.Bitmap image, RotationModes rotationMode)
    {
        // RotateFlip works on the given bitmap itself, so the same instance is returned.
        // MR_ROTATE_0, or any value not listed, leaves the bitmap unchanged.
        if (image == null)
            return null;

        switch (rotationMode)
        {
            case RotationModes.MR_ROTATE_180:
                image.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                break;

            case RotationModes.MR_ROTATE_270:
                image.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                break;

            case RotationModes.MR_ROTATE_90:
                image.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                break;
        }
        return image;
    }
    public static RotationModes GetChannelRotationMode(IPluginsConfigReader pluginsConfigReader, Guid channelId)
    {
        // An unknown channel, or a stream type other than Main or Alternative, means no rotation.
        var info = pluginsConfigReader.FindChannel(channelId);
        if (info == null)
            return RotationModes.MR_ROTATE_0;

        switch (info.ArchiveStreamType)
        {
            case StreamTypes.Main:
                return info.MainStreamRotationMode;
            case StreamTypes.Alternative:
                return info.AltStreamRotationMode;
            default:
                return RotationModes.MR_ROTATE_0;
        }
    }
    #endregion
    protected bool needsRefresh = true;
}

public class SolidColorLayer : ImageLayer
{
    private System.Drawing.Size _size;
    private System.Drawing.Color _backgroundColor;
    public SolidColorLayer(System.Drawing.Size size, System.Drawing.Color back)
    {
        _size = size;
        _backgroundColor = back;

        parentLayer = null;
    }

    protected override System.Drawing.Size ImageSize
    {
        get
        {
            return _size;
        }
    }

    public void SetSize(System.Drawing.Size value)
    {
        _size = value;

        needsRefresh = false;
    }
    public void SetColor(System.Drawing.Color value)
    {
        _backgroundColor = value;

        needsRefresh = false;
    }

    protected override void Generate()
    {
        // A zero width or height, as in a default Size, makes the Bitmap constructor throw
        // ArgumentException.
        OutputBitmap = new System.Drawing.Bitmap(_size.Width, _size.Height);
        needsRefresh = false;
    }
}
