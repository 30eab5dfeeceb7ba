/*
 * Plugin visualiser that hosts a NotificationPanel bound to a NotificationPanelViewModel inside
 * the plugin's controls container. Initialize adds the panel and subscribes to the container's
 * size changes, and Release unsubscribes before calling the base release. Channel status events
 * update the panel's warnings, and resizing hides the panel below a fixed width. The DrawingVisual
 * returned by RenderVisual is only ever emptied here.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Gardalor.GUI;
using InteractiveSearch.Common.Events.StatusEvents;
using Gardalor;

internal class InteractiveSearchPluginVisualiser : PluginVisualiser
{
    #region Private fileds
    private readonly NotificationPanel _plate;
    private readonly NotificationPanelViewModel _detectorState;
    private readonly DrawingVisual _visual;
    #endregion

    #region Public properties
    public override DrawingVisual RenderVisual
    {
        get { return _visual; }
    }
    #endregion

    #region Constructors
    public InteractiveSearchPluginVisualiser(Guid plugId): base(plugId)
    {
        _visual = new DrawingVisual();
        _plate = new NotificationPanel();
        _detectorState = new NotificationPanelViewModel();

        // The panel displays warnings through data binding, so ProcessEvent only updates the view
        // model.
        _plate.DataContext = _detectorState;
    }
    #endregion

    #region Public methods
    public override void Initialize(Guid gId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(gId, toolSet, visualizerSet);
        ControlsContrainer.Children.Add(_plate);

        ControlsContrainer.SizeChanged += OnVisualizerSizeChanged;
    }

    public override void ProcessEvent(Guid channelId, RawEvent channelEvent,  Boolean isAlarm)
    {
        // Only StatusEvent instances reach the view model; every other event type is ignored.
        var statusEvent = channelEvent as StatusEvent;
        if (statusEvent != null)
        {
            _detectorState.UpdateWarnings(statusEvent);
        }
    }

    public override void Clear()
    {
        // Opening a render context and closing it immediately without drawing replaces the
        // visual's content with nothing.
        _visual.RenderOpen().Close();
    }
    
    public override void Release()
    {
        ControlsContrainer.SizeChanged -= OnVisualizerSizeChanged;
        base.Release();
    }
    #endregion

    #region Private methods
    private void OnVisualizerSizeChanged(Object sender, SizeChangedEventArgs e)
    {
        var panel = (Panel)sender;
        if (panel == null) return;

        const Double minWidth = 370;
        // The container must be at least 370 wide for the panel to show; for example, 369
        // collapses it and 370 shows it.
        var isWidthLessthanMinwidth = panel.ActualWidth < minWidth;
        if (isWidthLessthanMinwidth)
        {
            _plate.Visibility = Visibility.Collapsed;
            return;
        }
        _plate.Visibility = Visibility.Visible;
        _plate.Height = panel.ActualHeight;
        // The panel is sized 30 narrower than the container; for example, a width of 400 gives a
        // panel width of 370.
        _plate.Width = panel.ActualWidth - 30;
    }
    #endregion
}
