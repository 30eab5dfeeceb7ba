/*
 * Sizes the car list panel laid over a video view and opens a list item in a full-screen archive
 * player. The host passes the canvas size to OnDrawingCanvasSizeChanged. SetContolSizeInternal
 * stores that size and sets Height and Width. SetOneItemSizes derives a row height from that
 * Width, and MaxItemsCount divides the list height by the row height. The view model is then asked
 * to update its items. A mouse handler on the list presents the archive viewer full screen, and
 * hiding the viewer brings back whatever was presented before.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor.GUI;
using AutoVPRSPlugin;
using GUISDK;
using MacroscopSDK;
using DXPanel = System.Windows.Controls.DockPanel;

namespace PlateRecognition.Client.Visualizing
{
    internal interface ICarViewerPanelParams
    {
        int MaxItemsCount { get; }
        bool ShowAdditionalInfo { get; }
    }

    internal partial class CarViewerPanel : ICarViewerPanelParams, IDisposable
    {
        public CarViewerPanel(IFullScreenController fullScreenController)
        {
            _fullScreenController = fullScreenController;
            InitializeComponent();
        }

        #region Fields

        #region Private Fields

        /// <summary>
        /// SetContolSizeInternal reads this in its wide-panel branch, so SetVisualizerParams has to
        /// run before a width of 370 or more arrives, unless the view model reports a module error.
        /// </summary>
        private CarVisualizerParams _settings;
        private bool _showAdditionalInfo;
        /// <summary>
        /// Row height set by SetOneItemSizes; it stays 0 until the first sizing.
        /// </summary>
        private double _oneItemHeight;
        /// <summary>
        /// Height given to the plate list: the canvas height minus one button row and the indicator
        /// row.
        /// </summary>
        private double _platesPanelHeight;

        private const int MaxPanelWidth = 250;
        /// <summary>
        /// Width divided by this gives the row height: a 250-wide panel gives 35, and a 125-wide
        /// one gives 17.5.
        /// </summary>
        private const double ProportionIndex = 7.142857142857143;
        private const int MaxItemHeight = 45;
        private const int MinItemHeight = 35;
        private const int ButtonsStandartHeight = 40;
        private const int IndicatorsStandartHeight = 30;

        // Стартовый размер. просто для заглушки
        private double _lastPanelHeight = 0;
        /// <summary>
        /// Last arguments given to OnDrawingCanvasSizeChanged, replayed by SetVisualizerParams and
        /// NotifyAboutLicenseError.
        /// </summary>
        private double _lastPanelWidth = 0;
        private bool _lastIsSelected;

        private ArchiveVideoViewer _archiveVideoViewer;

        private readonly IFullScreenController _fullScreenController;
        /// <summary>
        /// Element that was presented before the archive viewer took over; it is restored when the
        /// viewer is hidden.
        /// </summary>
        private UIElement _fullScreenElement;

        private CarViewerPanelVm _carViewerPanelVm;
        /// <summary>
        /// Item last opened full screen; it decides whether the viewer switches channel or only
        /// seeks.
        /// </summary>
        private CarViewerPanelItemVm _lastFullScreenItemVm;
        #endregion

        #endregion

        #region Public Events
        /// <summary>
        /// Raised after each resize with true when the stored width is at least 370, the only case
        /// in which Width is set.
        /// </summary>
        public event Action<bool> PanelSizeChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Rows that fit in the list, rounded up so a partly visible last row counts: 330 / 35 ≈
        /// 9.43 gives 10.
        /// </summary>
        public int MaxItemsCount => (int)Math.Ceiling(_platesPanelHeight / _oneItemHeight);

        public bool ShowAdditionalInfo => _showAdditionalInfo;

        #endregion

        #region Public Methods
        public void Dispose()
        {
            if (_fullScreenController != null)
            {
                _fullScreenController.PresentedElementHidden -= FullScreenControllerOnElementHidden;
            }
        }

        public void SetVisualizerParams(CarVisualizerParams settings)
        {
            _settings = settings;
            // Additional info is shown for every info type except OnlyPlate.
            _showAdditionalInfo = settings.CarPanelAdditionalInfoType != CarPanelAdditionalInfoTypes.OnlyPlate;
            // Replays the last size so Width follows the new settings. Before any size arrives the
            // stored height is 0, so Height and Width stay as they are.
            OnDrawingCanvasSizeChanged(_lastPanelHeight, _lastPanelWidth, _lastIsSelected);
        }

        public void NotifyAboutLicenseError()
        {
            // Only reapplies Height and Width; the row height, PanelSizeChanged and the item
            // update are not repeated.
            SetContolSizeInternal(_lastPanelHeight, _lastPanelWidth, _lastIsSelected);
        }

        public void OnDrawingCanvasSizeChanged(double panelHeight, double panelWidth, bool isSelected)
        {
            // SetOneItemSizes has to come after this call because it reads the Width set here.
            SetContolSizeInternal(panelHeight, panelWidth, isSelected);
            SetOneItemSizes();
            PanelSizeChanged?.Invoke(_lastPanelWidth >= 370);

            _carViewerPanelVm?.UpdateItems();
        }

        private void SetContolSizeInternal(double panelHeight, double panelWidth, bool isSelected)
        {
            _lastPanelHeight = panelHeight;
            _lastPanelWidth = panelWidth;
            _lastIsSelected = isSelected;

            // A zero height changes nothing except the stored arguments, and _platesPanelHeight
            // keeps its old value.
            if (Math.Abs(panelHeight) < 0.01)
            {
                return;
            }
            // Example: a height of 400 gives 400 - 80 - 30 = 290 and a list height of 330. Height
            // becomes 370 when not selected, or 330 when selected, which drops one button row.
            var controlHeight = panelHeight - ButtonsStandartHeight*2 - IndicatorsStandartHeight;
            _platesPanelHeight = controlHeight + ButtonsStandartHeight;
            // _platesPanelHeight is already updated at this point, so a panel that is too small
            // still changes MaxItemsCount while Height keeps its old value.
            if (controlHeight <= 0)
            {
                return;
            }

            if (!isSelected)
            {
                Height = controlHeight + ButtonsStandartHeight * 2;
            }
            else
            {
                Height = controlHeight + ButtonsStandartHeight;
            }

            // Below a width of 370, Width is left unchanged.
            if (panelWidth >= 370)
            {
                // Example: a width of 600 gives 300, capped to 250. It is then halved to 125
                // unless additional info is shown always.
                var controlWidth = (int)(panelWidth / 2);
                if (controlWidth > MaxPanelWidth)
                {
                    controlWidth = MaxPanelWidth;
                }
                // With a module error the full capped width is used, whatever the settings say.
                if (_carViewerPanelVm!=null && _carViewerPanelVm.ModuleErrorOccurred)
                {
                    Width = controlWidth;
                    return;
                }
                if (_settings.CarPanelAdditionalInfoType != CarPanelAdditionalInfoTypes.OnlyPlate &&
                    _settings.ViewMode == CarPanelViewModes.ShowAlways)
                {
                    Width = controlWidth;
                }
                else
                {
                    Width = controlWidth/2.0;
                }
            }
        }

        private void SetOneItemSizes()
        {
            // A negative list height keeps the previous row height.
            if (_platesPanelHeight < 0)
            {
                return;
            }

            // Uses the control Width set by SetContolSizeInternal, not the canvas width, and caps
            // the result at 45.
            var oneItemHeight = (Width) / ProportionIndex;
            if (oneItemHeight > MaxItemHeight)
            {
                oneItemHeight = MaxItemHeight;
            }
            _oneItemHeight = oneItemHeight;
        }

        private void OnCarViewerVisualizerLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext is read once, on load; a later DataContext change is not picked up here.
            _carViewerPanelVm = DataContext as CarViewerPanelVm;
            _carViewerPanelVm?.LoadElements(false);
        }

        private void FullScreenControllerOnElementHidden()
        {
            if (_archiveVideoViewer != null)
            {
                _archiveVideoViewer.Visibility = Visibility.Collapsed;
            }
            // Unsubscribes itself because OpenArchiveInFullscreen subscribes again on each
            // opening.
            _fullScreenController.PresentedElementHidden -= FullScreenControllerOnElementHidden;
            if (_fullScreenElement != null)
            {
                (_fullScreenElement as IPluginRtViewer)?.ShowSelectedElements(true);
                // Puts back the element that was presented when the archive was opened.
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
            // Setting null and then the same item again changes the selection twice, so selection
            // handlers run again for the same item. With nothing selected, nothing changes.
            var buffer = ListView.SelectedItem;
            ListView.SelectedItem = null;
            ListView.SelectedItem = buffer;
        }

        private void OpenFullScreen(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (sender is ListView lv)
            {
                OpenArchiveInFullscreen(lv.SelectedItem);
            }
            e.Handled = true;
        }

        private void OnListViewPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A preview handler runs before the list changes its selection, so automatic selection
            // is paused first.
            _carViewerPanelVm?.DisabeTemporallyAutoSelection(2);
        }

        private void OpenArchiveInFullscreen(object sender)
        {
            if (!(sender is CarViewerPanelItemVm itemVm))
            {
                return;
            }
            // Captured before the viewer is presented, so FullScreenControllerOnElementHidden can
            // restore it.
            _fullScreenElement = _fullScreenController.PresentedUiElement;
            if (_archiveVideoViewer == null)
            {
                // Created once and reused across openings.
                _archiveVideoViewer = new ArchiveVideoViewer();
            }
            _archiveVideoViewer.Visibility = Visibility.Visible;
            // A different channel needs SwitchToChannel; on the same channel, seeking to the
            // item's time is enough.
            if (_lastFullScreenItemVm == null || _lastFullScreenItemVm.ChannelId != itemVm.ChannelId)
            {
                _archiveVideoViewer.SwitchToChannel(itemVm.ChannelId, itemVm.DateTime);
            }
            else
            {
                _archiveVideoViewer.MoveToNearestVideoFrame(itemVm.DateTime);
            }
            _archiveVideoViewer.ShowSelectedElements(true);
            // Same channel and same time as the previous opening: the event is drawn at once
            // instead of after the next frame arrives.
            if (_lastFullScreenItemVm != null && _lastFullScreenItemVm.ChannelId == itemVm.ChannelId &&
                _lastFullScreenItemVm.DateTime == itemVm.DateTime)
            {
                
                _archiveVideoViewer.VisualizeEventImmediate(PluginDefinition.PlateEventId, itemVm.DateTime);
            }
            else
            {
                _archiveVideoViewer.VisualizeEventAfterFrameCame(PluginDefinition.PlateEventId, itemVm.DateTime);
            }
            // Stored after the comparisons, so they always refer to the previous opening.
            _lastFullScreenItemVm = itemVm;
            _fullScreenController.Present(_archiveVideoViewer, true, true, true);
            // Subscribed after Present and removed again by the handler itself.
            _fullScreenController.PresentedElementHidden += FullScreenControllerOnElementHidden;
        }

        #endregion
    }
}
