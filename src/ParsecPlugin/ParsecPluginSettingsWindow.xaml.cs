using System.Windows;

namespace ParsecPlugin
{
    partial class ParsecPluginSettingsWindow : Window
    {
        /// <summary>
        /// The given view model becomes the DataContext for all bindings in the window.
        /// </summary>
        public ParsecPluginSettingsWindow(ParsecPluginSettingsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        // The window's save button (its markup): ParsecEventProcessor.EditSettings takes the settings on a true result.
        private void HandleSaveClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
