/*
 * Code-behind for the modal settings dialog that SetSettings opens with a WindowPluginViewModel as
 * DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace OrionPlugin
{
    /// <summary>
    /// Логика взаимодействия для WindowPluginView.xaml
    /// </summary>
    public partial class WindowPluginView : Window
    {
        public WindowPluginView()
        {
            InitializeComponent();
        }
    }
}
