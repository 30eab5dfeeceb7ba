/*
 * Shows area people-counting results on live video only. In live mode, Initialize builds a
 * renderer on the draw panel and makes sure the shared visualizer params hold an
 * AreaPeopleCountingVisualizerParams. It then registers a checkable menu item whose state starts
 * from, and is written back to, IsAreasVisualizationEnabled. ProcessEvent passes counter-update
 * events to the renderer while that flag is set. Unchecking the item also clears the areas already
 * drawn.
 */
using System;
using GUISDK.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaPeopleCounting;
using CameraBuiltInAnalystVisualizers.AreaPeopleCountingVisualizer;
using GUISDK.Helpers;

// ReSharper disable once CheckNamespace
public class AreaPeopleCountingPluginVisualizer: PluginVisualiser
{
    private readonly DrawingVisual _visual = new();
    private AreaPeopleCountingRenderer _renderer;
    private AreaPeopleCountingVisualizerParams _visualizerParams;
    private MenuAction _showAreasMenuAction;

    public AreaPeopleCountingPluginVisualizer(Guid id): base(id) { }

    public override DrawingVisual RenderVisual => _visual;

    public override void Initialize(Guid id, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        Initialize(id, toolSet, visualizerSet);

        // show area people counting visualization only in real time mode
        if (ArchiveMode)
        {
            return;
        }

        // Disposes any renderer left from an earlier Initialize, so only one renderer stays bound
        // to the panel and visual.
        _renderer?.Dispose();
        _renderer = new AreaPeopleCountingRenderer(DrawPanel, ControlsContrainer, _visual);

        // The first time, this creates default params with the flag false, so the cast below
        // succeeds. Later menu changes are written into this same shared object.
        visualizerSet.VisualizeParams.ParamsRef ??= new AreaPeopleCountingVisualizerParams();
        _visualizerParams = (AreaPeopleCountingVisualizerParams)visualizerSet.VisualizeParams.ParamsRef;

        var showAreas = _visualizerParams.IsAreasVisualizationEnabled;
        _showAreasMenuAction = new MenuAction(PriorityPosition.Middle, 2147483646, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            IsChecked = showAreas,
            Header = Localizer.Translate("Plugins.Cameras.Analysts.Visualizers.AreaPeopleCountingShowAreas"),
            Command = new RelayCommand(OnShowAreasCommand)
        };

        RegisterPluginMenuAction(_showAreasMenuAction);
    }

    public override void Release()
    {
        _renderer?.Dispose();
        _renderer = null;
        Release();
    }

    public override void Clear() { }

    /// <summary>
    /// Exceptions are logged rather than rethrown, so one bad event does not break event delivery.
    /// </summary>
    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        try
        {
            // _visualizerParams and _renderer are set only on the live path of Initialize, so the
            // archive check must come before either is used.
            if (ArchiveMode)
            {
                return;
            }

            if (!_visualizerParams.IsAreasVisualizationEnabled)
            {
                return;
            }

            if (chEv is not CameraBuiltInAreaPeopleCounterUpdatedEvent peopleCountingEvent)
            {
                return;
            }

            _renderer.UpdateAreaCount(peopleCountingEvent);
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Error while visualizing area people counting event");
        }
    }

    #region MenuAction handlers

    private void ToggleAreasVisualization()
    {
        // Copies the menu item's current check state into the shared params, so ProcessEvent sees
        // the change on its next event.
        _visualizerParams.IsAreasVisualizationEnabled = _showAreasMenuAction.IsChecked;
        if (!_showAreasMenuAction.IsChecked)
        {
            // Turning the option off removes areas already drawn. Turning it on draws nothing
            // here; areas reappear only as later events pass through ProcessEvent.
            _renderer?.ClearAreas();
        }
    }

    #endregion

    #region Event handler

    private void OnShowAreasCommand(object parameter) => ToggleAreasVisualization();

    #endregion
}
