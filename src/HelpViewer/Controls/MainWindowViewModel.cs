using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using HelpViewer.Classes;

namespace HelpViewer.Controls
{
    /// <summary>
    /// Drives the main window: the page tree of the current culture, the search over its pages, the web browser
    /// showing the current page and the tab panel. Pages chosen in the window become the application's current page.
    /// </summary>
    public class MainWindowViewModel
    {
        public MainWindowView View { get; private set; }

        public MainWindowModel Model { get; private set; }

        private AppViewModel AppViewModel
        {
            get { return ((App)Application.Current).ViewModel; }
        }

        /// <summary>
        /// The culture section the tree was last filled from.
        /// </summary>
        private HelpPage _shownHelp;

        /// <summary>
        /// Set while the window itself selects a tree item, so the selection is not taken for the user's.
        /// </summary>
        private bool _isSelectingItem;

        public MainWindowViewModel(MainWindowView view)
        {
            View = view;
            Model = new MainWindowModel(this);
            // A later launch's parameters arrive on the pipe's thread.
            AppViewModel.ShowWindowOnCurrentPageEvent += (sender, e) => View.Dispatcher.BeginInvoke(new Action(ShowWindowOnCurrentPage));
        }

        /// <summary>
        /// Shows the window with the application's current page in the tree and the browser.
        /// </summary>
        public void ShowWindowOnCurrentPage()
        {
            // A later launch's page is chosen on the pipe's thread, so its culture is set again on the window's.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(AppViewModel.Model.CurrentPage.Culture);

            HelpPage currentHelp = AppViewModel.Model.CurrentHelp;

            if (!ReferenceEquals(currentHelp, _shownHelp))
            {
                _shownHelp = currentHelp;
                View.PagesTreeView.Items.Clear();
                if (currentHelp != null)
                    foreach (HelpPage section in currentHelp.Children)
                        View.PagesTreeView.Items.Add(CreateTreeItem(section, section.Issue));
                Model.SearchIsPerformed = false;
            }

            HelpPage page = AppViewModel.Model.CurrentPage;
            _isSelectingItem = true;
            try
            {
                TreeViewItem item = FindTreeItem(View.PagesTreeView.Items, page);
                if (item != null)
                    item.IsSelected = true;
            }
            finally
            {
                _isSelectingItem = false;
            }
            Navigate(page);

            if (View.WindowState == WindowState.Minimized)
                View.WindowState = WindowState.Normal;
            View.Show();
            View.Activate();
        }

        public void OnWindowActivated(object sender, EventArgs e)
        {
            UpdateNavigationButtons();
        }

        public void OnSelectTreeItem(RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = e.NewValue as TreeViewItem;
            if (_isSelectingItem || item == null)
                return;
            OpenPage(item.Tag as HelpPage);
        }

        public void OnSearchTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            Model.SearchIsPerformed = false;
        }

        /// <summary>
        /// Lists the pages of the current culture whose name or file text holds the search text (case ignored); a
        /// search already made for the same text is not made again.
        /// </summary>
        public void RunSearch()
        {
            if (Model.SearchIsPerformed)
                return;

            string searchText = View.SearchTextBox.Text.Trim();
            View.SearchWaitMessageTextBlock.Visibility = Visibility.Visible;
            try
            {
                Model.SearchResultPages = new List<HelpPage>();
                if (searchText.Length > 0 && AppViewModel.Model.CurrentHelp != null)
                {
                    foreach (HelpPage page in AppViewModel.Model.CurrentHelp.GetNamedPages())
                    {
                        string file = GetPageFilePath(page);
                        if (page.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                            || (file != null && File.ReadAllText(file).IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0))
                            Model.SearchResultPages.Add(page);
                    }
                }

                View.SearchListBox.Items.Clear();
                foreach (HelpPage page in Model.SearchResultPages)
                    View.SearchListBox.Items.Add(new ListBoxItem { Content = page.Name, Tag = page });
                Model.SearchIsPerformed = true;
            }
            finally
            {
                View.SearchWaitMessageTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        public void OnSearchListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = View.SearchListBox.SelectedItem as ListBoxItem;
            if (item != null)
                OpenPage(item.Tag as HelpPage);
        }

        public void OnPageLoad()
        {
            UpdateNavigationButtons();
        }

        public void OnCommandBindingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == NavigationCommands.BrowseBack)
            {
                if (View.PageWebBrowser.CanGoBack)
                    View.PageWebBrowser.GoBack();
            }
            else if (e.Command == NavigationCommands.BrowseForward)
            {
                if (View.PageWebBrowser.CanGoForward)
                    View.PageWebBrowser.GoForward();
            }
            else if (e.Command == NavigationCommands.Search)
            {
                RunSearch();
            }
            else if (e.Command == ComponentCommands.MoveLeft)
            {
                if (Model.IsTabPanelVisible)
                {
                    Model.TabPanelWidth = View.MainTabColumn.Width;
                    View.MainTabColumn.Width = new GridLength(0);
                    View.MainTabControl.Visibility = Visibility.Collapsed;
                    Model.IsTabPanelVisible = false;
                }
            }
            else if (e.Command == ComponentCommands.MoveRight)
            {
                if (!Model.IsTabPanelVisible)
                {
                    View.MainTabColumn.Width = Model.TabPanelWidth;
                    View.MainTabControl.Visibility = Visibility.Visible;
                    Model.IsTabPanelVisible = true;
                }
            }
            UpdateNavigationButtons();
        }

        private void OpenPage(HelpPage page)
        {
            if (page == null || string.IsNullOrWhiteSpace(page.Name))
                return;
            AppViewModel.Model.CurrentPage = page;
            Navigate(page);
        }

        private void Navigate(HelpPage page)
        {
            string file = GetPageFilePath(page);
            if (file != null)
                View.PageWebBrowser.Navigate(new Uri(file));
        }

        private void UpdateNavigationButtons()
        {
            View.PageBackButton.IsEnabled = View.PageWebBrowser.CanGoBack;
            View.PageForwardButton.IsEnabled = View.PageWebBrowser.CanGoForward;
            View.HideTabButton.IsEnabled = Model.IsTabPanelVisible;
            View.ShowTabButton.IsEnabled = !Model.IsTabPanelVisible;
        }

        /// <summary>
        /// Help\culture\issue\file beside the program; null for a page without a file that exists.
        /// </summary>
        private static string GetPageFilePath(HelpPage page)
        {
            if (page == null || string.IsNullOrWhiteSpace(page.File))
                return null;
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Help", page.Culture, page.Issue, page.File);
            return File.Exists(path) ? path : null;
        }

        private static TreeViewItem CreateTreeItem(HelpPage page, string header)
        {
            TreeViewItem item = new TreeViewItem { Header = header, Tag = page, IsExpanded = true };
            foreach (HelpPage child in page.Children)
                item.Items.Add(CreateTreeItem(child, child.Name));
            return item;
        }

        private static TreeViewItem FindTreeItem(ItemCollection items, HelpPage page)
        {
            foreach (TreeViewItem item in items.OfType<TreeViewItem>())
            {
                if (ReferenceEquals(item.Tag, page))
                    return item;
                TreeViewItem found = FindTreeItem(item.Items, page);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
