/*
 * Declares the contracts for motion activity sources, byte scaling, heat map rendering and a
 * per-camera cache of bitmaps, activity data, visibility flags and statuses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using HeatMaps.Common;

public interface IMotionActivitySource
{
    MotionActivity<double> GetMotionActivity(EventQuery query);
}

public interface IByteScaler
{
    byte ScaleValue(byte[] values, double factor);
}

public interface IHeatMapRenderer
{
    Bitmap RenderMotionActivity(MotionActivity<double> activity, bool fullSize);
    Bitmap RenderLegend(Size size, double scale);
}

public interface IHeatMapCache : IDisposable
{
    Bitmap GetHeatMapBitmap(Guid id);
    /// <summary>
    /// In HeatMapCache, the ref id is replaced with the id whose bitmap is returned when the
    /// requested one is absent.
    /// </summary>
    Bitmap GetBitmapOrFirst(ref Guid id);
    Bitmap GetPreviewBitmap(Guid id);
    Bitmap GetTopLayerBitmap(Guid id);
    Dictionary<Guid, bool> GetVisibilityFlags();
    void PrepareHeatMapImage(HeatMapSettings p);
    /// <summary>
    /// In HeatMapCache this does nothing until PrepareHeatMapImage has created a builder.
    /// </summary>
    void RebuildCaches(HeatMapSettings p);
    MotionActivity<double> GetMotionActivity(Guid id);
    MotionActivity<double> GetMotionActivityOrFirst(ref Guid id);
    HeatMaps.GUI.ReportGenerator.HeatMapStatus GetHeatMapStatus(Guid id);
}
