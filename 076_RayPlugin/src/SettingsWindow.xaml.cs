/*
 * Code-behind for the plugin settings window; it only loads the XAML layout.
 */
using System.Windows;

public partial class RaySettingsWindow : Window
{
    public RaySettingsWindow()
    {
        InitializeComponent();
    }
}
