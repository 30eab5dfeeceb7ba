/*
 * Exposes the heat map cache through IHeatMapCache by forwarding each call unchanged to a private
 * HeatMapCache built in the constructor. Call PrepareHeatMapImage before RebuildCaches, because
 * the inner cache ignores rebuilds until a builder exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor;
using Gardalor.Archiving;
using HeatMaps.Common;

/// <summary>
/// Обертка над кэшем карт тепла
/// </summary>
public class HeatMapCacheFacade : IHeatMapCache, IDisposable
{
    private readonly HeatMapCache _cache;

    public HeatMapCacheFacade(IArchiveEventsReader reader, IPluginsConfigReader config, ArchiveIntervalProvider intervalProvider = null)
    {
        // The inner constructor takes the interval provider before the config, so the arguments
        // are reordered here, and a null interval provider is passed on as is.
        _cache = new HeatMapCache(reader, intervalProvider, config);
    }

    public void Dispose()
    {
        _cache.Dispose();
    }

    public Bitmap GetHeatMapBitmap(Guid id)
    {
        return _cache.GetHeatMapBitmap(id);
    }

    /// <summary>
    /// When the given id has no bitmap, the inner cache may overwrite id with the key of the first
    /// cached bitmap.
    /// </summary>
    public Bitmap GetBitmapOrFirst(ref Guid id)
    {
        return _cache.GetBitmapOrFirst(ref id);
    }

    public Bitmap GetPreviewBitmap(Guid id)
    {
        return _cache.GetPreviewBitmap(id);
    }

    public Bitmap GetTopLayerBitmap(Guid id)
    {
        return _cache.GetTopLayerBitmap(id);
    }

    public Dictionary<Guid, bool> GetVisibilityFlags()
    {
        return _cache.GetVisibilityFlags();
    }

    public void PrepareHeatMapImage(HeatMapSettings p)
    {
        _cache.PrepareHeatMapImage(p);
    }

    public void RebuildCaches(HeatMapSettings p)
    {
        _cache.RebuildCaches(p);
    }

    public MotionActivity<double> GetMotionActivity(Guid id)
    {
        return _cache.GetMotionActivity(id);
    }

    public MotionActivity<double> GetMotionActivityOrFirst(ref Guid id)
    {
        return _cache.GetMotionActivityOrFirst(ref id);
    }

    public HeatMaps.GUI.ReportGenerator.HeatMapStatus GetHeatMapStatus(Guid id)
    {
        return _cache.GetHeatMapStatus(id);
    }
}
