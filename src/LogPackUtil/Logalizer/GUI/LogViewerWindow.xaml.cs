using System.Windows;

namespace LogPackUtil.Logalizer.GUI
{
    /// <summary>
    /// Interaction logic for LogViewerWindow.xaml
    /// </summary>
    internal partial class LogViewerWindow : Window
    {
        /// <summary>
        /// Window with an empty grid; it has no behaviour beyond its markup.
        /// </summary>
        public LogViewerWindow()
        {
            InitializeComponent();
        }
    }
}
