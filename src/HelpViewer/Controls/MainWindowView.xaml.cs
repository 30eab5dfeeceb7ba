/*
 * Code-behind of the main window. The constructor builds the XAML tree and then creates a
 * MainWindowViewModel that receives this window. Each event handler forwards its event to that
 * view model inside a try block that discards failures. A failure while building the window or its
 * view model shuts the application down. Search runs when the Return key is released in the search
 * box, and text edits are forwarded separately.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace HelpViewer.Controls
{
    /// <summary>
    /// Логика (граф. интерфейс пользователя) и состояние (XAML/XML-представление) для элемента управления панелью вкладок и
    /// вебобозревателем, который выводит файл html в соответствии с параметрами программы, с переходом между файлами
    /// </summary>
    public partial class MainWindowView : Window
    {
        /// <summary>
        /// Представление модели представления
        /// </summary>
        public MainWindowViewModel ViewModel { get; private set; }


        public MainWindowView()
        {
            try
            {
                InitializeComponent();
                // Until this line runs, ViewModel is null, so any handler fired while
                // InitializeComponent builds the controls throws inside its try and is ignored.
                ViewModel = new MainWindowViewModel(this);
            }
            catch
            {
                Application.Current.Shutdown();
            }
        }

        void MainWindow_Activated(object sender, EventArgs e)
        {
            try
            {
                ViewModel.OnWindowActivated(sender, e);
            }
            catch
            {
            }
        }

        void PagesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                ViewModel.OnSelectTreeItem(e);
            }
            catch
            {
            }
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ViewModel.OnSearchTextBoxTextChanged(sender, e);
            }
            catch
            {
            }
        }

        private void SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return triggers RunSearch here; every other key is left alone, and edits
                // reach the view model through the TextChanged handler instead.
                if (e.Key == Key.Return)
                    ViewModel.RunSearch();
            }
            catch
            {
            }
        }

        private void SearchListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ViewModel.OnSearchListBoxSelectionChanged(sender, e);
            }
            catch
            {
            }
        }

        private void PageWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                // Runs after each completed navigation of the web browser, so OnPageLoad is called
                // once for every loaded document.
                ViewModel.OnPageLoad();
            }
            catch
            {
            }
        }

        #region Обработчики событий контроллера вебобозревателя

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Routed command executions bound to this handler reach the view model with their
                // sender and arguments unchanged.
                ViewModel.OnCommandBindingExecuted(sender, e);
            }
            catch
            {
            }
        }

        #endregion
    }
}
