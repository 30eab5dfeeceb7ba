/*
 * Per-channel visualiser that links a checkable menu item to an AutoZoomTransformer. Initialize
 * reuses the stored AutoZoomVisualizerParams or creates them, builds the transformer with the
 * host's image resizer, applies the stored mode and creates the menu item. Toggling maps checked
 * to FullScreen and unchecked to NoZoom, writing the mode into both the params and the
 * transformer. ProcessEvent copies the ZoomRect of each AutoZoomEvent into the transformer, or the
 * full frame while the mode is NoZoom. GetVisual returns a DrawingVisual that nothing draws into
 * here.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using AutoZoom.Client.Visualisator;
using GUISDK.Themes;
using Localization;
using System;
using System.Windows.Media;

class AutoZoomVisualiser : PluginVisualiser
{
    private AutoZoomTransformer _transformer;
    private MenuAction _autoZoomMenuAction;
    private AutoZoomVisualizerParams _visualizerParams;
    private readonly DrawingVisual _visual = new DrawingVisual();

    public AutoZoomVisualiser(Guid channelId)
        : base(channelId)
    {
    }

    /// <summary>
    /// Applying defaults checks the item and runs the toggle handler, so the default mode is
    /// FullScreen. It relies on Initialize having already created the menu action and the
    /// transformer.
    /// </summary>
    protected override void ApplyDefaults()
    {
        ((System.Windows.Controls.MenuItem)this._autoZoomMenuAction).IsChecked = true;
        OnAutoZoomToggled();
    }

    public override void Initialize(Guid channelId,
        IPluginClientToolSet pluginClientToolSet,
        IPluginVisualizerSet pluginVisualizerSet)
    {
        base.Initialize(channelId, pluginClientToolSet, pluginVisualizerSet);
        PluginVisualizerParams vp = pluginVisualizerSet.VisualizeParams;
        // The params live in the host's visualise parameters and are created only when none exist,
        // so a stored mode is kept.
        if (vp.ParamsRef == null)
        {
            vp.ParamsRef = AutoZoomVisualizerParams.Create();
        }
        _visualizerParams = (AutoZoomVisualizerParams)vp.ParamsRef;
        _transformer = new AutoZoomTransformer(pluginClientToolSet.ImageResizer);
        _transformer.SetMode(_visualizerParams.AutoZoomMode);
        CreateMenuAction();
    }

    public override DrawingVisual GetVisual()
    {
        return _visual;
    }

    public override IVideoTransformer GetTransformer()
    {
        return _transformer;
    }

    private void CreateMenuAction()
    {
        // The item starts checked for any mode other than NoZoom, MultipleAreas included, but
        // toggling only ever yields FullScreen or NoZoom.
        _autoZoomMenuAction = new MenuAction(GUIMenuPriority.ViewParameters, int.MaxValue - 1, null)
        {
            IsCheckable = true,
            IsPlugin = true,
            IsImage = true,
            PathImage = PathIconDictionary.GetTemplateByName("AutoZoom24Px"),
            Header = Strings.Plugins.AutoZoom.SwitchAutoZoomOn,
            IsChecked = _visualizerParams.AutoZoomMode != AutoZoomModes.NoZoom,
            Command = new RelayCommand(OnAutoZoomToggled),
        };
        RegisterPluginMenuAction(this._autoZoomMenuAction);
    }

    private void OnAutoZoomToggled(object _ = null)
    {
        var newMode = ((System.Windows.Controls.MenuItem)this._autoZoomMenuAction).IsChecked ? AutoZoomModes.FullScreen : AutoZoomModes.NoZoom;
        this._visualizerParams.AutoZoomMode = newMode;
        this._transformer.SetMode(newMode);
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        var az = chEv as AutoZoom.AutoZoomEvent;
        if (az == null)
        {
            return;
        }
        var mode = _visualizerParams.AutoZoomMode;
        // Events of other types return early. In NoZoom the event's rectangle is replaced by the
        // full frame.
        _transformer.ZoomRect = mode == AutoZoomModes.NoZoom ? AutoZoomTransformer.FullFrameRect : az.ZoomRect;
    }

    public override void Terminate()
    {
    }
}
