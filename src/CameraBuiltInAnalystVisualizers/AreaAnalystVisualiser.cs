/*
 * Connects a plugin visualiser to an archive-only area-intrusion overlay that draws on its own
 * DrawingVisual. Initialize builds the overlay only in archive mode, and ProcessEvent passes
 * intrusion events to it. Release disposes the overlay, and any exception while handling an event
 * is logged rather than thrown.
 */
using System;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;

namespace CameraBuiltInAnalystVisualizers;

internal class AreaAnalystVisualiser : PluginVisualiser
{
    private AreaIntrusionOverlay overlay;

    private readonly DrawingVisual visual = new();

    public AreaAnalystVisualiser(Guid id)
        : base(id) { }

    public override DrawingVisual RenderVisual =>
        visual;

    public override void Initialize(
        Guid id,
        IPluginClientToolSet toolSet,
        IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(id, toolSet, visualizerSet);
        // In live mode no overlay is created, so later events reach nothing through the
        // null-conditional call.
        if (!ArchiveMode)
        {
            return;
        }

        // Initialize can run more than once, so the previous overlay is disposed first to unhook
        // its panel and size handlers.
        overlay?.Dispose();
        overlay =
            new AreaIntrusionOverlay(
                DrawPanel,
                ControlsContrainer,
                visual);
    }

    public override void Release()
    {
        overlay?.Dispose();
    }

    public override void ProcessEvent(
        Guid channelId,
        RawEvent rawEvent,
        bool isAlarm)
    {
        try
        {
            // Every other event type is ignored silently.
            if (rawEvent is not CameraBuiltInIntrusionDetectionEvent analystEvent)
            {
                return;
            }

            if (ArchiveMode)
            {
                // Queuing only replaces the overlay's pending event; drawing happens later, when
                // the panel reports an archive frame.
                overlay
                    ?.QueueEvent(analystEvent);
            }
        }
        catch (Exception e)
        {
            ErrorLogger.Error(
                e,
                "Error while visualizing area analyst event");
        }
    }
}
