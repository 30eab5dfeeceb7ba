/*
 * Drives the receipts journal: it reloads receipts when the filter is applied and tracks the
 * selected receipt. It points the archive viewer at the selected receipt's channel and time.
 * ReloadReceipts raises SearchStopRequested, builds a ReceiptArchiveProvider from the filter query
 * and raises ReceiptsLoadingStarted with it. Selecting a receipt starts a background frame check
 * whose result sets IsArchivePreviewAvailable, which gates full-screen viewing. AVI export is
 * offered through the archive viewer's context menu.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;
using GUISDK.Controls;
using System.Windows.Controls;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

internal class ReceiptsJournalViewModel : BaseViewModel, IDisposable
{
    private readonly IPluginClientToolSet _pluginClientToolSet;

    private readonly ScrollableListView _receiptsListView;

    private readonly ArchiveVideoViewer _archiveViewer;

    private readonly IFullScreenController _fullScreenController;

    private readonly FilterViewModel _filterViewModel;

    private readonly ICommand _openArchiveFullScreenCommand;

    public ReceiptsJournalViewModel(IPluginClientToolSet pluginClientToolSet,
        ScrollableListView receiptsListView, ArchiveVideoViewer archiveViewer, IFullScreenController fullScreenController)
    {
        _archiveViewer = archiveViewer;
        _pluginClientToolSet = pluginClientToolSet;
        _receiptsListView = receiptsListView;
        // Only this handler assigns a non-null receipt to SelectedFinishedReceipt; Dispose
        // detaches it again.
        _receiptsListView.SelectionChanged += HandleReceiptSelectionChanged;
        _fullScreenController = fullScreenController;

        var exportAviAction = new MenuAction(2, int.MaxValue - 1, (IMenuActionBehavior?)null)
        {
            Header = Strings.GUI.ExpertGrid.ExportAviItem,
        };
        exportAviAction.Click += HandleExportAviClick;
        archiveViewer.ContextMenuActions = new List<MenuAction> { exportAviAction };

        _openArchiveFullScreenCommand = new RelayCommand(ExecuteOpenArchiveFullScreen);
        _filterViewModel = new FilterViewModel(pluginClientToolSet.ConfigReader);
        // Applying the filter reruns the whole search through ReloadReceipts.
        _filterViewModel.FilterApplied += ReloadReceipts;
    }

    public event Action<IScrollableListViewArchiveProvider?>? ReceiptsLoadingStarted;
    public event Action? SearchStopRequested;

    public FilterViewModel FilterVm => _filterViewModel;

    public ReceiptListItem? SelectedFinishedReceipt
    {
        get => NotifyPropertyGet(() => SelectedFinishedReceipt);
        private set => NotifyPropertySet(() => SelectedFinishedReceipt, value);
    }

    public bool IsNewerEventsOnTop
    {
        get => NotifyPropertyGet(() => IsNewerEventsOnTop);
        set => NotifyPropertySet(() => IsNewerEventsOnTop, value);
    }

    public bool IsArchivePreviewAvailable
    {
        get => NotifyPropertyGet(() => IsArchivePreviewAvailable);
        set => NotifyPropertySet(() => IsArchivePreviewAvailable, value);
    }

    public ICommand OpenArchiveFullScreenCommand => _openArchiveFullScreenCommand;

    public void Dispose()
    {
        _receiptsListView.SelectionChanged -= HandleReceiptSelectionChanged;
        // Also hides any full-screen presentation opened from this view model.
        _fullScreenController.Hide();
    }

    /// <summary>
    /// The stop request is raised before the new provider is announced, and the selection and
    /// preview flag are cleared in between. Both events go through InvokeIfRequired, so subscribers
    /// run on the thread that helper requires.
    /// </summary>
    public void ReloadReceipts()
    {
        Invoking.InvokeIfRequired(() => SearchStopRequested?.Invoke());
        var filterParameters = FilterVm.CreateFilterQuery();
        var archiveProvider = new ReceiptArchiveProvider(_pluginClientToolSet, filterParameters);
        // The list orientation follows the query's sort order; a descending query puts newer
        // events on top.
        IsNewerEventsOnTop = filterParameters.IsEventsOrderDescending;
        SelectedFinishedReceipt = null;
        IsArchivePreviewAvailable = false;
        Invoking.InvokeIfRequired(() => ReceiptsLoadingStarted?.Invoke(archiveProvider));
    }

    private void OpenArchiveFullScreen()
    {
        // Full screen is refused until the frame check has found a frame for the selected receipt.
        if (!IsArchivePreviewAvailable)
            return;

        _fullScreenController.Present(_archiveViewer, true, false, true);
    }

    private void HandleReceiptSelectionChanged(IScrollableListViewItem item)
    {
        // Detaching from the previous item stops its OpenArchiveRequested from opening full screen
        // after the selection moves.
        if (SelectedFinishedReceipt != null)
            SelectedFinishedReceipt.OpenArchiveRequested -= OpenArchiveFullScreen;

        SelectedFinishedReceipt = item as ReceiptListItem;

        // A cleared selection, or an item that is not a ReceiptListItem, leaves no preview.
        if (SelectedFinishedReceipt == null)
        {
            IsArchivePreviewAvailable = false;
            return;
        }

        SelectedFinishedReceipt.OpenArchiveRequested += OpenArchiveFullScreen;

        var channelId = SelectedFinishedReceipt.ReceiptId;
        // The receipt's local time is converted to UTC before the archive viewer is switched to
        // it.
        var conflicted = SelectedFinishedReceipt.DateTimeLocal.ToUniversalTime();

        _archiveViewer.SwitchToChannel(channelId, conflicted);
        // The frame lookup runs on a thread-pool task, so the selection handler returns at once.
        System.Threading.Tasks.Task.Run(() => UpdateArchivePreviewAvailability());
    }

    private void UpdateArchivePreviewAvailability()
    {
        // The selection is captured before the lookup. If the user picks another receipt in the
        // meantime, the reference check fails and this stale result is dropped, leaving the newer
        // lookup to set the flag.
        var selectedReceipt = SelectedFinishedReceipt;
        var frame = _archiveViewer.FindCurrentOriginalFrame();
        if (selectedReceipt == SelectedFinishedReceipt)
            IsArchivePreviewAvailable = frame != null;
    }

    private void ExportArchive()
    {
        // Requires a selected receipt. Export uses the same channel id and UTC time that were
        // given to the archive viewer.
        var objTime = SelectedFinishedReceipt!.DateTimeLocal.ToUniversalTime();
        var channelId = SelectedFinishedReceipt.ReceiptId;

        _pluginClientToolSet.InteractionController.ExportArchive(objTime, channelId);
    }

    private void HandleExportAviClick(object sender, System.Windows.RoutedEventArgs e)
    {
        ExportArchive();
    }

    private void ExecuteOpenArchiveFullScreen(object parameter)
    {
        OpenArchiveFullScreen();
    }
}
