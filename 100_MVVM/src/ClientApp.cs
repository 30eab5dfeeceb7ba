/*
 * Application class whose constructor loads its XAML-defined content through InitializeComponent.
 */
using System.Windows;

public partial class ClientApp : Application
{
    public ClientApp()
    {
        InitializeComponent();
    }
}
