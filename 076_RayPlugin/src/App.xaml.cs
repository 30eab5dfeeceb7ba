/*
 * WPF application class whose constructor loads its XAML-declared markup and resources.
 */
using System.Windows;

public partial class PluginApplication : Application
{
    public PluginApplication()
    {
        InitializeComponent();
    }
}
