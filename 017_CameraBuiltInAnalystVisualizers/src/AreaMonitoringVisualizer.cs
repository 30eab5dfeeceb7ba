/*
 * Visualizer for area monitoring events that acts only in archive mode. Initialize creates an
 * AreaMonitoringVisualiser bound to the draw panel, the controls container and this visualizer's
 * DrawingVisual. ProcessEvent hands each CameraBuiltInIntrusionDetectionEvent to it as the latest
 * event, and Release disposes it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Basic.Device.Analysts.Events;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Helpers;

internal class AreaMonitoringVisualizer : PluginVisualiser
{
    private readonly DrawingVisual _eventVisual = new DrawingVisual();
    private AreaMonitoringVisualiser _visualizationProvider;

    public AreaMonitoringVisualizer(Guid Id) : base(Id)
    {
    }

    public override DrawingVisual RenderVisual => _eventVisual;

    public override void Initialize(
        Guid pluginClientId,
        IPluginClientToolSet clientToolSet,
        IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(pluginClientId, clientToolSet, visualizerSet);
        // Outside archive mode no helper is created, so ProcessEvent drops every event.
        if (!ArchiveMode)
            return;

        // Disposing the previous helper first keeps repeated initialization from leaving its event
        // subscriptions behind.
        _visualizationProvider?.Dispose();
        _visualizationProvider = new AreaMonitoringVisualiser(DrawPanel, ControlsContrainer,
            _eventVisual);
    }

    public override void Release()
    {
        _visualizationProvider?.Dispose();
    }

    public override void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
    {
        try
        {
            var camEvent = rawEvent as CameraBuiltInIntrusionDetectionEvent;
            if (camEvent == null)
                return;

            if (ArchiveMode)
                _visualizationProvider?.SetLatestEvent(camEvent);
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Error while visualizing area monitoring event");
        }
    }
}
