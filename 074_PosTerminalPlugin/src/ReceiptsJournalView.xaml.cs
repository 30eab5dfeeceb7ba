/*
 * Code-behind for the receipts journal. It exposes its list, archive viewer and filter host to its
 * owner. It wires the ReceiptsJournalViewModel's stop and load events to the list, so the view
 * model can stop a search and start a new one. When the list reaches its end with no items, it
 * tells the user the search result is empty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;

internal partial class ReceiptsJournalView : UserControl, IDisposable
{
    public ReceiptsJournalView()
    {
        InitializeComponent();
        ReceiptsListView.EndingRequest += HandleEndingRequest;
    }

    public ScrollableListView ReceiptsListView => ScrollableListView;

    public ArchiveVideoViewer ArchiveViewer => ArchiveVideoViewer;

    public ContentControl FilterHost => FilterHostControl;

    public void Dispose()
    {
        ScrollableListView.Dispose();
        // The list is disposed even with no view model attached. With one, the list handlers are
        // detached before the view model is disposed, so no event reaches a disposed list.
        if (DataContext is not ReceiptsJournalViewModel vm)
            return;

        vm.SearchStopRequested -= ReceiptsListView.StopSearch;
        vm.ReceiptsLoadingStarted -= ReceiptsListView.StartSearch;
        vm.Dispose();
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is not ReceiptsJournalViewModel vm)
            return;

        vm.SearchStopRequested += ReceiptsListView.StopSearch;
        vm.ReceiptsLoadingStarted += ReceiptsListView.StartSearch;
    }

    private void HandleEndingRequest()
    {
        // Reaching the end of a non-empty list is normal and shows nothing.
        if (ScrollableListView.GetItems().Any())
            return;

        McMessageBox.ShowInfo(AncestorHelper.FindActiveWindow(), Strings.GUI.ExpertGrid.SearchResultIsEmpty);
    }
}
