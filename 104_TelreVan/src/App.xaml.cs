/*
 * WPF application class whose constructor loads its own markup.
 */
using System.Windows;

public partial class PluginApplication : Application
{
    public PluginApplication()
    {
        InitializeComponent();
    }
}
