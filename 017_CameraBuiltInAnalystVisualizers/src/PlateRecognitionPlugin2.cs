/*
 * Shows plate recognition events from a camera's built-in analytics on a channel's video panel, in
 * one of two modes chosen in Initialize from ArchiveMode. In archive mode, a
 * PlateRecognitionArchiveView draws into the shared DrawingVisual, and ProcessEvent only passes it
 * the latest event. In live mode, a PlateViewerHost receives each plate, and a checkable menu item
 * turns its selection on and off. Initialize must run before events arrive, because until then
 * both views are null and events are silently dropped.
 */
using Gardalor;
using Gardalor.GUI;
using Basic.Device.Analysts.Events;
using System;
using GUISDK.Controls;
using GUISDK.Helpers;
using GUISDK;
using Gardalor.RealTimeFrameProviding;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;


public class PlateRecognitionPlugin2 : PluginVisualiser
{
    private PlateRecognitionArchiveView _archiveObserver;
    private MenuAction _menuAction;
    private PlateViewerHost _realtimeObserver;

    // Необходимо создать заранее и не дожидаться создания лишних миллисекунд, необходимых для создания
    private readonly DrawingVisual _drawingVisual = new();

    public PlateRecognitionPlugin2(Guid channelId) : base(channelId)
    {

    }

    /// <summary>
    /// The same instance is passed to the archive view, so whatever that view draws is what the
    /// host renders.
    /// </summary>
    public override DrawingVisual RenderVisual => _drawingVisual;

    public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizers)
    {
        base.Initialize(channelId, toolSet, visualizers);

        // Any earlier view is disposed before it is replaced, so its event handlers are not left
        // attached after a repeated Initialize.
        if (ArchiveMode)
        {
            _archiveObserver?.Dispose();
            _archiveObserver = new PlateRecognitionArchiveView(DrawPanel, ControlsContrainer, _drawingVisual);
        }
        else
        {
            _realtimeObserver?.Dispose();
            _realtimeObserver = new PlateViewerHost(channelId, toolSet, ControlsContrainer, DrawPanel);
            _menuAction = new MenuAction(3, int.MaxValue - 1)
            {
                IsPlugin = true,
                IsCheckable = true,
                IsChecked = false,
                Header = Localizer.Get("Plugins.Cameras.Analysts.Visualizers.PlateRecognitionShowPanel"),
                Command = new RelayCommand(ToggleVisibility)
            };
            RegisterPluginMenuAction(_menuAction);
        }
    }

    public override void Release()
    {
        _archiveObserver?.Dispose();
        _realtimeObserver?.Dispose();
        base.Release();
    }

    public override void Clear()
    {
       
    }

    public override void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
    {
        try
        {
            if (rawEvent is not CameraBuiltInPlateRecognitionEvent plateRecognition) return;

            if (ArchiveMode)
            {
                // Archive mode only stores the event here; the drawing happens later, when the
                // panel reports a visualized frame.
                _archiveObserver?.SetCurrentEvent(plateRecognition);
                return;
            }
            _realtimeObserver?.AddPlate(plateRecognition, isAlarm);
        }
        catch (Exception e)
        {
            ErrorLogger.Write(e, "Error while visualizing plate recognition event");
        }
    }

    private void UpdateVisibilityForRealtimeHandler()
    {
        // _menuAction exists only in live mode, which is also the only path that wires up this
        // command.
        bool isChecked = _menuAction.IsChecked;
        _realtimeObserver?.UpdateSelection(isChecked);
    }

    private void ToggleVisibility(object obj)
    {
        UpdateVisibilityForRealtimeHandler();
    }
}
