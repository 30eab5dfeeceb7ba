/*
 * Routes live plate-recognition events into a car viewer panel placed on a parent canvas, and
 * keeps that panel's layout in step with the canvas size and the drawing panel's selection flag.
 * The constructor builds the panel and its list view model, pins the panel near the canvas's
 * top-right corner, subscribes to canvas size and selection changes, and then forces a first
 * layout. Dispose removes the same two subscriptions and takes the panel off the canvas. Both
 * handlers cache their input in fields, so every layout call passes the latest height, width and
 * selection flag together.
 */
using System;
using System.Windows.Controls;
using Gardalor;
using Gardalor.GUI;

internal class PlateEventRouter : IDisposable
    {
        private readonly Guid _pluginVisualizerId;
        private readonly Canvas _parentCanvas;
        private readonly IDrawingPanel _drawingPanel;
        private readonly CarViewerPanel _carViewerPanel;
        private readonly PlateRecognitionListViewModel _viewModel;

        private double _actualHeight;
        private double _actualWidth;
        private bool _wasEventScreenShown;
        public PlateEventRouter(Guid pluginVisualizerId, IPluginClientToolSet pluginClientToolSet, Canvas parentCanvas, IDrawingPanel drawingPanel)
        {
            _pluginVisualizerId = pluginVisualizerId;
            _parentCanvas = parentCanvas;
            _drawingPanel = drawingPanel;
            var fullScreenController = pluginClientToolSet.InteractionController.GridCellFullScreenController;
            _carViewerPanel = new CarViewerPanel(fullScreenController);
            // Anchors the panel to the canvas's right edge, 30 units below the top.
            Canvas.SetRight(_carViewerPanel, 0);
            Canvas.SetTop(_carViewerPanel, 30);
            _viewModel = new PlateRecognitionListViewModel(_carViewerPanel);
            _carViewerPanel.DataContext = _viewModel;
            // The panel reports whether the canvas width reaches its wide-layout threshold, and
            // the view model gets that flag to show or hide itself.
            _carViewerPanel.WideLayoutChanged += _viewModel.SetPanelVisible;
            parentCanvas.SizeChanged += CurrentCanvas_OnSizeChanged;
            parentCanvas.Children.Add(_carViewerPanel);
            drawingPanel.SelectionChanged += DrawingPanelOnSelectionChanged;
            // The panel's cached sizes are still zero here, so this pass skips the height metrics
            // and reports a non-wide layout until the first SizeChanged arrives.
            _carViewerPanel.RefreshLayout();
        }

        public void Dispose()
        {
            _parentCanvas.SizeChanged -= CurrentCanvas_OnSizeChanged;
            _parentCanvas.Children.Remove(_carViewerPanel);
            _drawingPanel.SelectionChanged -= DrawingPanelOnSelectionChanged;
        }

      //<summary>
      //Draws plate into the panel
      //</summary>
  public void DrawRecognizedPlate(Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent data, bool alarmed)
        {
            // A failure while building or inserting one item is logged and does not reach the
            // caller, so later events still get through.
            try
            {
                var carViewerItemData = new PlateRecognitionItemViewModel(data, _pluginVisualizerId, alarmed);
                _viewModel.InsertItemSorted(carViewerItemData, true);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "DrawRecognizedPlate");
            }
        }

      //<summary>
      //Sets show recognized plates option into the visualizer control
      //</summary>
  public void SetPlateFeedDisplayed(bool value)
        {
            _viewModel.SetFeedEnabled(value);
        }

        private void DrawingPanelOnSelectionChanged(bool f)
        {
            // The flag is stored so that later size changes keep the current selection state.
            _wasEventScreenShown = f;
            _carViewerPanel.UpdateLayout(_actualHeight, _actualWidth, _wasEventScreenShown);
        }

        private void CurrentCanvas_OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            var canvas = (System.Windows.Controls.Panel)sender;
            if (canvas == null)
            {
                return;
            }
            // Sizes are cached so that a selection change can re-run the layout without a canvas
            // at hand.
            _actualHeight = canvas.ActualHeight;
            _actualWidth = canvas.ActualWidth;
            _carViewerPanel.UpdateLayout(_actualHeight, _actualWidth, _wasEventScreenShown);
        }
    }
