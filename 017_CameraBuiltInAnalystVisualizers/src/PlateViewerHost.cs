/*
 * Puts a CarViewerPanel on one camera's canvas and feeds it plate events. The constructor links
 * the panel, its PlateRecognitionViewModel and the grid cell's full-screen controller. It also
 * subscribes to canvas resizes and drawing-panel selection changes. Both handlers store the latest
 * size or selection and call ApplyLayout with all three values. Dispose removes those two
 * subscriptions and takes the panel off the canvas.
 */
using System;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using Gardalor;
using Gardalor.GUI;
using Basic.Device.Analysts.Events;

[SuppressMessage("ReSharper", "InconsistentNaming")]
internal class PlateViewerHost : IDisposable
{
    private readonly Guid _cameraGuid;
    private readonly Canvas _targetCanvas;
    private readonly CarViewerPanel _carViewerPanel;
    private readonly IDrawingPanel _drawingPanel;
    private readonly PlateRecognitionViewModel _listView;

    /// <summary>
    /// These are the latest canvas size and selection, combined on every layout call.
    /// </summary>
    private double _height;
    private double _width;
    private bool _isFullScreen;

    public PlateViewerHost(Guid cameraGuid, IPluginClientToolSet plugin, Canvas targetcanvas, IDrawingPanel drawingpanel)
    {
        _cameraGuid = cameraGuid;
        _targetCanvas = targetcanvas;
        _drawingPanel = drawingpanel;
        var fullScreenController = plugin.InteractionController.GridCellFullScreenController;
        _carViewerPanel = new CarViewerPanel(fullScreenController);
        // The panel is pinned to the right edge, 30 below the top.
        Canvas.SetRight(_carViewerPanel, 0);
        Canvas.SetTop(_carViewerPanel, 30);
        _listView = new PlateRecognitionViewModel(_carViewerPanel);
        _carViewerPanel.DataContext = _listView;
        _carViewerPanel.Show += _listView.SetViewActive;

        _targetCanvas.SizeChanged += CnvGrid_SizeChanged;
        _targetCanvas.Children.Add(_carViewerPanel);
        drawingpanel.SelectionChanged += DrawingPanel_OnSelectionChanged;
        // The sizes are still zero here, so Show fires false and the view model starts inactive
        // until the canvas is at least 370 wide.
        _carViewerPanel.Refresh();
    }

    public void Dispose()
    {
		_targetCanvas.SizeChanged -= CnvGrid_SizeChanged;
		_targetCanvas.Children.Remove(_carViewerPanel);
        _drawingPanel.SelectionChanged -= DrawingPanel_OnSelectionChanged;
    }

    public void AddPlate(CameraBuiltInPlateRecognitionEvent plate, bool isAlarm)
    {
        try
        {
            // A failure while building or adding the item is logged and swallowed, so it never
            // reaches the caller.
            var vm = new PlateRecognitionItem(plate, _cameraGuid, isAlarm);

            _listView.AddItem(vm, true);
        }
        catch (Exception e)
        {
            ErrorLogger.Log(e, "DrawRecognizedPlate");
        }
    }


    public void UpdateSelection(bool isSelectedOnly)
    {
        _listView.SetRecognitionEnabled(isSelectedOnly);
    }

    private void DrawingPanel_OnSelectionChanged(bool isSelected)
    {
        // Selection acts as the full-screen flag and is kept for later resizes.
        _isFullScreen = isSelected;
        _carViewerPanel.ApplyLayout(_height, _width, _isFullScreen);
    }

    private void CnvGrid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        var cnvGrid = (Panel)sender;
        if (cnvGrid == null) return;
        // The canvas's actual size is used, with the selection flag kept from the last selection
        // change.
        _height = cnvGrid.ActualHeight;
        _width = cnvGrid.ActualWidth;
        _carViewerPanel.ApplyLayout(_height, _width, _isFullScreen);
    }
}
