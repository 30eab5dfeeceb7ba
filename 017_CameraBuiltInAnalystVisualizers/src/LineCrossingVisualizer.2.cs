/*
 * Visualizer for line crossing events in both live and archive mode. Initialize disposes any
 * earlier drawer, then picks ArchiveLineCrossingDrawer in archive mode or LineCrossingCanvasDrawer
 * otherwise; only the latter also receives the controls container and this visualizer's
 * DrawingVisual. ProcessEvent passes each CameraLineCrossingDetectionEvent to that drawer. Release
 * disposes and drops the drawer before calling the base release.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK;

public class LineCrossingVisualizer : PluginVisualiser
{
    private readonly DrawingVisual _eventVisual = new DrawingVisual();

    private CrossingLineDrawerBase _visualizationProvider;

    public LineCrossingVisualizer(Guid Id) : base(Id)
    {
    }

    public override DrawingVisual RenderVisual => _eventVisual;

    public override void Initialize(
        Guid pluginClientId,
        IPluginClientToolSet clientToolSet,
        IPluginVisualizerSet visualizerSet)
    {

        base.Initialize(pluginClientId, clientToolSet, visualizerSet);
        _visualizationProvider?.Dispose();
        if (ArchiveMode)
            _visualizationProvider = new ArchiveLineCrossingDrawer(DrawPanel);
        else
            _visualizationProvider = new LineCrossingCanvasDrawer(DrawPanel, ControlsContrainer,
                _eventVisual);
    }

    public override void Release()
    {
        _visualizationProvider?.Dispose();
        _visualizationProvider = null;
        base.Release();
    }

    /// <summary>
    /// Left empty, so a clear request does not touch the drawer or its visual.
    /// </summary>
    public override void Clear()
    {
    }

    public override void ProcessEvent(Guid chId, RawEvent chEv, bool isAlarm)
    {

        try
        {
            var camEv = chEv as CameraLineCrossingDetectionEvent;
            if (camEv == null)
                return;

            // Any exception from the drawer, including a null drawer before Initialize, is logged
            // instead of propagated.
            _visualizationProvider.DrawCrossingLine(camEv);
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Error while visualizing crossing line detection event");
        }
    }
}
