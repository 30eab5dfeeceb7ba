/*
 * Turns mouse drags and wheel turns over a video panel into pan and zoom requests. It places a
 * transparent Grid sized to the drawing panel, centred on the canvas, and listens to its mouse
 * events; ApplySettings decides whether dragging is allowed and how tall the grid is, and canvas
 * resizes re-centre it. During a drag each move converts the previous and current points to panel
 * fractions, maps both through the transformer and passes them to PanRequested. Dispose unhooks
 * the handlers and removes the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Gardalor.GUI;
using FishEye;

internal sealed class FishEyePanController : IDisposable
{
    private readonly Canvas _control;
    private readonly IDrawingPanel _drawingPanel;
    private readonly FishEyeVideoTransformer _model;
    private readonly Grid _grid;
    private bool _isMouseDown;
    private bool _isMovingEnabled;
    private Point _localMousePosition;
    /// <summary>
    /// Height factor for the grid: ApplySettings sets 0.75 for the circular panorama and 1
    /// otherwise, and resizes reuse it.
    /// </summary>
    private double _gridScale = 1;

    public Action<PolarCoordinate, PolarCoordinate> PanRequested;

    public Action<double> ZoomRequested;

    public FishEyePanController(Canvas control, FishEyeVideoTransformer model, IDrawingPanel drawingPanel)
    {
        _control = control;
        _model = model;
        _drawingPanel = drawingPanel;

        _grid = new Grid()
        {
            Width = _drawingPanel.PanelWidth,
            Height = _drawingPanel.PanelHeight,
            Background = new SolidColorBrush(Colors.Transparent)
        };
        _control.SizeChanged += OnControlSizeChanged;
        _control.Children.Add(_grid);
        _isMouseDown = false;

        _grid.MouseDown += OnGridMouseDown;
        _grid.MouseUp += OnGridMouseUp;
        _grid.MouseMove += OnGridMouseMove;
        _grid.MouseWheel += OnGridMouseWheel;
        _grid.MouseLeave += OnGridMouseLeave;
    }

    public void ApplySettings(FishEyeVisualisatorSettings settings)
    {
        _gridScale = (settings.Mode == FishEyeVisMode.CircularPanorama) ? 0.75 : 1;
        ControlResize(_gridScale);

        _isMovingEnabled = IsCursorNeeded(settings);
        if (_isMovingEnabled)
            _grid.Cursor = Cursors.Hand;
        else
        {
            _grid.Cursor = Cursors.Arrow;
            // Clearing the flag ends a drag that was in progress when moving got disabled.
            _isMouseDown = false;
        }
    }

    public void Dispose()
    {
        _grid.MouseDown -= OnGridMouseDown;
        _grid.MouseUp -= OnGridMouseUp;
        _grid.MouseMove -= OnGridMouseMove;
        _grid.MouseWheel -= OnGridMouseWheel;
        _grid.MouseLeave -= OnGridMouseLeave;

        _control.SizeChanged -= OnControlSizeChanged;
        _control.Children.Remove(_grid);
    }

    /// <summary>
    /// Divides by the full panel size, not the grid size, so in the circular panorama the reachable
    /// Y fractions stop below 0.75.
    /// </summary>
    private static Point ScalCoordinates(Point mousePosition, double panelWidth, double panelHeight)
    {
        return new Point(mousePosition.X / panelWidth, mousePosition.Y / panelHeight);
    }

    /// <summary>
    /// Accepts only points in [0, 1) on both axes, so a point on or past the right or bottom edge
    /// is rejected.
    /// </summary>
    private static bool IsValidVideoPosition(Point position)
    {
        if (position.X < 0 || position.Y < 0)
            return false;
        if (position.X >= 1 || position.Y >= 1)
            return false;
        return true;
    }

    private static bool IsCursorNeeded(FishEyeVisualisatorSettings settings)
    {
        switch (settings.Mode)
        {
            case FishEyeVisMode.VirtualPtz:
            case FishEyeVisMode.WallPtz:
            case FishEyeVisMode.CircularPanorama:
                return settings.IsJoysticsVisible ? true : false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Centres using the unscaled panel height, so a scaled grid keeps the same top as a full one
    /// and only its bottom moves up. With an 800 by 600 canvas and a 640 by 480 panel the grid sits
    /// at (80, 60) and is 480 tall, or 360 at scale 0.75.
    /// </summary>
    private void ControlResize(double scale = 1)
    {
        var tmpCanvasSize = _control.RenderSize;
        var tmpPanelWidth = _drawingPanel.PanelWidth;
        var tmpPanelHeight = _drawingPanel.PanelHeight;
        var tmpLeftPanelPos = (tmpCanvasSize.Width - tmpPanelWidth) / 2;
        var topPanelPos = (tmpCanvasSize.Height - tmpPanelHeight) / 2;
        _grid.Width = tmpPanelWidth;
        _grid.Height = tmpPanelHeight * scale;

        Canvas.SetLeft(_grid, tmpLeftPanelPos);
        Canvas.SetTop(_grid, topPanelPos);
    }

    private void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Resizing keeps the scale chosen by the current mode, so the circular panorama's reduced
        // height survives a size change.
        ControlResize(_gridScale);
    }

    private void OnGridMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (!_isMovingEnabled)
            return;
        // One standard wheel notch of 120 becomes a zoom step of 30.
        ZoomRequested?.Invoke(e.Delta / 4.0);
        e.Handled = true;
    }

    private void OnGridMouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            if (!_isMouseDown || !_isMovingEnabled)
                return;
            var tmpControlMousePosition = e.GetPosition(_grid);
            var scopedMousePosition = ScalCoordinates(tmpControlMousePosition, _drawingPanel.PanelWidth, _drawingPanel.PanelHeight);
            var scopedLocalMousePosition = ScalCoordinates(_localMousePosition, _drawingPanel.PanelWidth, _drawingPanel.PanelHeight);
            // When either point is rejected the anchor is left unchanged, so the next valid move
            // pans from the last accepted point.
            if (!(IsValidVideoPosition(scopedLocalMousePosition) && IsValidVideoPosition(scopedMousePosition)))
                return;
            var toPosition = _model.MapPoint((float)scopedMousePosition.X, (float)scopedMousePosition.Y);
            var fromPosition = _model.MapPoint((float)scopedLocalMousePosition.X, (float)scopedLocalMousePosition.Y);

            PanRequested?.Invoke(fromPosition, toPosition);
            // Moving the anchor after each pan makes every request cover only the step since the
            // previous move, not the whole drag.
            _localMousePosition = tmpControlMousePosition;
        }
        finally { e.Handled = true; }
    }

    private void OnGridMouseUp(object sender, MouseButtonEventArgs e)
    {
        SetDefaultGridCursor();
    }

    private void OnGridMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (!_isMovingEnabled)
            return;
        _isMouseDown = true;
        _grid.Cursor = Cursors.SizeAll;
        var panelCoords = e.GetPosition(_grid);
        _localMousePosition = panelCoords;
    }

    private void OnGridMouseLeave(object sender, MouseEventArgs e)
    {
        SetDefaultGridCursor();
    }

    private void SetDefaultGridCursor()
    {
        if (!_isMovingEnabled)
            return;
        _isMouseDown = false;
        _grid.Cursor = Cursors.Hand;
    }
}
