/*
 * Lays out a side panel of plate-recognition items inside a host canvas and plays archive video
 * for an item that is double-clicked. On each layout pass, ApplyLayout stores the host size. Reset
 * then derives the content height and the panel's own Height and Width, and ResizeElements derives
 * the item height and half-width from those. After that, Show reports whether the host is at least
 * 370 wide, and the view model trims its items. Refresh replays the last stored size. For
 * playback, the double-click handler shows an ArchiveVideoViewer through the full-screen
 * controller and remembers the element it replaced. PlayFrameZoomWindowClosed presents that
 * element again once playback is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Gardalor.GUI;
using Basic.Device.Analysts.Events;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using GUISDK;

/// <summary>
/// Interaction logic for CarViewerPanel.xaml
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
internal partial class CarViewerPanel : UserControl, DisplaySettings
{
    /// <summary>
    /// Shows the playback viewer and later restores whatever it was showing before.
    /// </summary>
    private readonly IFullScreenController _fullScreenController;

    /// <summary>
    /// Layout limits: panel width is capped at 250, an item is three times as wide as it is high,
    /// item height is capped at 45, a column must hold three items, and 40 above plus 30 below the
    /// content are reserved.
    /// </summary>
    private const int MaxMainViewWidth = 250;
    private const double ItemMainViewWidthRatio = 3d;
    private const int DetectorWidth = 45;
    private const int ItemsPerColum = 3;
    private const int TopRowHeight = 40;
    private const int BottomPanelHeight = 30;

    /// <summary>
    /// Item height and half-width are set by ResizeElements, and _contentHeight is set by Reset.
    /// </summary>
    private double _itemMainViewHeight;
    private double _itemMainViewWidth;
    private double _contentHeight;

    /// <summary>
    /// These hold the last arguments given to ApplyLayout, so that Refresh can apply them again.
    /// </summary>
    private double _height;
    private double _width;
    private bool _isFullScreen;
    private PlateRecognitionViewModel _viewModel;

    public CarViewerPanel(IFullScreenController c)
    { 
        _fullScreenController = c;
        InitializeComponent();
    }

    public event Action<bool> Show;

    /// <summary>
    /// Counts how many items fit in the content height, truncated; for example, 390 / 45 = 8.67
    /// gives 8.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public int ComputeColumnCount() { return (int)(_contentHeight / _itemMainViewHeight); }
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public double GetPanelWidth() { return Width; }
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public bool AllowsResize() { return true; }

    /// <summary>
    /// Returns the item height from ResizeElements, used here as the column width.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public double GetColumnWidth() { return _itemMainViewHeight; }
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public double GetItemHalfWidth() { return _itemMainViewWidth; }

    public void Refresh()
    {
        ApplyLayout(_height, _width, _isFullScreen);
    }

    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    public void ApplyLayout(double height, double width, bool isFullScreen)
    {
        // Reset must run first because ResizeElements reads the _contentHeight and Width it sets;
        // Show gets true only at the same 370 threshold where Reset resizes Width.
        Reset(height, width, isFullScreen);
        ResizeElements();
        Show?.Invoke((_width >= 370));
        _viewModel?.TrimItems();
    }

    /// <summary>
    /// Sets element's sizes
    /// </summary>
    /// <param name="height">Redrawing element's height</param>
    /// <param name="width">Redrawing element's width</param>
    /// <param name="isFullScreen">Full screen signal</param>
    private void Reset(double height, double width, bool isFullScreen)
    {
        _height = height;
        _width = width;
        _isFullScreen = isFullScreen;
        // A near-zero height, as before the canvas is measured, stops here and keeps the earlier
        // sizes, but the stored arguments are already updated for Refresh.
        if (Math.Abs(_height) < 0.01) return;
        // For example, a height of 500 gives 500 - 80 - 30 = 390, so Height becomes 470, or 430 in
        // full screen, which drops one top row.
        _contentHeight = _height - TopRowHeight*2 - BottomPanelHeight;
        if (_contentHeight <= 0) return;

        Height = isFullScreen ? _contentHeight + TopRowHeight : _contentHeight + TopRowHeight*2;
        // Below 370 the current Width is kept; a width of 800 gives 400, which is capped to 250,
        // while 400 gives 200.
        if (width >= 370)
        {
            int x = (int) (width/2);
            if (x > MaxMainViewWidth) x = MaxMainViewWidth;
            Width = x;
        }
    }

    private void ResizeElements()
    {
        if (_contentHeight < 0) return;
        double itemMainViewWidth = Width;
        // The starting item height is one third of the panel width, for example 250 / 3 = 83.3.
        double detectorWidth = Width / ItemMainViewWidthRatio;

        // If three items don't fit, the item height is set from the content height instead; for
        // example, 120 / 3 = 40 gives an item width of 40 * 3 * 2 = 240.
        if (((_contentHeight / detectorWidth) < ItemsPerColum))
        {
            detectorWidth = (_contentHeight / ItemsPerColum);
            detectorWidth = detectorWidth > DetectorWidth ? DetectorWidth : detectorWidth;
            itemMainViewWidth = detectorWidth*ItemMainViewWidthRatio*2;
            if (itemMainViewWidth > MaxMainViewWidth)
                itemMainViewWidth = MaxMainViewWidth;
        }
        // With no shrink, the item height is just clamped to 45, for example 83.3 becomes 45, and
        // the half-width becomes 125.
        _itemMainViewHeight = detectorWidth > DetectorWidth ? DetectorWidth : detectorWidth;
        _itemMainViewWidth = itemMainViewWidth / 2;
    }

    private void ContentControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Until the control has loaded, _viewModel is null and ApplyLayout skips TrimItems.
        _viewModel = this.DataContext as PlateRecognitionViewModel;
    }

#region Canvas
    /// <summary>
    /// Plays the list's selected item and marks the event handled so it goes no further.
    /// </summary>
    private void CarImageOnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        var viewer = sender as ListView;
        if (viewer != null)
        {
            E_ButtonPlayOnMouseDoubleClick(viewer.SelectedItem);
        }
        e.Handled = true;
    }

    private UIElement _presentedElement;
    /// <summary>
    /// The argument is the clicked PlateRecognitionItem; anything else is ignored.
    /// </summary>
    private void E_ButtonPlayOnMouseDoubleClick(object sender)
    {
        var item = sender as PlateRecognitionItem;
        if (item == null) return;

        // Remembers the current full-screen element so it can be shown again when playback closes.
        _presentedElement = (UIElement)_fullScreenController.PresentedUiElement;
        if (_archiveVideoViewer == null)
        {
            _archiveVideoViewer = new global::GUISDK.ArchiveVideoViewer();
        }
        _archiveVideoViewer.Visibility = Visibility.Visible;

        // On the first play or a channel change the viewer switches channel; on the same channel
        // it only seeks to the event time.
        if (_lastItem == null || _lastItem.ChannelId != item.ChannelId)
        {
            _archiveVideoViewer.SwitchToChannel(item.ChannelId, item.DateTime);
        }
        else
        {
            _archiveVideoViewer.MoveToNearestVideoFrame(item.DateTime);
        }

        _archiveVideoViewer.ShowSelectedElements(true);

        // Clicking the same channel and time again draws the event at once, since that frame is
        // already shown; otherwise drawing waits for the frame to arrive.
        if (_lastItem != null &&
            _lastItem.ChannelId == item.ChannelId &&
            _lastItem.DateTime == item.DateTime)
        {
            _archiveVideoViewer.VisualizeEventImmediate(CameraBuiltInPlateRecognitionEvent.EventGuid, item.DateTime);
        }
        else
        {
            _archiveVideoViewer.VisualizeEventAfterFrameCame(CameraBuiltInPlateRecognitionEvent.EventGuid, item.DateTime);
        }

        _lastItem = item;
        _fullScreenController.Present(_archiveVideoViewer, true, true, true);
        // The handler unsubscribes itself on hide, so there is one subscription per presentation.
        _fullScreenController.PresentedElementHidden += PlayFrameZoomWindowClosed;
    }

    /// <summary>
    /// Hides the playback viewer and gives the full-screen slot back to the remembered element, if
    /// there was one.
    /// </summary>
    private void PlayFrameZoomWindowClosed()
    {
        if (_archiveVideoViewer != null)
        {
            _archiveVideoViewer.Visibility = Visibility.Collapsed;
        }
        _fullScreenController.PresentedElementHidden -= PlayFrameZoomWindowClosed;
        if (_presentedElement != null)
        {
            var viewer = _presentedElement as IPluginRtViewer;
            viewer?.ShowSelectedElements(true);
            _fullScreenController.Present(_presentedElement, true, true, false);
        }

        _presentedElement = null;
    }

    /// <summary>
    /// Last played item, compared on the next double-click to choose between switching and seeking.
    /// </summary>
    private PlateRecognitionItem _lastItem;
    private ArchiveVideoViewer _archiveVideoViewer;
#endregion

}
