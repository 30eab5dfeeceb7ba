/*
 * Window that shows the combined settings view model; the passed instance becomes its DataContext
 * for the XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using OrionPlugin.Settings;

namespace OrionPlugin.GUI
{
    internal partial class OrionSettingsWindow : Window
    {
        private readonly OrionGeneralSettingsVm _vm;

        public OrionSettingsWindow(OrionGeneralSettingsVm vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;
        }
    }
}
