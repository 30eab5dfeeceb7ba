/*
 * Settings window whose bindings read from the given SettingsCoordinator.
 */
using System.Windows;
using System.Windows.Controls;

partial class ProWatchSettingsWindow
{
    public ProWatchSettingsWindow(SettingsCoordinator vm)
    {
        InitializeComponent();

        DataContext = vm;
    }
}
