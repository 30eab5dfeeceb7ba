/*
 * Composes heat-map images from a chain of layers, each linked through previousLayer. Subclasses
 * fill ModelImage in Render. ComposeImage walks the chain from this layer down, rendering and
 * collecting each image with its target rectangle. It then draws them in reverse onto the deepest
 * layer's image. While walking, it checks the data and the schedule of smooth heat-map layers and
 * the presence of archive images. It overlays a warning banner when a check fails. Sizes come from
 * the deepest layer that overrides ImageSize, reached through recursive lookups along the chain.
 */
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;
using HeatMaps.Common;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Localization;

public abstract class HeatMapLayer : IDisposable
{
    protected HeatMapLayer previousLayer;
    public Bitmap ModelImage;
    /// <summary>
    /// This starts true so the first ComposeImage renders. Setters in this class and its subclasses
    /// set it again to force a new render.
    /// </summary>
    protected bool needsRedraw = true;

    protected abstract void Render();

    public HeatMapLayer GetPreviousLayer()
    {
        return previousLayer;
    }

    public void SetPreviousLayer(HeatMapLayer layer)
    {
        previousLayer = layer;
        needsRedraw = true;
    }

    /// <summary>
    /// This layer renders only when its image is missing or stale. Each previous layer renders on
    /// every call. images[k] and rects[k] must stay paired, so both walks below skip exactly the
    /// same layers.
    /// </summary>
    public Bitmap ComposeImage(bool redObjectsOnlyMode)
    {
        List<Bitmap> images = new List<Bitmap>();
        List<Rectangle> rects = new List<Rectangle>();

        if ((ModelImage == null) || needsRedraw)
        {
            Render();
        }

        images.Add(ModelImage);

        HeatMapLayer curModel = previousLayer;

        bool isHeatMapExist = true;
        bool isArchiveExist = true;
        bool isTimeCorrect = true;

        int infoItemIdx = -1;

        while (curModel != null)
        {
            // In red-objects-only mode, archive image layers are left out entirely.
            if (redObjectsOnlyMode && (curModel is HeatMapImageProvider)) 
            {
                curModel = curModel.previousLayer;
                continue;
            }

            curModel.Render();

            Bitmap img = curModel.ModelImage;

            images.Add(img);

            if (curModel is SmoothHeatMapModel)
            {
                SmoothHeatMapModel curActivityModel = (SmoothHeatMapModel)curModel;

                if (curActivityModel.Activity == null)
                {
                    isHeatMapExist = false;
                }

                if (!CheckScheduleTime(curActivityModel.GetSchedule()))
                {
                    isTimeCorrect = false;
                    img = null;
                }
            }

            if (curModel is HeatMapImageProvider)
            {
                // This keeps the index of the last archive provider reached, which is the deepest
                // one in the chain.
                infoItemIdx = images.Count - 1;

                if (img == null)
                {
                    isArchiveExist = false;
                }
            }

            curModel = curModel.previousLayer;
        }


        // A layer's rectangle starts at the origin and takes the previous layer's image size, so
        // upper images are stretched to the base size. maxWidth is taken from these rectangles to
        // centre the banner.
        rects.Add(Bounds);
        curModel = previousLayer;
        int maxWidth = 0;

        while (curModel != null)
        {
            if ((redObjectsOnlyMode && (curModel is HeatMapImageProvider)))
            {
                curModel = curModel.previousLayer;
                continue;
            }

            Rectangle rect = curModel.Bounds;
            rects.Add(rect);
            if (rect.Width > maxWidth)
            {
                maxWidth = rect.Width;
            }

            curModel = curModel.previousLayer;
        }

        string str = "";
        Bitmap infoString = null;
        // Only one message is shown, in this priority: wrong schedule time, then no archive, then
        // no data.
        if (!(isHeatMapExist & isArchiveExist & isTimeCorrect))
        {
            if (!isTimeCorrect) 
            {
                str = Strings.Plugins.HeatMaps.WarnWrongTime;
               
                if (infoItemIdx != -1)
                {
                    // With a wrong time, the archive image is dropped so the drawing loop skips
                    // it.
                    images[infoItemIdx] = null;
                }
            }
            else if (!isArchiveExist)
            {
                str = Strings.Plugins.HeatMaps.WarnNoArchive;
            }
            else if (!isHeatMapExist)
            {
                str = Strings.Plugins.HeatMaps.WarnNoData;
            }

            infoString = new Bitmap(400, 60);
            // The 400x60 banner is centred on the widest rectangle at y=100. For example, maxWidth
            // 1280 puts it at x=440. Its fill has alpha 150 over black, so the picture below stays
            // partly visible.
            Rectangle infoRect = new Rectangle(maxWidth / 2 - infoString.Width / 2, 100, 
                infoString.Width, infoString.Height);
            RectangleF textRect = new RectangleF(0, 4, infoRect.Width, infoRect.Height - 4);
            Font fnt = new Font("Lucida Console", 12, GraphicsUnit.Pixel);

            using (Graphics g = Graphics.FromImage(infoString))
            {
                g.Clear(Color.FromArgb(150, 0, 0, 0));
                g.DrawString(str, fnt, Brushes.White, textRect);
            }
            fnt.Dispose();

            // Inserting at index 0 of both lists makes the banner the last thing drawn, so it
            // lands on top.
            images.Insert(0, infoString);
            rects.Insert(0, infoRect);
        }

        // The deepest collected image is the canvas. The others are drawn onto this same bitmap,
        // from the deepest upward, so the result is that layer's own ModelImage, changed in place.
        // Null entries are skipped, and a null canvas means nothing is drawn.
        Bitmap finalBitmap = images[images.Count - 1];

        Graphics fg;

        for (int i = images.Count - 2; i >= 0; i--)
        {
            Bitmap bm = images[i];
            Rectangle rect = rects[i];
            if ((bm != null) && (finalBitmap != null))
            {
                fg = Graphics.FromImage(finalBitmap);
                fg.DrawImage(bm, rect);
                fg.Dispose();
            }
        }

        // The banner has already been drawn into the canvas, so its bitmap can be released.
        if (infoString != null)
        {
            infoString.Dispose();
        }

        return finalBitmap;
    }

