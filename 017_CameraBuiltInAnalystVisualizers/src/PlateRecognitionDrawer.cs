/*
 * Draws the last recognized licence plate over archive video frames. The constructor subscribes to
 * frame and canvas-size events and attaches the shared DrawingVisual; Dispose sets a flag and
 * unsubscribes. On each archive frame, the drawer waits for a stored event and asks the panel
 * whether the event's time suits the frame. It then either empties the visual or redraws it with
 * the plate image, or with the plate text when there is no image.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.PlateRecognition;
using GUISDK.Helpers;

internal class PlateRecognitionDrawer : IDisposable
{
    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _visual;
    private readonly Canvas _canvas;
    /// <summary>
    /// Volatile so that the value set by Dispose is seen by frame handlers already waiting in
    /// WaitForEventAsync.
    /// </summary>
    private volatile bool _isDisposed;
    /// <summary>
    /// Set by SetLastEvent and never reset here, so once an event arrives, every later frame draws
    /// that same event until a newer one replaces it.
    /// </summary>
    private CameraBuiltInPlateRecognitionEvent _lastEvent;

    public PlateRecognitionDrawer(IDrawingPanel drawingPanel, Canvas canvas, DrawingVisual visual)
    {
        _canvas = canvas;
        _drawingPanel = drawingPanel;
        _visual = visual;

        _drawingPanel.ArchiveFrameVisualized += OnArchiveFrameVisualized;
        _canvas.SizeChanged += OnCanvasSizeChanged;
        _drawingPanel.AddVisual(_visual);
    }
    private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Panel)
        {
            return;
        }
        // After a resize, the panel is cleared and this visual is attached again.
        _drawingPanel.ClearVisual();
        _drawingPanel.AddVisual(_visual);
    }

    public void Dispose()
    {
        // Set before unsubscribing, so handlers already awaiting see it and return without
        // drawing.
        _isDisposed = true;

        _drawingPanel.ArchiveFrameVisualized -= OnArchiveFrameVisualized;
        _canvas.SizeChanged -= OnCanvasSizeChanged;
    }

    public void SetLastEvent(CameraBuiltInPlateRecognitionEvent plateEvent)
    {
        // Сохраняем найденное событие.
        _lastEvent = plateEvent;
    }

    /// <summary>
    /// An async void handler; the try/catch keeps exceptions from escaping to the panel's event and
    /// logs them instead.
    /// </summary>
    private async void OnArchiveFrameVisualized()
    {
        try
        {
            CameraBuiltInPlateRecognitionEvent? plateEvent = await WaitForEventAsync();

            // Бывает, что события нет
            if (plateEvent == null || _isDisposed)
                return;

            // Если кадр слишком далеко от события или вообще еще не наступило, то событие не визуализуем
            if (!((Gardalor.GUI.IPluginArchiveViewer)_drawingPanel).IsNeedVisualizeEvent(plateEvent.EventTime))
            {
                // The cast throws if the panel is not an archive viewer, and the catch below logs
                // that. When the frame is out of range, the visual is emptied so an old plate does
                // not stay on screen.
                Invoking.InvokeIfRequired(ClearVisual);
                return;
            }
            DrawEvent(plateEvent);
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Error while handling plate recognition archive event");
        }
    }
    private void DrawEvent(CameraBuiltInPlateRecognitionEvent plateEvent)
    {
        // RenderOpen replaces everything the visual held, so each drawn event overwrites the
        // previous plate.
        Invoking.InvokeIfRequired(delegate
                                          {
                                              try
                                              {
                                                  // Рисуем номер (если сработало событие)
                                                  using DrawingContext drawingContext = _visual.RenderOpen();
                                                  var image = plateEvent.PlateImage;
                                    // A null or zero-length image falls back to drawing the plate
                                    // text.
                                    if (image == null || image.Length == 0)
                                    {
                                        DrawPlateText(plateEvent.PlateText, drawingContext);
                                    }
                                    else
                                    {
                                        DrawPlateImage(image, drawingContext);
                                    }
                                              }
                                              catch (Exception ex)
                                              {
                                                  ErrorLogger.Error(ex, "Error while drawing plate recognition archive event");
                                              }
                                          });
    }
    
    private void DrawPlateImage(byte[] imageData, DrawingContext drawingContext)
    {
        var bi = ImageHelper.ToBitmapImage(imageData);
        // Places the image 4% of the panel width from the right edge and 10% of the panel height
        // from the top.
        var plateRect = GetPlateRect(_drawingPanel, bi.Height, bi.Width, 0.04, 0.1);
        drawingContext.DrawRectangle(null, PlateBorderPen, plateRect);
        drawingContext.DrawImage(bi, plateRect);
    }

    private static readonly Pen PlateBorderPen = new Pen(System.Windows.Media.Brushes.Red, 3.0);

    /// <summary>
    /// Example: on an 800x600 panel, a 200x50 plate fits, giving right indent 32, top 60 and left
    /// 800-200-32=568. A 1000x250 plate is wider than the panel, so it shrinks to 800x200 at left
    /// 0, top 60.
    /// </summary>
    private static Rect GetPlateRect(IDrawingPanel panel, double height, double width, double rightIndentRatio, double topIndentRatio)
    {
        // Ограничиваем картинку шириной экрана
        // Отступы
        bool needResize = width > panel.PanelWidth;
        // ширина и высота результирующего прямоугольника
        double rectWidth = needResize ? panel.PanelWidth : width;
        // коэф измерения
        double ratio = width / height;
        // Keeps the source aspect ratio when the width is capped.
        double rectHeight = rectWidth / ratio;

        // A plate shrunk to the panel width spans it fully, so no right indent is left.
        double rightIndent = needResize ? 0 : rightIndentRatio * panel.PanelWidth;
        double topIndent = topIndentRatio * panel.PanelHeight;
        double leftIndent = panel.PanelWidth - rectWidth - rightIndent;
        return new Rect(leftIndent, topIndent, rectWidth, rectHeight);
    }

    private void DrawPlateText(string plateText, DrawingContext drawingContext)
    {
        // 20-point white text is drawn on a black rectangle sized to the text, placed by the same
        // indent rules as images.
        var formattedText = new FormattedText(plateText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 20.0, Brushes.White);

        var rect = GetPlateRect(_drawingPanel, formattedText.Height, formattedText.Width, 0.04, 0.1);
        drawingContext.DrawRectangle(Brushes.Black, null, rect);
        drawingContext.DrawText(formattedText, rect.TopLeft);
    }

    private async System.Threading.Tasks.Task<CameraBuiltInPlateRecognitionEvent?> WaitForEventAsync()
    {
        // Пока не нашли событие или не истек таймаут ожидания события
        Stopwatch stopwatch = Stopwatch.StartNew();
        // Polls every 300 ms, about ten checks in all. On timeout it returns _lastEvent unchanged,
        // which is null if no event was ever stored.
        while (stopwatch.ElapsedMilliseconds < 3000L)
        {
            // Если закрылась вкладка или событие уже получено, то выходим.
            if (_isDisposed || _lastEvent != null)
            {
                break;
            }

            // Ждем пока не появится событие.
            // А чтобы не грузить проц - делаем небольшие задержки перед каждой проверкой.
            await System.Threading.Tasks.Task.Delay(300);
        }

        return _lastEvent;
    }

    private void ClearVisual()
    {
        // Opening and disposing an empty drawing context leaves the visual with no content.
        using var drawingContext = _visual.RenderOpen();
    }
}
