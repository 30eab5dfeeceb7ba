/*
 * Sizes the plate list panel from the drawing canvas dimensions, and opens an archive video viewer
 * full screen when a list item is double-clicked. OnDrawingCanvasSizeChanged stores the last
 * height, width and selection state. It then sets the control's Height and Width, derives one
 * item's height and the additional-info width, raises PanelSizeChanged and asks the view model to
 * refresh its items. SetVisualizerParams and NotifyAboutLicenseError replay the stored size, so
 * new settings or a license error take effect at once. Full-screen state is kept in
 * _fullScreenElement: it holds whatever was presented before the archive viewer, and that element
 * is presented again when the viewer is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK;

namespace PlateRecognition.Client.Visualizing
{
    internal partial class CarViewerPanel : ICarViewerPanelSizeGetter, IDisposable
    {
        /// <summary>
        /// Read only when the panel is at least 370 wide, to choose between full and half width.
        /// </summary>
        private CarVisualizerParams _settings;
        private bool _showAdditionalInfo;
        private double _additionalInfoWidth;
        private double _oneItemHeight;
        /// <summary>
        /// Canvas height minus two button rows and one indicator row; for example, 300 - 40 * 2 -
        /// 30 = 190.
        /// </summary>
        private double _platesPanelHeight;
        private const int MaxPanelWidth = 250;
        /// <summary>
        /// Truncated count of items that fit; for example, a plates height of 190 with an item
        /// height of 45 gives 4.
        /// </summary>
        public int MaxItemsCount => (int)(_platesPanelHeight / _oneItemHeight);
        /// <summary>
        /// Ratio of an item's width to its height.
        /// </summary>
        private const double ProportionIndex = 3;
        private const int MaxItemHeight = 45;
        private const int MinItemsCount = 3;
        private const int ButtonsStandartHeight = 40;
        private const int IndicatorsStandartHeight = 30;
        public double ItemWidth => Width;
        public bool ShowAdditionalInfo => _showAdditionalInfo;
        public double AdditionalInfoWidth => _additionalInfoWidth;
        public double OneItemHeight => _oneItemHeight;
        /// <summary>
        /// The last size and selection passed in are kept so that settings or license changes can
        /// re-run the layout without new input.
        /// </summary>
        private double _lastPanelHeight;
        private double _lastPanelWidth;
        private bool _lastIsSelected;
        private ArchiveVideoViewer _archiveVideoViewer;
        private readonly IFullScreenController _fullScreenController;
        private readonly bool _plateRecognEnabled;
        /// <summary>
        /// Element that was presented full screen before the archive viewer; it is restored when
        /// the viewer is hidden.
        /// </summary>
        private UIElement _fullScreenElement;
        private CarViewerPanelVm _carViewerPanelVm;
        /// <summary>
        /// Last item opened full screen; it decides between switching channel and seeking, and
        /// between immediate and deferred event display.
        /// </summary>
        private CarViewerPanelItemVm _lastFullScreenItemVm;

        /// <summary>
        /// The argument is true when the last panel width is at least 370.
        /// </summary>
        public event Action<bool> PanelSizeChanged;

        public CarViewerPanel(IFullScreenController fullScreenController, bool plateRecognEnabled)
        {
            _fullScreenController = fullScreenController;
            _plateRecognEnabled = plateRecognEnabled;
            InitializeComponent();
        }

        public void Dispose()
        {
            if (_fullScreenController != null)
            {
                // Removes the handler that OpenArchiveInFullscreen attaches; the constructor does
                // not check the controller for null, hence the guard.
                _fullScreenController.PresentedElementHidden -= FullScreenControllerOnElementHidden;
            }
        }
        public void SetVisualizerParams(CarVisualizerParams settings)
        {
            _settings = settings;
            _showAdditionalInfo = settings.CarPanelAdditionalInfoType != CarPanelAdditionalInfoTypes.OnlyPlate;
            // Replays the stored size so the new settings are applied to the layout immediately.
            OnDrawingCanvasSizeChanged(_lastPanelHeight, _lastPanelWidth, _lastIsSelected);
        }

        public void NotifyAboutLicenseError()
        {
            // Re-runs only the control sizing, so Width reflects the view model's IsLisenseError;
            // item sizes are not recomputed and no event is raised.
            SetContolSizeInternal(_lastPanelHeight, _lastPanelWidth, _lastIsSelected);
        }

        public void OnDrawingCanvasSizeChanged(double panelHeight, double panelWidth, bool isSelected)
        {
            // Control sizing must come first, because SetOneItemSizes reads the Width and
            // _platesPanelHeight it sets.
            SetContolSizeInternal(panelHeight, panelWidth, isSelected);
            SetOneItemSizes();
            PanelSizeChanged?.Invoke(_lastPanelWidth >= 370);
            _carViewerPanelVm?.UpdateItems();
        }

        private void SetContolSizeInternal(double panelHeight, double panelWidth, bool isSelected)
        {
            // Stored before the early returns, so later replays use these values even when they
            // are zero or too small.
            _lastPanelHeight = panelHeight;
            _lastPanelWidth = panelWidth;
            _lastIsSelected = isSelected;
            // A height within 0.01 of zero leaves every size as it was.
            if (Math.Abs(panelHeight) < 0.01)
            {
                return;
            }

            _platesPanelHeight = panelHeight - ButtonsStandartHeight * 2 - IndicatorsStandartHeight;
            if (_platesPanelHeight <= 0)
            {
                return;
            }

            // An unselected panel keeps two button rows and a selected one keeps one; a plates
            // height of 190 gives 270 or 230.
            if (!isSelected)
            {
                Height = _platesPanelHeight + ButtonsStandartHeight * 2;
            }
            else
            {
                Height = _platesPanelHeight + ButtonsStandartHeight;
            }

            // Below 370 the Width is left at its previous value.
            if (panelWidth >= 370)
            {
                // Half the width, truncated and capped at 250; for example, 400 gives 200 and 600
                // gives 250.
                var maxAdditionalInfoWidth = (int)(panelWidth / 2);
                if (maxAdditionalInfoWidth > MaxPanelWidth)
                {
                    maxAdditionalInfoWidth = MaxPanelWidth;
                }

                if (_carViewerPanelVm != null && _carViewerPanelVm.IsLisenseError)
                {
                    Width = maxAdditionalInfoWidth;
                }
                else if (_settings.CarPanelAdditionalInfoType != CarPanelAdditionalInfoTypes.OnlyPlate && _settings.ViewMode == CarPanelViewModes.ShowSeveralPlates)
                {
                    Width = maxAdditionalInfoWidth;
                }
                else
                {
                    // Plate-only or single-plate layouts take half of that; 450 gives 225 and then
                    // 112.5, since the division is done as a double.
                    Width = maxAdditionalInfoWidth / 2d;
                }
            }
        }

        /// <summary>
        /// Starts from an item height of Width / 3; if fewer than 3 items would fit, it uses a
        /// third of the plates height capped at 45 and recomputes the width from it. Example: Width
        /// 250 and plates height 190 give 83.3, which fits only 2.28 items, so 63.3 is used, capped
        /// to 45; with additional info the width becomes 45 * 3 * 2 = 270, capped to 250, and
        /// _additionalInfoWidth becomes 125.
        /// </summary>
        private void SetOneItemSizes()
        {
            // With recognition disabled, the previous item sizes stay in place.
            if (!_plateRecognEnabled)
            {
                return;
            }

            // Only a negative plates height stops here; zero continues.
            if (_platesPanelHeight < 0)
            {
                return;
            }

            double maxAdditionalInfoWidth;
            double potentialItemHeight;
            if (_showAdditionalInfo)
            {
                maxAdditionalInfoWidth = Width;
                potentialItemHeight = Width / ProportionIndex;

            }
            else
            {
                maxAdditionalInfoWidth = Width / 2;
                potentialItemHeight = Width / ProportionIndex;
                _additionalInfoWidth = 0;
            }

            if (_platesPanelHeight / potentialItemHeight < MinItemsCount)
            {
                potentialItemHeight = _platesPanelHeight / MinItemsCount;
                potentialItemHeight = potentialItemHeight > MaxItemHeight ? MaxItemHeight : potentialItemHeight;

                if (_showAdditionalInfo)
                {
                    // With additional info, the width covers both the plate and the info, twice
                    // the plate width.
                    maxAdditionalInfoWidth = potentialItemHeight * ProportionIndex * 2;
                }
                else
                {
                    maxAdditionalInfoWidth = potentialItemHeight * ProportionIndex;
                }

                if (maxAdditionalInfoWidth > MaxPanelWidth)
                {
                    maxAdditionalInfoWidth = MaxPanelWidth;
                }
            }

            // The cap applies even when the branch above is skipped; for example, Width 250 on a
            // 600 plates height gives 83.3, which becomes 45.
            _oneItemHeight = potentialItemHeight > MaxItemHeight ? MaxItemHeight : potentialItemHeight;
            if (_showAdditionalInfo)
            {
                _additionalInfoWidth = maxAdditionalInfoWidth / 2;
            }
            else
            {
                _additionalInfoWidth = 0;
            }
        }

        private void CarViewerVisualizer_OnLoaded(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not this view model type, the field stays null and every
            // null-conditional call on it is skipped.
            _carViewerPanelVm = DataContext as CarViewerPanelVm;
            _carViewerPanelVm?.LoadElements(false);
        }

        private void FullScreenControllerOnElementHidden()
        {
            if (_archiveVideoViewer != null)
            {
                _archiveVideoViewer.Visibility = Visibility.Hidden;
            }
            // Detaches itself, so the handler runs once per full-screen opening.
            _fullScreenController.PresentedElementHidden -= FullScreenControllerOnElementHidden;
            if (_fullScreenElement != null)
            {
                (_fullScreenElement as IPluginRtViewer)?.ShowSelectedElements(true);
                _fullScreenController.Present(_fullScreenElement, true, true, false);
            }
            _fullScreenElement = null;
        }

        internal void SelectItem(CarViewerPanelItemVm item)
        {
            ListView.SelectedItem = item;
        }

        internal void ReSelectSelectedItem()
        {
            // Clearing and then restoring the selection forces a selection change even when the
            // same item stays selected.
            var selectedItem = ListView.SelectedItem;
            ListView.SelectedItem = null;
            ListView.SelectedItem = selectedItem;
        }

        private void ListView_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var listView = sender as ListView;
            if (listView != null)
            {
                // Opens the list's currently selected item; the event is marked handled so the
                // list does not process the double click further.
                OpenArchiveInFullscreen(listView.SelectedItem);
            }
            e.Handled = true;
        }

        private void ListView_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press pauses the view model's automatic selection, passing 2.
            _carViewerPanelVm?.DisabeTemporallyAutoSelection(2);
        }

        private void OpenArchiveInFullscreen(object sender)
        {
            var item = sender as CarViewerPanelItemVm;
            if (item == null)
            {
                return;
            }

            // Remembers the current full-screen element so FullScreenControllerOnElementHidden can
            // present it again.
            _fullScreenElement = _fullScreenController.PresentedUiElement;

            // The viewer is created on first use and reused on later openings.
            if (_archiveVideoViewer == null)
            {
                _archiveVideoViewer = new ArchiveVideoViewer();
            }

            _archiveVideoViewer.Visibility = Visibility.Visible;

            // Switches channel on the first opening or when the channel differs; otherwise it
            // seeks within the already loaded channel.
            if (_lastFullScreenItemVm == null ||
                _lastFullScreenItemVm.ChannelId != item.ChannelId)
            {
                _archiveVideoViewer.SwitchToChannel(item.ChannelId, item.DateTime);
            }
            else
            {
                _archiveVideoViewer.MoveToNearestVideoFrame(item.DateTime);
            }

            _archiveVideoViewer.ShowSelectedElements(true);

            // Reopening the same channel and time shows the event at once; any other item waits
            // for the frame at its time to arrive.
            if (_lastFullScreenItemVm != null &&
                (_lastFullScreenItemVm.ChannelId == item.ChannelId &&
                 _lastFullScreenItemVm.DateTime == item.DateTime))
            {
                _archiveVideoViewer.VisualizeEventImmediate(PluginDefinition.PlateEventId, item.DateTime);
            }
            else
            {
                _archiveVideoViewer.VisualizeEventAfterFrameCame(PluginDefinition.PlateEventId, item.DateTime);
            }

            _lastFullScreenItemVm = item;
            _fullScreenController.Present(_archiveVideoViewer, true, true, true);
            // Subscribed after presenting; the handler unsubscribes itself when the viewer is
            // hidden.
            _fullScreenController.PresentedElementHidden += FullScreenControllerOnElementHidden;
        }


    }
}
