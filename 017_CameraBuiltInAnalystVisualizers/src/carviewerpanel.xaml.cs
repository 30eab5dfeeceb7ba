/*
 * WPF user control that lists recognized plates and sizes itself from the host canvas.
 * UpdateLayout stores the canvas metrics, derives the panel height and width, then the cell size
 * and content offset that the control exposes as properties. It then raises WideLayoutChanged with
 * whether the canvas is at least 370 wide and asks the view model to trim its items.
 * Double-clicking a list item presents an archive video viewer full screen at that event's time.
 * It remembers the element presented before, and when the viewer is hidden it presents that
 * element again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK;

//<summary>
///Логика взаимодействия для CarViewerPanel.xaml
///</summary>
internal partial class CarViewerPanel : UserControl, ICarViewerPanel
    {
        private readonly IFullScreenController _fullScreenController;
        private const int MaxPanelWidth = 250;
        private const int ContainerHeight = 45;
        private const int TitleBarHeight = 40;
        private const int BottomPanelHeight = 30;
        private const double WideLayoutMinWidth = 370d;
        public event Action<bool> WideLayoutChanged;

        public CarViewerPanel(IFullScreenController fullScreenController)
        {
            _fullScreenController = fullScreenController;
            InitializeComponent();
        }

        /// <summary>
        /// Taken from DataContext when the control loads; until then UpdateLayout skips TrimItems.
        /// </summary>
        private PlateRecognitionListViewModel _viewModel;

        /// <summary>
        /// The last double-clicked item decides between switching channel and seeking within the
        /// same channel.
        /// </summary>
        private PlateRecognitionItemViewModel _lastPickedItem;

        private ArchiveVideoViewer _archiveVideoViewer;

        /// <summary>
        /// The element that was full screen before the video viewer, presented again once the
        /// viewer is hidden.
        /// </summary>
        private UIElement _previousUiElement;

        private double _contentOffsetX;
        private double _cellSize;
        private double _currentHeight;
        private double _canvasHeight;
        private double _canvasWidth;

        private bool _wasEventScreenShown;

        public int RowCount
        {
            get
            {
                // The result is truncated, for example 390 / 45 = 8.67 gives 8 rows.
                return (int)(_currentHeight / _cellSize);
            }
        }

        public double PanelWidth
        {
            get
            {
                return Width;
            }
        }

        public bool CanShowPanel
        {
            get
            {
                return true;
            }
        }

        public double ContentOffsetX
        {
            get
            {
                return _contentOffsetX;
            }
        }

        public double CellSize
        {
            get
            {
                return _cellSize;
            }
        }

        public void RefreshLayout()
        {
            // Re-runs the layout with the last stored canvas height, width and flag.
            UpdateLayout(_canvasHeight, _canvasWidth, _wasEventScreenShown);
        }

        public void UpdateLayout(double currentHeight, double actualWidth, bool wasEventScreenShown)
        {
            UpdateMetrics(currentHeight, actualWidth, wasEventScreenShown);
            computeControlSizes();
            // For example, a canvas 400 wide reports true and one 300 wide reports false.
            WideLayoutChanged?.Invoke(_canvasWidth >= WideLayoutMinWidth);
            _viewModel?.TrimItems();
        }

        private void UpdateMetrics(double currentHeight, double actualWidth,
            bool wasEventScreenShown)
        {
            _canvasHeight = currentHeight;
            _canvasWidth = actualWidth;
            _wasEventScreenShown = wasEventScreenShown;
            // A near-zero height still updates the stored metrics but leaves Height, Width and
            // _currentHeight unchanged.
            if (Math.Abs(currentHeight) < 0.01)
            {
                return;
            }

            // Space left for list rows, for example 500 - 40 * 2 - 30 = 390.
            _currentHeight = currentHeight - TitleBarHeight * 2 - BottomPanelHeight;
            // A negative remainder is kept in _currentHeight, so computeControlSizes then skips
            // its update.
            if (_currentHeight <= 0)
            {
                return;
            }

            // Without the selection flag, room for two title bars is added (390 gives 470); with
            // it, room for one (430).
            if (!wasEventScreenShown)
            {
                Height = _currentHeight + TitleBarHeight * 2;
            }
            else
            {
                Height = _currentHeight + TitleBarHeight;
            }

            // A canvas 400 wide gives Width 200, and one 600 wide gives 300, capped to 250; below
            // 370 the width is left as it was.
            if (actualWidth >= WideLayoutMinWidth)
            {
                var calculatedWidth = (int)(actualWidth / 2);
                if (calculatedWidth > MaxPanelWidth)
                {
                    calculatedWidth = MaxPanelWidth;
                }
                Width = calculatedWidth;
            }
        }

        private void computeControlSizes()
        {
            if (_currentHeight < 0)
            {
                return;
            }

            var paneWidth = Width;
            // With Width 250 an item is 83.3 high; at _currentHeight 390 that fits 4.68 rows, so
            // no shrink happens, the cell is capped to 45 and the offset is 125.
            var itemHeight = Width / (3.0);
            // Fewer than three rows fit, for example at _currentHeight 120: the item becomes 40
            // high, the pane 240 wide, the cell 40 and the offset 120.
            if (_currentHeight / itemHeight < 3)
            {
                itemHeight = _currentHeight / 3;
                itemHeight = itemHeight > ContainerHeight ? ContainerHeight : itemHeight;
                // paneWidth only feeds _contentOffsetX; the control's own Width is not changed
                // here.
                paneWidth = itemHeight * 3 * 2;
                if (paneWidth > MaxPanelWidth)
                {
                    paneWidth = MaxPanelWidth;
                }
            }

            _cellSize = (itemHeight > ContainerHeight) ? ContainerHeight : itemHeight;
            _contentOffsetX = paneWidth / 2.0;
        }

        private void CarViewerPanel_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel = DataContext as PlateRecognitionListViewModel;
        }

        private void HideVideoPreviewAction()
        {
            if (_archiveVideoViewer != null)
            {
                _archiveVideoViewer.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Unsubscribes on every hide, so each presentation gets one callback, which
            // moveToEvent subscribes again.
            _fullScreenController.PresentedElementHidden -= HideVideoPreviewAction;
            if (_previousUiElement != null)
            {
                (_previousUiElement as IPluginRtViewer)?.ShowSelectedElements(true);
                _fullScreenController.Present(_previousUiElement, true, true, false);
            }
            _previousUiElement = null;
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var listView = sender as ListView;
            if (listView != null)
            {
                moveToEvent(listView.SelectedItem);
            }
            e.Handled = true;
        }

        private void moveToEvent(object item)
        {
            var viewModel = item as PlateRecognitionItemViewModel;

            if (viewModel == null)
            {
                return;
            }

            // Saved before the viewer replaces it, so HideVideoPreviewAction can bring it back.
            _previousUiElement = (UIElement)_fullScreenController.PresentedUiElement;
            if (_archiveVideoViewer == null)
            {
                _archiveVideoViewer = new ArchiveVideoViewer();
            }
            _archiveVideoViewer.Visibility = System.Windows.Visibility.Visible;

            // The first pick, or a pick on another channel, switches the viewer's channel; a pick
            // on the same channel only seeks to the nearest frame.
            if (_lastPickedItem == null
                || _lastPickedItem.ChannelId != viewModel.ChannelId
               )
            {
                _archiveVideoViewer.SwitchToChannel(viewModel.ChannelId, viewModel.DateTime);
            }
            else
            {
                _archiveVideoViewer.MoveToNearestVideoFrame(viewModel.DateTime);
            }

            _archiveVideoViewer.ShowSelectedElements(true);

            // Picking the same item again visualizes the event immediately instead of after the
            // next frame arrives.
            if (_lastPickedItem != null &&
                _lastPickedItem.ChannelId == viewModel.ChannelId &&
                _lastPickedItem.DateTime == viewModel.DateTime)
            {
                _archiveVideoViewer.VisualizeEventImmediate(Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent.EventGuid, viewModel.DateTime);
            }
            else
            {
                _archiveVideoViewer.VisualizeEventAfterFrameCame(Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent.EventGuid, viewModel.DateTime);
            }

            _lastPickedItem = viewModel;
            _fullScreenController.Present(_archiveVideoViewer, true, true, true);
            // Subscribed after presenting, so hiding the viewer later restores the previous
            // element.
            _fullScreenController.PresentedElementHidden += HideVideoPreviewAction;
        }
    }
