/*
 * Draws the outline of an area-intrusion event over archive video. An event handed in by
 * QueueEvent is held as pendingEvent. When the drawing panel reports a visualized archive frame,
 * the handler polls for that event for up to about three seconds. It then asks the archive viewer
 * whether the event's time should be shown, and either clears or redraws the shared DrawingVisual
 * on the UI thread. Resizing the container re-attaches the visual, and Dispose unhooks both
 * handlers and ends any wait early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Basic.Device.Analysts.AreaMonitoring;
using GUISDK.Helpers;

namespace CameraBuiltInAnalystVisualizers
{
    // this subscribe to video panel events 
    internal class AreaIntrusionOverlay : IDisposable
    {
        private static readonly Pen OutlinePen = new Pen(Brushes.Red, 3);

        private readonly Gardalor.GUI.IDrawingPanel drawingPanel;

        private readonly DrawingVisual visual;

        private readonly Canvas container;

        /// <summary>
        /// Volatile because the polling loop reads it across awaits while Dispose may set it from
        /// another call path.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// Holds only the latest event; each QueueEvent overwrites it, and reading it does not
        /// reset it.
        /// </summary>
        private CameraBuiltInIntrusionDetectionEvent pendingEvent;

        public AreaIntrusionOverlay(
            Gardalor.GUI.IDrawingPanel panel,
            Canvas canvas,
            DrawingVisual drawingVisual)
        {
            container = canvas;
            drawingPanel = panel;
            visual = drawingVisual;
            drawingPanel.ArchiveFrameVisualized +=
                OnArchiveFrameVisualized;
            container.SizeChanged += OnContainerSizeChanged;
            // The visual is attached once here; ClearVisual and the resize handler re-attach it
            // after clearing the panel.
            drawingPanel.AddVisual(visual);
        }

        /// <summary>
        /// The handler is async void, so the try/catch keeps an exception from escaping to the
        /// caller as an unobserved crash.
        /// </summary>
        private async void
            OnArchiveFrameVisualized()
        {
            try
            {
                // A null result means no event arrived within the wait, and nothing is drawn or
                // cleared.
                CameraBuiltInIntrusionDetectionEvent archiveEvent =
                    await WaitForEventAsync();


                // draw only if analyst result found
                if (archiveEvent is not null)
                {
                    // The direct cast assumes the panel also implements IPluginArchiveViewer; if
                    // it does not, the cast throws and the catch below logs the error.
                    var anchor = (Gardalor.GUI.IPluginArchiveViewer)drawingPanel;

                    var eventTime = archiveEvent.EventTime;

                    if (!anchor.IsNeedVisualizeEvent(eventTime))
                    {
                        // The event time is not to be shown for this frame, so any earlier outline
                        // is removed.
                        Invoking.InvokeIfRequired(ClearVisual);
                        return;
                    }

                    // The drawing must touch WPF objects on their owning thread, and the await
                    // above may resume elsewhere.
                    Invoking.InvokeIfRequired(() =>
                        DrawEvent(archiveEvent));
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.Error(
                    exception,
                    "Error while handling area analyst archive event");
            }
        }

        // event handlers
        private void OnContainerSizeChanged(
            object sender,
            SizeChangedEventArgs e)
        {
            if (sender is not Panel)
            {
                return;
            }

            // Clearing and re-adding the visual re-attaches the outline after a resize; the
            // outline itself is only redrawn on the next frame event.
            drawingPanel
                .ClearVisual();

            drawingPanel
                .AddVisual(visual);
        }

        private void DrawEvent(
            CameraBuiltInIntrusionDetectionEvent intrusionEvent)
        {
            try
            {
                // Opening the render context replaces the visual's previous content, so each call
                // draws just the current outline.
                using var drawingContext = visual.RenderOpen();

                List<System.Drawing.PointF> coordinates =
                    intrusionEvent.GetNormalizedCoordinates();

                var startPoint = default(Point);

                var segments = new List<LineSegment>();
                for (var i = 0; i < coordinates.Count; i++)
                {
                    System.Drawing.PointF point = coordinates[i];

                    // Coordinates are fractions of the panel, so on an 800×600 panel the point
                    // (0.5, 0.25) maps to (400, 150).
                    var x = point.X * drawingPanel.PanelWidth;
                    var y = point.Y * drawingPanel.PanelHeight;

                    // The first point starts the figure and each later point adds one line segment
                    // to it.
                    if (i == 0)
                    {
                        startPoint = new Point(x, y);
                    }
                    else
                    {
                        var lineSegment = new LineSegment(new Point(x, y), true);
                        segments.Add(lineSegment);
                    }
                }

                // The closed figure joins the last point back to the first; with no coordinates,
                // the figure is an empty one starting at (0, 0).
                var path =
                    new PathFigure(startPoint, segments, true);

                var geometry = new PathGeometry(new[] { path });

                // A null brush leaves the area unfilled, so only the red 3-pixel outline is drawn.
                drawingContext.DrawGeometry(null, OutlinePen, geometry);
            }
            catch (Exception exception)
            {
                ErrorLogger.Error(
                    exception,
                    "Error while drawing area analyst archive event");
            }
        }


        private async Task<CameraBuiltInIntrusionDetectionEvent>
            WaitForEventAsync()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // wait at most 3 seconds for data.
            while (stopwatch.ElapsedMilliseconds < 3000)
            {
                if (disposed)
                {
                    // After Dispose, the wait returns whatever is held at once, possibly null,
                    // instead of finishing its full delay.
                    return pendingEvent;
                }

                if (pendingEvent is not null)
                {
                    return pendingEvent;
                }

                await Task.Delay(300);
            }

            // On timeout this is usually null, unless an event arrived during the last delay.
            return pendingEvent;
        }

        /// <summary>
        /// An opened and immediately closed render context empties the visual, and re-adding it
        /// keeps it attached for later drawing.
        /// </summary>
        private void ClearVisual() {drawingPanel.ClearVisual(); visual.RenderOpen().Close(); drawingPanel.AddVisual(visual);}

        public void Dispose()
        {
            // The flag is set first so an in-progress wait returns on its next check.
            disposed = true;
            drawingPanel.ArchiveFrameVisualized -=
                OnArchiveFrameVisualized;
            container.SizeChanged -= OnContainerSizeChanged;
        }

        public void QueueEvent(
            CameraBuiltInIntrusionDetectionEvent intrusionEvent)
        {
            pendingEvent = intrusionEvent;
        }
    }
}
