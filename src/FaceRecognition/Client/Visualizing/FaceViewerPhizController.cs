/*
 * Draws an orange-red rectangle around a detected face onto the drawing panel whenever an archive
 * frame is visualized. DrawFaceRectangle only stores the event. The frame handler then uses the
 * latest stored event, polling for up to 5000 ms if none has arrived yet. On the UI thread it asks
 * the archive viewer whether that event's time should be shown, and either clears the visual or
 * redraws the rectangle. Dispose stops the polling through the cancellation token and detaches
 * from the panel.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Events;
using GUISDK.Helpers;

namespace FaceRecognition.Client.Visualizing
{
  internal class FaceViewerPhizController : IDisposable
  {
    private readonly DrawingVisual _drawingVisual = new DrawingVisual();
    private readonly IDrawingPanel _drawingPanel;
    private readonly Canvas _drawingCanvas;
    /// <summary>
    /// Stays null until DrawFaceRectangle is first called. It is not cleared afterwards, so each
    /// later frame redraws the latest event.
    /// </summary>
    private FaceDetectedNotifyEvent _nullableFaceEventToVisualize;
    private volatile bool _disposed;
    private readonly CancellationTokenSource _cancellationTokenSource;

    public DrawingVisual DrawingVisual
    {
      get { return _drawingVisual; }
    }

    public FaceViewerPhizController(IDrawingPanel drawingPanel, Canvas drawingCanvas)
    {
      if (drawingPanel == null) throw new ArgumentNullException("drawingPanel");
      if (drawingCanvas == null) throw new ArgumentNullException("drawingCanvas");
      _drawingPanel = drawingPanel;
      _drawingCanvas = drawingCanvas;
      _cancellationTokenSource = new CancellationTokenSource();

      _drawingPanel.ArchiveFrameVisualized += DrawingPanelOnArchiveFrameVisualized;
    }

    public void Dispose()
    {
      _disposed = true;
      _cancellationTokenSource.Cancel();
      _cancellationTokenSource.Dispose();

      _drawingPanel.ArchiveFrameVisualized -= DrawingPanelOnArchiveFrameVisualized;
    }

    public void DrawFaceRectangle(FaceDetectedNotifyEvent faceEvent)
    {
      _nullableFaceEventToVisualize = faceEvent;
    }

    private async Task WaitForFaceEventToCome()
    {
      // The limit is 5000 and is compared against elapsed milliseconds. Polling every 500 ms, the
      // loop checks at most about ten times.
      int waitingTimeSec = 5000;
      var sw = Stopwatch.StartNew();
      while ( sw.ElapsedMilliseconds < waitingTimeSec )
      {
        // Cancellation throws here, and the frame handler's catch logs the exception.
        _cancellationTokenSource.Token.ThrowIfCancellationRequested();

        if (_disposed || _nullableFaceEventToVisualize != null)
          break;

        await Task.Delay(500);
      }
    }

    private async void DrawingPanelOnArchiveFrameVisualized()
    {
      try
      {
        // When no event has been stored yet, the handler waits. It returns silently if none
        // arrives within the limit.
        if ( _nullableFaceEventToVisualize == null )
        {
          await WaitForFaceEventToCome();

          if (_nullableFaceEventToVisualize == null)
            return;
        }

        // The drawing runs through InvokeIfRequired because WPF visuals must be touched on the UI
        // thread.
        Invoking.InvokeIfRequired(
          () =>
          {
            var archiveViewer = _drawingPanel as IPluginArchiveViewer;
            if (archiveViewer == null) return;
            if (!archiveViewer.IsNeedVisualizeEvent(_nullableFaceEventToVisualize.EventTime))
            {
              _drawingPanel.ClearVisual();
              return;
            }
            var rct = GetFaceRecognitionAreaRect(_nullableFaceEventToVisualize);
            var pen = new Pen (Brushes.OrangeRed, 3);

            // The visual is added to the panel only when it has no visual parent yet, so it is
            // never added twice.
            if (AncestorHelper.FindVisualParent<UIElement>(_drawingVisual) == null)
              _drawingPanel.AddVisual(_drawingVisual);

            // RenderOpen replaces the visual's previous content, so only one rectangle is shown at
            // a time.
            using ( DrawingContext dc = _drawingVisual.RenderOpen() )
            {
              dc.DrawRectangle(null, pen, rct);
            }
          });
      }
      catch (Exception e)
      {
        LogManager.LogException(e, "FaceViewerPhizController -> Ошибка при попытке отрисовать событие");
      }
    }

    /// <summary>
    /// Face coordinates are multiplied by the panel size and padded by 10 on each side. For
    /// example, with FaceTop 0.8, FaceHeight 0.2 and PanelHeight 500, the top is 390 and the height
    /// is 120. Because 510 exceeds 500, the height is cut to 500 - 390 - 5 = 105.
    /// </summary>
    private Rect GetFaceRecognitionAreaRect(FaceDetectedNotifyEvent faceEvent)
    {
      var recognitionAreaHeightInPics = faceEvent.FaceHeight*_drawingPanel.PanelHeight + 20;
      var recognitionAreaTopInPics = faceEvent.FaceTop*_drawingPanel.PanelHeight - 10;
      if (recognitionAreaHeightInPics + recognitionAreaTopInPics > _drawingPanel.PanelHeight)
        recognitionAreaHeightInPics = _drawingPanel.PanelHeight - recognitionAreaTopInPics - 5;

      return new Rect
             {
               X = faceEvent.FaceLeft*_drawingPanel.PanelWidth - 10,
               Y = recognitionAreaTopInPics,
               Width = faceEvent.FaceWidth*_drawingPanel.PanelWidth + 20,
               Height = recognitionAreaHeightInPics
             };
    }
  }
}
