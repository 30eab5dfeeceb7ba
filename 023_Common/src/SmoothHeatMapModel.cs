using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;
using HeatMaps.Common;

/// <summary>
/// A heat-map layer that fetches motion activity for its schedule, renders it through an injected
/// renderer and rotates it to match the camera channel. Fetched activity is cached. Only a schedule
/// change or construction forces a new fetch, while a renderer change only re-renders the cached
/// data.
/// </summary>
public class SmoothHeatMapModel : HeatMapLayer
{
    private readonly IPluginsConfigReader _pluginsConfigReader;
    private IHeatMapRenderer _renderer;
    private IMotionActivitySource _dataProvider;
    private EventQuery _schedule;

    private MotionActivity<double> _activity;
    private bool _isActivityInvalidated;

    public SmoothHeatMapModel(IPluginsConfigReader pluginsConfigReader, HeatMapLayer previous,
        EventQuery schedule, IHeatMapRenderer renderer, IMotionActivitySource dataProvider)
    {
        if (pluginsConfigReader == null)
        {
            throw new System.ArgumentNullException("pluginsConfigReader");
        }

        _pluginsConfigReader = pluginsConfigReader;
        _renderer = renderer;
        _dataProvider = dataProvider;
        previousLayer = previous;
        _schedule = schedule;
        _isActivityInvalidated = true;
    }

    public MotionActivity<double> Activity
    {
        get { return _activity; }
    }

    public void SetSchedule(EventQuery schedule)
    {
        // A null schedule or the current one is ignored. A new one marks both the image and the
        // cached activity as stale.
        if ((schedule != null) && (schedule != _schedule))
        {
            _schedule = schedule;
            needsRedraw = true;
            _isActivityInvalidated = true;
        }
    }

    public EventQuery GetSchedule()
    {
        return _schedule;
    }

    public void SetRenderer(IHeatMapRenderer renderer)
    {
        _renderer = renderer;
        needsRedraw = true;
    }

    protected override void Render()
    {
        if (_isActivityInvalidated)
        {
            // A new data provider set with SetDataProvider is only queried here, when the next
            // schedule change invalidates the cache.
            _activity = _dataProvider.GetMotionActivity(_schedule);
        }

        // Passes redObjectsOnly as true, so a flat activity field gives a null image. RotateImage
        // then keeps it null.
        ModelImage = _renderer.RenderMotionActivity(_activity, true);

        // The schedule's CameraId is looked up as the channel whose archive stream rotation
        // applies.
        Gardalor.Config.RotationModes rotationMode = GetChannelRotationMode(_pluginsConfigReader,
            _schedule.CameraId);

        ModelImage = RotateImage(ModelImage, rotationMode);

        needsRedraw = false;
        _isActivityInvalidated = false;
    }

    public void SetDataProvider(IMotionActivitySource dataProvider)
    {
        _dataProvider = dataProvider;
    }
}
