/*
 * Renders and holds heat-map images and thumbnails for each camera. ApplyOptions builds one
 * MotionActivityCache for the query and records its per-camera activity flags. For each id in the
 * settings it then points Query.ChannelId at that camera and calls GetHeatMapInner and
 * GetHeatMapSmallInner. Each of those assembles a chain of ImageLayer objects and asks the top one
 * for a bitmap. Chains are kept in _dicPainter by camera and reused on later passes, so existing
 * layers are updated rather than rebuilt. The getters only read the dictionaries that ApplyOptions
 * fills, and they return null before the first pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;

public class HeatMapImageCache : IImageRepository, IDisposable
    {
    private readonly IArchiveEventsReader _archiveEventsReader;
    private readonly IPluginsConfigReader _pluginsConfigReader;
    /// <summary>
    /// Holds the top layer of the latest chain for each camera; following GetParent from it reaches
    /// every layer beneath, down to the base colour layer.
    /// </summary>
    private readonly Dictionary<Guid, ImageLayer> _dicPainter;
    private readonly Dictionary<Guid, Bitmap> _dicBitmaps;
    private readonly Dictionary<Guid, Bitmap> _dicSmallBitmaps;
    /// <summary>
    /// The same instance is cleared and refilled on every ApplyOptions call.
    /// </summary>
    private readonly Dictionary<Guid, bool> _lastHasEventsForCamera;

    public HeatMapImageCache(IArchiveEventsReader ae, IPluginsConfigReader pluginsConfigReader)
        {
        _archiveEventsReader = ae;
        _pluginsConfigReader = pluginsConfigReader;
        _dicPainter = new Dictionary<Guid, ImageLayer>();
        _dicBitmaps = new Dictionary<Guid, Bitmap>();
        _dicSmallBitmaps = new Dictionary<Guid, Bitmap>();
        _lastHasEventsForCamera = new Dictionary<Guid, bool>();
        }

    public Bitmap GetHeatMap(Guid cameraId)
        {
        return _dicBitmaps.ContainsKey(cameraId) ? _dicBitmaps[cameraId] : null;
        }

    public Bitmap GetThumbnail(Guid cameraId)
        {
        return _dicSmallBitmaps.ContainsKey(cameraId) ? _dicSmallBitmaps[cameraId] : null;
        }

    /// <summary>
    /// This returns the live dictionary rather than a copy, so a caller that holds it sees its
    /// contents replaced by the next ApplyOptions.
    /// </summary>
    public Dictionary<Guid, bool> GetImageFlags()
        {
        return _lastHasEventsForCamera;
        }

    /// <summary>
    /// When cameraId has no image but others exist, this falls back to the first entry in the
    /// dictionary's enumeration order. It writes that entry's key back through the ref parameter so
    /// the caller learns which camera it got. With no images at all it returns null and leaves
    /// cameraId unchanged.
    /// </summary>
    public Bitmap FindImage(ref Guid cameraId)
        {
        Bitmap res = GetHeatMap(cameraId);
        if (res == null && _dicBitmaps != null && _dicBitmaps.Count > 0)
            {
            cameraId = _dicBitmaps.FirstOrDefault().Key;
            return _dicBitmaps.FirstOrDefault().Value;
            }
        return res;
        }

    /// <summary>
    /// The stored chain is rebuilt from the bottom up: base colour, archive background, heat map,
    /// then the optional legend and optional header. Each reused layer is relinked onto the one
    /// below it. For example, a chain header→legend→heat map→background→base rendered with
    /// IsShowLegend false becomes header→heat map→background→base, and the legend layer is simply
    /// left out.
    /// </summary>
    private Bitmap GetHeatMapInner(ImageRenderParameters dialogSettings, IMotionActivitySource activitySource)
        {
        if (dialogSettings == null)
            return null;

        Guid cameraId = dialogSettings.Query.ChannelId;
        ArchiveBackgroundLayer lastImageFragmentPainter = null;
        HeatMapLayer lastGradientPainter = null;
        HeatMapLegend lastLegendPainter = null;
        HeatMapInfoPanel lastHeaderPainter = null;
        SolidColorLayer headerShadow = null;
        ImageLayer cur;
        // Each type test overwrites its variable, so if a kind of layer occurs more than once, the
        // one deepest in the chain is kept.
        for (cur = (_dicPainter.ContainsKey(cameraId)) ? _dicPainter[cameraId] : null; cur != null; cur = cur.GetParent())
            {
            if (cur is ArchiveBackgroundLayer)
                lastImageFragmentPainter = (ArchiveBackgroundLayer)cur;
            if (cur is HeatMapLayer)
                lastGradientPainter = (HeatMapLayer)cur;
            if (cur is HeatMapLegend)
                lastLegendPainter = (HeatMapLegend)cur;
            if (cur is HeatMapInfoPanel)
                lastHeaderPainter = (HeatMapInfoPanel)cur;
            if (cur is SolidColorLayer)
                headerShadow = (SolidColorLayer)cur;
            }

        //image painter
        if (headerShadow == null)
            cur = new SolidColorLayer(dialogSettings.ImageSize, Color.Black);
        else
            {
            // Clearing the base's parent makes it the bottom of the new chain, so the next walk
            // ends here. A reused base keeps the size it was created with; a later ImageSize is
            // not applied to it.
            headerShadow.SetParent(null);
            cur = headerShadow;
            }

        if (lastImageFragmentPainter == null)
            cur = new ArchiveBackgroundLayer(_archiveEventsReader, _pluginsConfigReader, cur, dialogSettings.Query);
        else
            {
            // A reused background keeps the query it was given earlier unless IsDataChanged is
            // set.
            if (dialogSettings.IsDataChanged)
                lastImageFragmentPainter.SetRequest(dialogSettings.Query);

            lastImageFragmentPainter.SetParent(cur);
            cur = lastImageFragmentPainter;
            }

        // The legend factory is configured before any layer is built or updated, so the heat-map
        // and legend layers below receive it already set up. SetGamma runs on every logarithmic
        // pass, whether or not the legend changed.
        if (dialogSettings.IsLegendChanged)
            dialogSettings.Legend.Configure(dialogSettings.ColorLegendType, dialogSettings.IsLogarithmicScale, dialogSettings.ScaleMaximum);
        if (dialogSettings.IsLogarithmicScale)
            dialogSettings.Legend.SetGamma(dialogSettings.ScaleMinimum);
        //gradient painter
        if (lastGradientPainter == null)
            cur = new HeatMapLayer(_pluginsConfigReader, cur, dialogSettings.Query, dialogSettings.Legend, activitySource);
        else
            {
            if (dialogSettings.IsDataChanged)
                {
                lastGradientPainter.SetRequest(dialogSettings.Query);
                lastGradientPainter.SetActivityCalculator(activitySource);
                }
            // On logarithmic passes the renderer is pushed again every time, matching the SetGamma
            // call above that also runs every logarithmic pass.
            if (dialogSettings.IsLegendChanged || dialogSettings.IsLogarithmicScale)
                lastGradientPainter.SetRenderer(dialogSettings.Legend);

            lastGradientPainter.SetParent(cur);
            cur = lastGradientPainter;
            }

        //legend painter
        if (dialogSettings.IsShowLegend)
            {
            if (lastLegendPainter == null)
                cur = new HeatMapLegend(cur, dialogSettings.Query, dialogSettings.Legend);
            else
                {
                if (dialogSettings.IsLegendChanged || dialogSettings.IsLogarithmicScale)
                    lastLegendPainter.SetRenderer(dialogSettings.Legend);

                lastLegendPainter.SetParent(cur);
                cur = lastLegendPainter;
                }
            }

        //header painter
        if (dialogSettings.IsShowHeader)
            {
            if (lastHeaderPainter == null)
                cur = new HeatMapInfoPanel(_pluginsConfigReader, cur, dialogSettings.Query);
            else
                {
                if (dialogSettings.IsDataChanged)
                    lastHeaderPainter.SetCriteria(dialogSettings.Query);

                lastHeaderPainter.SetParent(cur);
                cur = lastHeaderPainter;
                }
            }

        // The new top replaces the previous chain, and the next render for this camera walks from
        // it.
        if (_dicPainter.ContainsKey(cameraId))
            _dicPainter[cameraId] = cur;
        else
            _dicPainter.Add(cameraId, cur);

        return _dicPainter[cameraId].GetBitmap();
        }

    /// <summary>
    /// The thumbnail uses only the base colour and heat-map layers, which are found by the same
    /// walk. Its chain is stored under the same camera key, so it replaces the full chain. The next
    /// GetHeatMapInner for that camera then finds no background, legend or header layer and creates
    /// them again.
    /// </summary>
    private Bitmap GetHeatMapSmallInner(ImageRenderParameters dialogSettings, IMotionActivitySource activitySource)
        {
        if (dialogSettings == null)
            return null;

        Guid cameraId = dialogSettings.Query.ChannelId;
        HeatMapLayer lastGradientPainter = null;
        SolidColorLayer headerShadow = null;
        ImageLayer cur;
        for (cur = (_dicPainter.ContainsKey(cameraId)) ? _dicPainter[cameraId] : null; cur != null; cur = cur.GetParent())
            {
            if (cur is HeatMapLayer)
                lastGradientPainter = (HeatMapLayer)cur;
            if (cur is SolidColorLayer)
                headerShadow = (SolidColorLayer)cur;
            }

        if (headerShadow == null)
            cur = new SolidColorLayer(dialogSettings.ImageSize, Color.Black);
        else
            {
            headerShadow.SetParent(null);
            cur = headerShadow;
            }

        if (dialogSettings.IsLegendChanged)
            dialogSettings.Legend.Configure(dialogSettings.ColorLegendType, dialogSettings.IsLogarithmicScale, dialogSettings.ScaleMaximum);
        if (dialogSettings.IsLogarithmicScale)
            dialogSettings.Legend.SetGamma(dialogSettings.ScaleMinimum);
        //gradient painter
        if (lastGradientPainter == null)
            cur = new HeatMapLayer(_pluginsConfigReader, cur, dialogSettings.Query, dialogSettings.Legend, activitySource);
        else
            {
            if (dialogSettings.IsDataChanged)
                {
                lastGradientPainter.SetRequest(dialogSettings.Query);
                lastGradientPainter.SetActivityCalculator(activitySource);
                }
            if (dialogSettings.IsLegendChanged || dialogSettings.IsLogarithmicScale)
                lastGradientPainter.SetRenderer(dialogSettings.Legend);

            lastGradientPainter.SetParent(cur);
            cur = lastGradientPainter;
            }

        if (_dicPainter.ContainsKey(cameraId))
            _dicPainter[cameraId] = cur;
        else
            _dicPainter.Add(cameraId, cur);

        return _dicPainter[cameraId].GetBitmap();
        }

    public void ApplyOptions(ImageRenderParameters dialogSettings)
        {
        if (dialogSettings == null)
            return;
        // One activity source serves every camera in this pass and is handed to both render
        // methods for each id.
        MotionActivityCache chp = new MotionActivityCache(_archiveEventsReader, dialogSettings.Query);
        Dictionary<Guid, bool> hfc = chp.GetActivityPresence();
        _lastHasEventsForCamera.Clear();
        foreach (var item in hfc)
            {
            _lastHasEventsForCamera.Add(item.Key, item.Value);
            }
        // Results go into local dictionaries first. The stored ones are replaced only after every
        // camera has rendered, so a throw partway through leaves the previous images in place,
        // though the flags above are already replaced. A duplicate id in Ids makes Add throw
        // ArgumentException.
        Dictionary<Guid, Bitmap> dicBitmap = new Dictionary<Guid, Bitmap>();
        Dictionary<Guid, Bitmap> dicSmallBitmap = new Dictionary<Guid, Bitmap>();
        foreach (Guid cameraId in dialogSettings.Ids)
            {
            // This writes into the caller's Query, which afterwards holds the last id in Ids; both
            // render methods read the camera from it.
            dialogSettings.Query.ChannelId = cameraId;
            Bitmap bitmap = GetHeatMapInner(dialogSettings, chp);
            dicBitmap.Add(cameraId, bitmap);
            Bitmap bitmapSmall = GetHeatMapSmallInner(dialogSettings, chp);
            dicSmallBitmap.Add(cameraId, bitmapSmall);
            }
        _dicBitmaps.Clear();
        foreach (KeyValuePair<Guid, Bitmap> item in dicBitmap)
            {
            _dicBitmaps.Add(item.Key, item.Value);
            }
        _dicSmallBitmaps.Clear();
        foreach (KeyValuePair<Guid, Bitmap> item in dicSmallBitmap)
            {
            _dicSmallBitmaps.Add(item.Key, item.Value);
            }
        }
    #region IDisposable Members

    /// <summary>
    /// Disposes every stored image and thumbnail, then calls DisposeImages on the top layer of each
    /// stored chain.
    /// </summary>
    public void Dispose()
        {
        foreach (Bitmap bitmap in _dicBitmaps.Values)
            {
            bitmap.Dispose();
            }
        foreach (Bitmap bitmap in _dicSmallBitmaps.Values)
            {
            bitmap.Dispose();
            }
        foreach (ImageLayer painter in _dicPainter.Values)
            {
            painter.DisposeImages();
            }
        }
    #endregion
    }
