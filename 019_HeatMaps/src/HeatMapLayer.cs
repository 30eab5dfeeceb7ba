/*
 * Draws a heat map of motion activity as an overlay above a parent layer, rotated to match the
 * channel's archive stream. Activity is loaded from the source only on the first generation or
 * after the request changes, and it is cached in _activity. A new renderer from SetRenderer
 * re-renders the cached activity without another archive search.
 */
using System;

using Gardalor;
using Gardalor.Config;
using HeatMaps.Logic;

public class HeatMapLayer : ImageLayer
{
    private readonly IPluginsConfigReader _pluginsConfigReader = null;

    private IHeatMapBitmapFactory _bitmapFactory = null;

    private IMotionActivitySource _activitySource = null;

    private HeatMapSearchCriteria _request = null;

    private MotionActivity<double> _activity = null;

    public HeatMapLayer(IPluginsConfigReader pluginsConfigReader, ImageLayer parent, 
        HeatMapSearchCriteria request, IHeatMapBitmapFactory bitmapFactory, IMotionActivitySource activitySource)
    {
        if (pluginsConfigReader == null)
        {
            // Only the config reader is checked here; the factory and the source are dereferenced
            // later, in Generate.
            throw new ArgumentNullException("pluginsConfigReader");
        }
        _pluginsConfigReader = pluginsConfigReader;
        _bitmapFactory = bitmapFactory;
        _activitySource = activitySource;

        parentLayer = parent;

        _request = request;

        _activityReloadRequired = true;
    }

    public void SetRequest(HeatMapSearchCriteria value)
    {
        if (value == null)
            return;
        if (value == _request)
            return;

        _request = value;
        needsRefresh = true;

        _activityReloadRequired = true;
    }

    public void SetRenderer(IHeatMapBitmapFactory value)
    {
        _bitmapFactory = value;
        needsRefresh = true;
    }

    private bool _activityReloadRequired = true;
    protected override void Generate()
    {
        if (_activityReloadRequired)
        {
            _activity = _activitySource.GetMotionActivity(_request);

        }
        OutputBitmap = _bitmapFactory.RenderHeatMap(_activity, 0.4);

        var rotationMode = GetChannelRotationMode(_pluginsConfigReader, _request.ChannelId);

        OutputBitmap = RotateImage(OutputBitmap, rotationMode);

        needsRefresh = false;
        _activityReloadRequired = false;
    }

    /// <summary>
    /// This sets neither flag, so the new source is first used after the next SetRequest, or on the
    /// first Generate if none has run yet.
    /// </summary>
    public void SetActivityCalculator(IMotionActivitySource value)
    {
        _activitySource = value;
    }
}
