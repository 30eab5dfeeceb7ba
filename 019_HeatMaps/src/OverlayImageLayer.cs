/*
 * Supplies a layer whose bitmap is one video frame read from the archive for a channel time range,
 * turned to the channel's configured rotation. The constructor and SetTimeRange set a redraw flag.
 * UpdateBitmap, called from the base Render, fetches and rotates a new frame only while that flag
 * is set; otherwise it just clears the dirty mark. A failed fetch leaves the layer's bitmap null,
 * so Render returns the parent's image without drawing on it.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using HeatMaps.Logic;

public class OverlayImageLayer : ImageLayerBase
{
    private ChannelTimeRange _timeRange;

    /// <summary>
    /// Separate from the base isDirty: a parent change marks the layer dirty but does not set this,
    /// so the same frame is kept.
    /// </summary>
    private bool _needToRedraw;

    private readonly Guid _heatMapId = new Guid("FD3429DE-17BF-40E6-B30D-B1B04811926A");

    public OverlayImageLayer(ImageLayerBase parent, ChannelTimeRange timeRange)
    {
        parentLayer = parent;
        _timeRange = timeRange;

        _needToRedraw = true;
    }

    public void SetTimeRange(ChannelTimeRange timeRange)
    {
        // A null range or the very same range object is ignored, so nothing is fetched again; a
        // different object holding equal times still triggers a refetch.
        if (timeRange != null && !ReferenceEquals(timeRange, _timeRange))
        {
            _timeRange = timeRange;

            isDirty = true;
            _needToRedraw = true;
        }
    }

    protected override void UpdateBitmap()
    {
        if (_needToRedraw)
        {
            layerBitmap = GetHdFrameFromArchive(_timeRange.StartTime, _timeRange.EndTime, _timeRange.ChannelId);

            var rotationMode = GetChannelRotationMode(_timeRange.ChannelId);
            // Rotation is applied after every fetch, so the stored bitmap is already in the
            // channel's orientation.
            layerBitmap = RotateImage(layerBitmap, rotationMode);

            _needToRedraw = false;
        }

        isDirty = false;
    }

    private Bitmap GetHeatMapBackgroundFromDb(ChannelTimeRange timeRange)
    {
        try
        {
            using (IArchiveEventsReader reader = AppHost.CreateEventsReader())
            {
                bool onlyAlarms = false;
                DateTime? startDate = timeRange.StartTime;
                DateTime? endDate = timeRange.EndTime;
                string proprietorProperty = null;
                List<Guid> cameraIds = new List<Guid> { timeRange.ChannelId };
                FindSpecialEventsResult findSpecialEventsResult = reader.FindSpecialEvents(new SpecialEventsSearchParams(cameraIds.ToSelectedItemsStrict(), _heatMapId, SelectedItems<EventCategories>.CreateAll(), startDate, endDate, onlyAlarms, 0, 100, proprietorProperty, null));

                if (findSpecialEventsResult != null && findSpecialEventsResult.Events.Length > 0)
                {
                    HeatMapBackgroundEvent backgroundEvent = (HeatMapBackgroundEvent) findSpecialEventsResult.Events[0].RawEvent;

                    if (backgroundEvent != null)
                    {
                        return ImageConverter.ToBitmap(backgroundEvent.Width, backgroundEvent.Height, backgroundEvent.Data);
                    }
                }

                return GetHdFrameFromArchive(timeRange.StartTime, timeRange.EndTime, timeRange.ChannelId);
            }
        }
        catch (Exception e)
        {
            AppLogger.Error(e, "");
        }

        return null;
    }

    /// <summary>
    /// Opens a decoder and an archive frame reader for the channel and asks for the next frames
    /// from the start time. It decodes the frame only if the batch holds a video frame. Any other
    /// result, a null decode or an exception (which is logged) gives null.
    /// </summary>
    private Bitmap GetHdFrameFromArchive(DateTime start, DateTime end, Guid channelId)
    {
        try
        {
            // The decoder, frame reader, batch and decoded frame all live only inside these using
            // blocks.
            using (VideoFrameDecoder videoFrameDecoder = ServiceHost.GetInstance().GetService<VideoDecodeOptions>().CreateDecoder(false))
            {
                //открываем соединение с архивом на чтение кадров
                using (var framesReader = new ArchiveFrameSource(ServiceHost.GetInstance().GetService<ArchiveSearchService>(), channelId, null, null, false))
                {
                    // получаем следующий кадр
                    using (FrameBatch frames = framesReader.GetNextFrames(true, 1, false, false, 1, 15000, Guid.Empty, SearchTypes.Frame, date: start, crashOnALotOfTime: false, doNotCrashOnZeroTimeAtStart: false, isMultispectrScreenshotNeeded: false))
                    {
                        if (frames != null && frames.FrameType == FrameTypes.Video && frames.frame != null && frames.frame.FrameWrapper.IsVideoFrame())
                        {
                            // декодируем кадр и получаем битмап
                            using (DecodedVideoFrame decodedFrame = videoFrameDecoder.DecodeVideoFrame(frames.frame, true))
                            {
                                if (decodedFrame != null)
                                {
                                    return decodedFrame.GetBitmap();
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            AppLogger.Error(e, "");
        }

        return null;
    }
}
