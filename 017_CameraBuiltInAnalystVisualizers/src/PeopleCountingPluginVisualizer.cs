/*
 * Real-time visualizer that shows a people counting panel over a channel's canvas. Initialize
 * builds a PeopleCountingPanelHost, loads or creates the persisted PeopleCountingVisualizerParams,
 * and adds a checkable menu item that toggles the panel. ProcessEvent forwards each
 * CameraBuiltInPeopleCountersUpdatedEvent to the host, and Release disposes it. In archive mode no
 * host is created, and events are ignored.
 */
using System;
using GUISDK.Controls;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.PeopleCounting;
using CameraBuiltInAnalystVisualizers.PeopleCountingVisualizer;

class PeopleCountingPluginVisualizer : PluginVisualiser
{
    /// <summary>
    /// Null until Initialize runs outside archive mode; every use goes through the null-conditional
    /// operator for that reason.
    /// </summary>
    PeopleCountingPanelHost peopleCountingPanelHost;
    /// <summary>
    /// Same object as the set's VisualizeParams.ParamsRef, so writing to it changes the stored
    /// parameters directly.
    /// </summary>
    PeopleCountingVisualizerParams peopleCountingVisualizerParams;
    MenuAction _toggleShowPeopleCountingPanelMenuAction;
    readonly DrawingVisual _drawingVisual = new DrawingVisual();

    public PeopleCountingPluginVisualizer(Guid channelId)
        : base(channelId)
    {
    }

    public override DrawingVisual RenderVisual
    {
        get { return _drawingVisual; }
    }

    public override void Initialize(
        Guid channelId,
        IPluginClientToolSet toolSet,
        IPluginVisualizerSet pluginVisualizerSet)
    {
        base.Initialize(channelId, toolSet, pluginVisualizerSet);

        // Archive playback returns before a host, parameters or menu item are created, which
        // leaves all three fields null.
        if (ArchiveMode)
        {
            return;
        }

        // A repeated Initialize disposes the previous host so its panel and SizeChanged handler
        // leave the canvas before a new one is added.
        peopleCountingPanelHost?.Dispose();
        peopleCountingPanelHost = new PeopleCountingPanelHost(ControlsContrainer);
        
        // A missing parameter object is created with the panel disabled; an existing object of
        // another type would make the cast below throw.
        if (pluginVisualizerSet.VisualizeParams.ParamsRef == null)
        {
            pluginVisualizerSet.VisualizeParams.ParamsRef = new PeopleCountingVisualizerParams();
        }

        peopleCountingVisualizerParams
            = (PeopleCountingVisualizerParams)pluginVisualizerSet.VisualizeParams.ParamsRef;

        var isPanelEnabled = peopleCountingVisualizerParams.IsPeopleCountingPanelEnabled;
        peopleCountingPanelHost.SetPanelEnabled(isPanelEnabled);

        // The menu item starts checked to match the stored flag, so the menu and the panel agree
        // from the first display.
        _toggleShowPeopleCountingPanelMenuAction = new MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            IsChecked = isPanelEnabled,
            Header = Localizer.Text("Plugins.Cameras.Analysts.Visualizers.PeopleCountingShowPanel"),
            Command = new RelayCommand(_ => ToggleShowPeopleCountingPanelMenuAction_OnClick())
        };

        RegisterPluginMenuAction(_toggleShowPeopleCountingPanelMenuAction);
    }

    public override void Release()
    {
        peopleCountingPanelHost?.Dispose();
    }

    /// <summary>
    /// Any exception is logged and swallowed, so a bad event does not escape into the caller's
    /// event loop; events of other types return silently.
    /// </summary>
    public override void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
    {
        try
        {
            if (ArchiveMode)
            {
                return;
            }

            var peopleCountersUpdatedEvent = rawEvent as CameraBuiltInPeopleCountersUpdatedEvent;
            if (peopleCountersUpdatedEvent == null)
            {
                return;
            }

            peopleCountingPanelHost?.UpdateCounts(peopleCountersUpdatedEvent);
        }
        catch (Exception e)
        {
            ErrorLogger.Error(
                e,
                "Error while visualizing people counting event");
        }
    }
    
    /// <summary>
    /// Reads the menu item's current checked state and writes it to both the stored parameters and
    /// the panel, keeping the three in step.
    /// </summary>
    void ToggleShowPeopleCountingPanelMenuAction_OnClick()
    {
        var wasPanelEnabled = _toggleShowPeopleCountingPanelMenuAction.IsChecked;
        peopleCountingVisualizerParams.IsPeopleCountingPanelEnabled = wasPanelEnabled;
        peopleCountingPanelHost?.SetPanelEnabled(wasPanelEnabled);
    }
}
