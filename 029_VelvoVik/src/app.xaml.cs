/*
 * WPF application class whose constructor loads its XAML-defined content.
 */
using System.Windows;

public partial class PluginApp : Application
{
    public PluginApp()
    {
        InitializeComponent();
    }
}