    /// <summary>
    /// Returns false when the query's local time-of-day interval misses the window built from
    /// Offset/MinSeverity and PageSize/TimeoutSeconds. It also returns false when no day in the
    /// query falls on a day allowed by Filters.
    /// </summary>
    private bool CheckScheduleTime(EventQuery setting)
    {
        int startMin = setting.StartTime.ToLocalTime().Hour * 60 + setting.StartTime.ToLocalTime().Minute;
        int endMin = setting.EndTime.ToLocalTime().Hour * 60 + setting.EndTime.ToLocalTime().Minute;

        // An end at or before the start is taken as the next day. For example, 22:00 to 02:00
        // gives 1320 to 120+1440 = 1560.
        if (endMin <= startMin) 
        {
            endMin += 24 * 60;
        }

        int scheduleStart = setting.Offset * 60 + setting.MinSeverity;
        int scheduleEnd = setting.PageSize * 60 + setting.TimeoutSeconds;

        // A span of a day or more counts as covering the window. So does a wrapped interval that
        // overlaps the window shifted by one day. Either case overrides the two rejections below.
        bool coversWindow = (setting.EndTime - setting.StartTime).TotalDays >= 1
            || (endMin > scheduleStart + 24 * 60 && startMin < scheduleEnd + 24 * 60);

        if (endMin <= scheduleStart && !coversWindow) 
        {
            return false;
        }

        if (startMin >= scheduleEnd && !coversWindow) 
        {
            return false;
        }

        DateTime time = setting.StartTime.ToLocalTime();
        bool isSelectedDayOfWeek = false;

        // Steps one day at a time from the local start while still before the local end. A null
        // Filters accepts any day. Otherwise one day whose DayOfWeek number, with Sunday as 0, is
        // listed is enough. A start at or after the end never enters the loop and yields false.
        while (time < setting.EndTime.ToLocalTime())
        {
            if (setting.Filters == null || setting.Filters.Contains((int)time.DayOfWeek)) 
            {
                isSelectedDayOfWeek = true;
                break;
            }

            time = time + TimeSpan.FromDays(1);
        }

        if (!isSelectedDayOfWeek) 
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Disposing a layer disposes every layer below it first, through recursion, then its own
    /// image. Layers in a chain must not be disposed one by one as well.
    /// </summary>
    public void Dispose()
    {
        if (previousLayer != null)
        {
            previousLayer.Dispose();

            if (ModelImage != null)
            {
                ModelImage.Dispose();
            }
        }
        else if (ModelImage != null) 
        {
            ModelImage.Dispose();
        }
    }

    /// <summary>
    /// Without a previous layer, or when that layer has no image, this is an empty rectangle at the
    /// origin.
    /// </summary>
    protected virtual Rectangle Bounds
    {
        get 
        {
            return previousLayer != null && previousLayer.ModelImage != null ? 
                new Rectangle(0, 0, previousLayer.ImageSize.Width, previousLayer.ImageSize.Height) : 
                default(Rectangle);
        }
    }

    /// <summary>
    /// Recurses down the chain until a layer overrides it. A chain with no such layer yields an
    /// empty size.
    /// </summary>
    protected virtual Size ImageSize
    {
        get 
        {
            return previousLayer != null ?  previousLayer.ImageSize : default(Size); 
        }
    }

    /// <summary>
    /// A null or 1x1 image returns null. Otherwise the bitmap is rotated in place and the same
    /// object is returned. Modes not listed leave it unrotated.
    /// </summary>
    protected static Bitmap RotateImage(Bitmap image, RotationModes rotationMode)
    {
        if ((image == null) || ((image.Width == 1) && (image.Height == 1)))
        {
            return null;
        }

        switch (rotationMode)
        {
            case RotationModes.Rotate180:
                image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                break;
            case RotationModes.Rotate270:
                image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                break;
            case RotationModes.Rotate90:
                image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                break;
        }

        return image;
    }

    /// <summary>
    /// Returns the rotation set for whichever stream, main or alternate, the channel archives. An
    /// unknown channel or another stream type gives no rotation.
    /// </summary>
    public static RotationModes GetChannelRotationMode(
        IPluginsConfigReader pluginsConfigReader, Guid channelId)
    {
        IChannelDescription channel = pluginsConfigReader.FindChannel(channelId);

        if (channel == null)
        {
            return RotationModes.None; 
        }

        switch (channel.ArchiveStreamType)
        {
            case StreamTypes.Main:
                return channel.MainStreamRotationMode;
            case StreamTypes.Alt:
                return channel.AltStreamRotationMode;
            default:
                return RotationModes.None;
        }
    }
}
