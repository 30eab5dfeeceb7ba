/*
 * WPF settings window; its DataContext is set to WindowPluginViewModel by the caller.
 */
using System.Windows;

namespace OrionPlugin
{

    public partial class WindowPluginView : Window
    {
        public WindowPluginView()
        {
            InitializeComponent();
        }
    }
}
