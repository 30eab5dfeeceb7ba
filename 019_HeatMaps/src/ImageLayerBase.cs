/*
 * Forms a chain of image layers, each pointing to a parent, and composites them on demand. Render
 * refreshes a layer's own bitmap through the subclass's UpdateBitmap when that bitmap is missing
 * or marked dirty. It then renders the parent and paints its own bitmap onto the parent's result
 * inside ImageBounds. The root returns its own bitmap object, so child layers draw straight onto
 * it.
 */
using System;
using System.Drawing;
using Gardalor;
using Gardalor.Config;

public abstract class ImageLayerBase
{
    protected ImageLayerBase parentLayer;

    public Bitmap layerBitmap;

    protected abstract void UpdateBitmap();

    public ImageLayerBase GetParent()
    {
        return parentLayer;
    }

    public void SetParent(ImageLayerBase parent)
    {
        parentLayer = parent;
        isDirty = true;
    }

    public Bitmap Render()
    {
        if (layerBitmap == null || isDirty)
        {
            UpdateBitmap();
        }

        if (parentLayer == null)
        {
            return layerBitmap;
        }

        Bitmap bitmap = parentLayer.Render();

        if (bitmap != null && layerBitmap != null)
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.DrawImage(layerBitmap, ImageBounds);
            }
        }

        return bitmap;
    }

    public void ReleaseBitmaps()
    {
        // Releases the whole chain: parents are disposed first, recursively up to the root, then
        // this layer's bitmap.
        if (parentLayer != null)
        {
            parentLayer.ReleaseBitmaps();

            if (layerBitmap != null)
                layerBitmap.Dispose();
        }
        else
        {
            if (layerBitmap != null)
                layerBitmap.Dispose();
        }
    }

    protected virtual Rectangle ImageBounds
    {
        get
        {
            if (parentLayer != null && parentLayer.layerBitmap != null)
            {
                // The size comes from the parent's SizeOfPreviousElement; in this base class that
                // recursion ends at the root with an empty size, so a nonzero area depends on an
                // override.
                return new Rectangle(0, 0, parentLayer.SizeOfPreviousElement.Width,
                    parentLayer.SizeOfPreviousElement.Height);
            }

            return new Rectangle();
        }
    }

    protected virtual Size SizeOfPreviousElement
    {
        get
        {
            if (parentLayer != null)
            {
                return parentLayer.SizeOfPreviousElement;
            }

            return new Size();
        }
    }
    /// <summary>
    /// Rotates the given bitmap in place and returns the same instance; null yields null, and any
    /// mode other than the three listed, such as NoFlip, leaves it unchanged.
    /// </summary>
    protected static Bitmap RotateImage(Bitmap image, RotationModes rotationMode)
    {
        if(image == null)
            return null;

        switch (rotationMode)
        {
            case RotationModes.FlipBoth:
                image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                break;
            case RotationModes.FlipVertical:
                image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                break;
            case RotationModes.FlipHorizontal:
                image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                break;
        }

        return image;
    }

    /// <summary>
    /// Picks the rotation configured for the stream the channel archives; an unknown channel or any
    /// other stream type gives NoFlip.
    /// </summary>
    public static RotationModes GetChannelRotationMode(Guid channelId)
    {
        SecChannel channel = AppHost.Config.ChannelsConfig.GetChannel(channelId);

        if (channel == null)
        {
            return RotationModes.NoFlip;
        }

        switch (channel.ArchiveStreamType)
        {
            case StreamTypes.Main:
                return channel.MainStreamRotationMode;
            case StreamTypes.Alt:
                return channel.AltStreamRotationMode;
            default:
                return RotationModes.NoFlip;
        }
    }

    /// <summary>
    /// Starts true so the first Render always builds the layer's bitmap.
    /// </summary>
    protected bool isDirty = true;
}
