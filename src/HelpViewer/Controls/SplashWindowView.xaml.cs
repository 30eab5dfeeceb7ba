using System.Windows;

namespace HelpViewer.Controls
{
    /// <summary>
    /// Shown while the help is loaded and its page chosen, until the main window replaces it.
    /// </summary>
    public partial class SplashWindowView : Window
    {
        public SplashWindowView()
        {
            InitializeComponent();
        }
    }
}
