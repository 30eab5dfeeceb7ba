/*
 * Starts the WPF application and loads its XAML-defined resources.
 */
using System.Windows;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }
}
