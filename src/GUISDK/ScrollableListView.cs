using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>
    /// A list of archive rows filled page by page from an <see cref="IScrollableListViewArchiveProvider"/>: StartSearch
    /// asks the first page (newest first while SortDesc), scrolling to the bottom asks the next page after the last row;
    /// a repeat of a shown row is dropped. EndingRequest tells that the archive has no more rows for the search.
    /// </summary>
    public class ScrollableListView : UserControl, IDisposable
    {
        private const int PageSize = 50;

        private readonly ListBox _list = new ListBox();
        private readonly ObservableCollection<IScrollableListViewItem> _items = new ObservableCollection<IScrollableListViewItem>();
        private IScrollableListViewArchiveProvider _provider;
        private bool _isRequestInProcess;
        private bool _isArchiveEnded;

        public ScrollableListView()
        {
            _list.ItemsSource = _items;
            _list.SelectionChanged += (sender, e) => SelectionChanged?.Invoke(_list.SelectedItem as IScrollableListViewItem);
            _list.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(HandleScrollChanged));
            Content = _list;
        }

        public event Action<IScrollableListViewItem> SelectionChanged;

        public event Action EndingRequest;

        public bool SortDesc { get; set; } = true;

        public IEnumerable<IScrollableListViewItem> GetItems() => _items.ToList();

        /// <summary>The row SelectFirstItemOrByIndex selects (111's face reports set it to the row chosen before, then select on
        /// their search's end).</summary>
        public int SelectedItemIndex { get; set; }

        /// <summary>Selects the row at SelectedItemIndex (the first row when the index is past the end); nothing while the list is empty.</summary>
        public void SelectFirstItemOrByIndex()
        {
            if (_items.Count > 0)
                _list.SelectedIndex = SelectedItemIndex < _items.Count ? SelectedItemIndex : 0;
        }

        /// <summary>The provider's search runs (111's face reports: an index search): no further page is asked till it ends.</summary>
        public void OngoingRequest()
        {
            _isRequestInProcess = true;
        }

        public void StartSearch(IScrollableListViewArchiveProvider provider)
        {
            StopSearch();
            _items.Clear();
            _provider = provider;
            if (_provider == null)
                return;
            _provider.NewItemsFromArchive += HandleNewItems;
            _provider.EndOfItems += HandleEndOfItems;
            RequestNextPage();
        }

        public void StopSearch()
        {
            if (_provider != null)
            {
                _provider.NewItemsFromArchive -= HandleNewItems;
                _provider.EndOfItems -= HandleEndOfItems;
                (_provider as IDisposable)?.Dispose();
            }
            _provider = null;
            _isRequestInProcess = false;
            _isArchiveEnded = false;
        }

        public void Dispose()
        {
            StopSearch();
            _items.Clear();
        }

        private void RequestNextPage()
        {
            if (_provider == null || _isRequestInProcess || _isArchiveEnded)
                return;
            _isRequestInProcess = true;
            DateTime? lastTime = _items.Count == 0 ? (DateTime?)null : _items[_items.Count - 1].DateTimeLocal;
            if (SortDesc)
                _provider.GetArchiveItemsSortByDesc(lastTime, PageSize);
            else
                _provider.GetArchiveItemsSortByAsc(lastTime, PageSize);
        }

        private void HandleNewItems(List<IScrollableListViewItem> items)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                foreach (var item in items)
                {
                    if (!_items.Any(shown => shown.Equals(item)))
                        _items.Add(item);
                }
            }));
        }

        private void HandleEndOfItems(StatusOfArchiveRequest status)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                _isRequestInProcess = false;
                if (status == StatusOfArchiveRequest.RequestedObjectsAvailable || status == StatusOfArchiveRequest.HasItems)
                    return;
                _isArchiveEnded = true;
                EndingRequest?.Invoke();
            }));
        }

        private void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight)
                RequestNextPage();
        }
    }
}
