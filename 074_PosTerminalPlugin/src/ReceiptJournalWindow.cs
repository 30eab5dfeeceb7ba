using Gardalor;
using Gardalor.GUI;
using GUISDK.Helpers;

/// <summary>
/// The receipt journal's window (from the journal menu item and the visualizer's journal button): one window at a
/// time; shown again, the open one comes to the front.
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

        _openWindow = new ReceiptJournalWindow
        {
            Title = Localization.Strings.Plugins.Integration.PosTerminal.ReceiptJournal.Title,
            Owner = AncestorHelper.FindActiveWindow()
        };
        _openWindow.Closed += (sender, e) => _openWindow = null;
        _openWindow.Show();
    }
}
