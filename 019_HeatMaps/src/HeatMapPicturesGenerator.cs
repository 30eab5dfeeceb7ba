/*
 * Keeps, per camera id, a chain of image layers linked through GetParent, rebuilds or reuses that
 * chain from HeatMapOptions, renders it, and serves the last rendered pictures through
 * IPictureSource. Update is the only method that produces pictures. It refreshes the
 * checked-channel map, then for each camera sets settings.Query.ChannelId. It next calls
 * GenerateFinalBitmap to assemble and render the full chain, and GetBitmapFull to render a reduced
 * color-plus-scale chain from the same layer objects. Results go into two maps read by GetPicture,
 * GetThumbnail and GenerateBitmapAndReturnIt, and Dispose frees those bitmaps and calls
 * ReleaseBitmaps on the layer chains.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

/// <summary>
/// Класс генерации, хранения, обновления и подачи рисунков
/// </summary>
public class HeatMapPicturesGenerator : IPictureSource, IDisposable
{
    public HeatMapPicturesGenerator()
    {
        _bitmapsDictionary = new Dictionary<Guid, ImageLayerBase>();

        _picturesLastCreated = new Dictionary<Guid, Bitmap>();
        _pictureCombinedWithSourceLastCreated = new Dictionary<Guid, Bitmap>();

        _checkedChannels = new Dictionary<Guid, bool>();
    }

    #region Поля
    /// <summary>
    /// Holds only the top layer of each camera's chain; the lower layers are reached by walking
    /// GetParent until it returns null.
    /// </summary>
    private readonly Dictionary<Guid, ImageLayerBase> _bitmapsDictionary;
    /// <summary>
    /// Full rendered heat map per camera from the latest Update, served by GetPicture.
    /// </summary>
    private readonly Dictionary<Guid, Bitmap> _picturesLastCreated;
    /// <summary>
    /// Color-plus-scale rendering per camera from GetBitmapFull, served by GetThumbnail.
    /// </summary>
    private readonly Dictionary<Guid, Bitmap> _pictureCombinedWithSourceLastCreated;
    /// <summary>
    /// Copy of the latest GetCheckedChannels result, cleared and refilled by each Update.
    /// </summary>
    private readonly Dictionary<Guid, bool> _checkedChannels;
    #endregion

    #region Public api

    public Bitmap GetPicture(Guid o)
    {
        // An id absent from the latest Update gives null rather than an exception.
        return _picturesLastCreated.ContainsKey(o) ? _picturesLastCreated[o] : null;
    }

    public Bitmap GetThumbnail(Guid o)
    {
        return _pictureCombinedWithSourceLastCreated.ContainsKey(o) ? _pictureCombinedWithSourceLastCreated[o] : null;
    }

    public Dictionary<Guid, bool> GetCameraStatuses()
    {
        // Returns the live field, so a caller holding it sees it cleared and refilled by later
        // Update calls.
        return _checkedChannels;
    }

    public Bitmap GenerateBitmapAndReturnIt(ref Guid o)
    {
        var processor = GetPicture(o);

        // When o has no picture but others exist, falls back to the first entry Dictionary
        // enumeration yields and writes its id back through ref, so the caller learns which camera
        // is shown; with no pictures at all it returns null and leaves o unchanged.
        if (processor == null && _picturesLastCreated != null && _picturesLastCreated.Count > 0)
        {
            o = _picturesLastCreated.FirstOrDefault().Key;
            return _picturesLastCreated.FirstOrDefault().Value;
        }

        return processor;
    }

    public void Update(HeatMapOptions settings)
    {
        // A null settings leaves every stored map untouched.
        if (settings == null)
            return;

        // The calculator built from settings.Query supplies both the checked-channel map and, as
        // IMotionActivityProvider, the activity data handed to GenerateFinalBitmap for every
        // camera.
        var channelsSettings = new ChannelOccupancyCalculator(settings.Query);
        var dictionary = channelsSettings.GetCheckedChannels();

        _checkedChannels.Clear();
        foreach (var pair in dictionary)
        {
            _checkedChannels.Add(pair.Key, pair.Value);
        }

        // New pictures are collected in local maps and copied into the fields only after every
        // camera has rendered, so an exception mid-loop leaves the previous pictures served,
        // although _checkedChannels and the stored layer chains have already changed.
        var heatMaps = new Dictionary<Guid, Bitmap>();
        var heatMapsCombinedWithSource = new Dictionary<Guid, Bitmap>();

        // A null CameraIds counts as empty and ends with both picture maps cleared; a duplicate id
        // makes Dictionary.Add throw.
        foreach (var o in settings.CameraIds ?? Enumerable.Empty<Guid>())
        {
            // GenerateFinalBitmap reads the camera from settings.Query.ChannelId, so this
            // assignment must come first; the shared Query object is left holding the last
            // camera's id.
            settings.Query.ChannelId = o;
            Bitmap bitmap = GenerateFinalBitmap(settings, channelsSettings);

            heatMaps.Add(o, bitmap);
            // Must follow GenerateFinalBitmap because it reads the chain just stored for this
            // camera, which at that point always contains a ColorLayer and a ScaleLayer.
            Bitmap bitmapWithSource = GetBitmapFull(o);
            heatMapsCombinedWithSource.Add(o, bitmapWithSource);
        }

        _picturesLastCreated.Clear();

        foreach (var pair in heatMaps)
        {
            _picturesLastCreated.Add(pair.Key,pair.Value);
        }

        _pictureCombinedWithSourceLastCreated.Clear();

        foreach (var pair in heatMapsCombinedWithSource)
        {
            _pictureCombinedWithSourceLastCreated.Add(pair.Key, pair.Value);
        }
    }

    #endregion

    /// <summary>
    /// Bitmaps earlier returned by GetPicture, GetThumbnail or GenerateBitmapAndReturnIt are the
    /// same objects disposed here, so callers must not use them afterwards.
    /// </summary>
    public void Dispose()
    {
        foreach (var image in _picturesLastCreated.Values)
        {
            image.Dispose();
        }

        foreach (var value in _pictureCombinedWithSourceLastCreated.Values)
        {
            value.Dispose();
        }

        foreach (var value in _bitmapsDictionary.Values)
        {
            // Only the stored top layer of each chain is called here.
            value.ReleaseBitmaps();
        }
    }

    #region Реализация обновленной генерации
    /// <summary>
    /// Stacks layers bottom to top as ColorLayer, OverlayImageLayer, ScaleLayer, then
    /// HeatMapOverlayControl if IsShowLegend and HeaderLayer if IsShowHeader. It reuses any layer
    /// found in the camera's stored chain and creates the missing ones. A legend or header layer
    /// found but switched off this time is dropped from the new chain, and reused layers get a new
    /// time range only when IsShowFrame is set.
    /// </summary>
    private Bitmap GenerateFinalBitmap(HeatMapOptions settings, IMotionActivityProvider activityProvider)
    {
        if (settings == null)
            return null;

        var channelId = settings.Query.ChannelId;
        OverlayImageLayer overlayLayer = null;
        ScaleLayer scaleLayer = null;
        HeatMapOverlayControl legendLayer = null;
        HeaderLayer headerLayer = null;
        ColorLayer colorLayer = null;

        ImageLayerBase currentProcessor = _bitmapsDictionary.ContainsKey(channelId)
            ? _bitmapsDictionary[channelId]
            : null;

        // Walks from the top layer down through GetParent, remembering the layer of each type it
        // meets; every parent is reset below, so the old order does not matter.
        while (currentProcessor != null)
        {
            if (currentProcessor is OverlayImageLayer)
            {
                overlayLayer = currentProcessor as OverlayImageLayer;
            }

            if (currentProcessor is ScaleLayer)
            {
                scaleLayer = currentProcessor as ScaleLayer;
            }

            if (currentProcessor is HeatMapOverlayControl)
            {
                legendLayer = currentProcessor as HeatMapOverlayControl;
            }

            if (currentProcessor is HeaderLayer)
            {
                headerLayer = currentProcessor as HeaderLayer;
            }

            if (currentProcessor is ColorLayer)
            {
                colorLayer = currentProcessor as ColorLayer;
            }

            currentProcessor = currentProcessor.GetParent();
        }

        if (colorLayer == null)
        {
            // settings.ImageSize is read only here, when the chain has no ColorLayer yet.
            currentProcessor = new ColorLayer(settings.ImageSize, Color.Black);
        }
        else
        {
            // Clearing the parent makes the ColorLayer the bottom of the chain, where the
            // GetParent walk ends.
            colorLayer.SetParent(null);
            currentProcessor = colorLayer;
        }

        if (overlayLayer == null)
        {
            currentProcessor = new OverlayImageLayer(currentProcessor, settings.Query);
        }
        else
        {
            if (settings.IsShowFrame)
            {
                overlayLayer.SetTimeRange(settings.Query);
            }

            overlayLayer.SetParent(currentProcessor);
            currentProcessor = overlayLayer;
        }

        // ColorLegend is adjusted before the scale and legend layers are created or handed it, so
        // both receive the adjusted legend.
        if (settings.IsColorCombininedWithSource)
        {
            settings.ColorLegend.AddPaintingScale(settings.ColorLegendType,
                settings.IsLogarithmicScale, settings.MaxPixelPowerOfGivenPicture);
        }

        if (settings.IsLogarithmicScale)
        {
            settings.ColorLegend.SetGraphRealData(settings.MinValue);
        }

        if (scaleLayer == null)
        {
            currentProcessor = new ScaleLayer(currentProcessor,
                            settings.Query, settings.ColorLegend, activityProvider);
        }
        else
        {
            if (settings.IsShowFrame)
            {
                scaleLayer.SetTimeRange(settings.Query);
                scaleLayer.SetActivityProvider(activityProvider);
            }

            // A reused layer is given the legend again only under these two flags, the same ones
            // that change ColorLegend above.
            if (settings.IsColorCombininedWithSource || settings.IsLogarithmicScale)
            {
                scaleLayer.SetGenerator(settings.ColorLegend);
            }

            scaleLayer.SetParent(currentProcessor);

            currentProcessor = scaleLayer;
        }

        if (settings.IsShowLegend)
        {
            if (legendLayer == null)
            {
                currentProcessor = new HeatMapOverlayControl(currentProcessor, settings.Query,
                    settings.ColorLegend);
            }
            else
            {
                if (settings.IsColorCombininedWithSource || settings.IsLogarithmicScale)
                {
                    legendLayer.SetGenerator(settings.ColorLegend);
                }

                legendLayer.SetParent(currentProcessor);
                currentProcessor = legendLayer;
            }
        }
        if (settings.IsShowHeader)
        {
            if (headerLayer == null)
            {
                currentProcessor = new HeaderLayer(currentProcessor, settings.Query);
            }
            else
            {
                if (settings.IsShowFrame)
                    headerLayer.SetTimeRange(settings.Query);

                headerLayer.SetParent(currentProcessor);

                currentProcessor = headerLayer;
            }
        }


        // The new top layer replaces the stored one, and rendering starts from it.
        if (_bitmapsDictionary.ContainsKey(channelId))
        {
            _bitmapsDictionary[channelId] = currentProcessor;
        }
        else
        {
            _bitmapsDictionary.Add(channelId, currentProcessor);
        }

        return (_bitmapsDictionary[channelId].Render());
    }

    /// <summary>
    /// Renders a chain of only ColorLayer and ScaleLayer by re-parenting the layer objects of the
    /// stored chain itself, so the ScaleLayer reachable from _bitmapsDictionary afterwards sits
    /// directly on the ColorLayer. With no ColorLayer found, the ScaleLayer gets a null parent;
    /// with neither layer, or no chain for the id, the result is null.
    /// </summary>
    private Bitmap GetBitmapFull(Guid channelId)
    {
        ScaleLayer scaleLayer = null;
        ColorLayer colorLayer = null;
        ImageLayerBase currentProcessor = _bitmapsDictionary.ContainsKey(channelId)
            ? _bitmapsDictionary[channelId]
            : null;

        while (currentProcessor != null)
        {
            if (currentProcessor is ScaleLayer)
            {
                scaleLayer = currentProcessor as ScaleLayer;
            }

            if (currentProcessor is ColorLayer)
            {
                colorLayer = currentProcessor as ColorLayer;
            }

            currentProcessor = currentProcessor.GetParent();
        }

        if (colorLayer != null)
        {
            colorLayer.SetParent(null);
            currentProcessor = colorLayer;
        }

        if (scaleLayer != null)
        {
            scaleLayer.SetParent(currentProcessor);
            currentProcessor = scaleLayer;
        }

        return currentProcessor?.Render();
    }
    #endregion
}
