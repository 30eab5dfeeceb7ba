using Gardalor;
using Gardalor.GUI;
using GUISDK.Helpers;

/// <summary>
/// The receipt journal's window (from the journal menu item and the visualizer's journal button): one window at a
/// time; shown again, the open one comes to the front. It holds the journal's view (the receipts' list, the archive
/// viewer, the filter) and its view model; closing it disposes them.
/// </summary>
internal class ReceiptJournalWindow : McStyledWindow
{
    private static ReceiptJournalWindow _openWindow;

    public static void ShowReceiptJournal(IPluginClientToolSet pluginToolSet)
    {
        if (_openWindow != null)
        {
            _openWindow.Activate();
            return;
        }

        var view = new ReceiptsJournalView();
        var viewModel = new ReceiptsJournalViewModel(pluginToolSet, view.ReceiptsListView, view.ArchiveViewer,
            pluginToolSet.InteractionController.GridCellFullScreenController);
        view.FilterHost.Content = new ReceiptsFilterView { DataContext = viewModel.FilterVm };
        view.DataContext = viewModel;
        _openWindow = new ReceiptJournalWindow
        {
            Title = Localization.Strings.Plugins.Integration.PosTerminal.ReceiptJournal.Title,
            Owner = AncestorHelper.FindActiveWindow(),
            Content = view
        };
        _openWindow.Closed += (sender, e) =>
        {
            view.Dispose();
            _openWindow = null;
        };
        _openWindow.Show();
    }
}
