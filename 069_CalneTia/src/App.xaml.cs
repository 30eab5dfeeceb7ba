/*
 * WPF application class; its constructor loads the markup declared for it in XAML.
 */
using System.Windows;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }
}
