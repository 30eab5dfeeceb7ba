using System.Windows;

namespace ParsecPlugin
{
    partial class ParsecPluginSettingsWindow : Window
    {
        /// <summary>
        /// The given view model becomes the DataContext for all bindings in the window.
        /// </summary>
        public ParsecPluginSettingsWindow(_amzqBCqyWTD24ErnIvNJ8P5DHyf viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
