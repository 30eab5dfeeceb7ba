/*
 * WPF application class; its constructor applies the paired markup through InitializeComponent.
 */
using System.Windows;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }
}
