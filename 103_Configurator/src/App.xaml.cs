/*
 * Defines the WPF application class, whose constructor loads its XAML-defined resources.
 */
using System.Windows;

public partial class ClientApp : Application
{
    public ClientApp()
    {
        InitializeComponent();
    }
}
