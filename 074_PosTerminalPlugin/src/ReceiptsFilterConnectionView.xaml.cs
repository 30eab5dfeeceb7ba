/*
 * Code-behind for the receipts filter panel. Once its DataContext becomes a FilterViewModel, it
 * hands that view model the channel tree control. It also scrolls the filter area to the bottom
 * whenever a keyword is added, so the new entry stays in view.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

internal partial class ReceiptsFilterView : UserControl
{
    public ReceiptsFilterView()
    {
        InitializeComponent();
        DataContextChanged += HandleDataContextChanged;
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is not FilterViewModel vm)
            return;

        vm.SetChannelsTree(ChannelsTree);
        vm.FilterKeywords.CollectionChanged += HandleFilterKeywordsChanged;
    }

    private void HandleFilterKeywordsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Add)
            filterScrollViewer.ScrollToBottom();
    }
}
