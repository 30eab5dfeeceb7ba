/*
 * Code-behind for the general settings view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace OrionPlugin.GUI
{
    internal partial class OrionGeneralSettingsView : UserControl
    {
        public OrionGeneralSettingsView()
        {
            InitializeComponent();
        }
    }
}
