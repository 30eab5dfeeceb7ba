/*
 * WPF application class whose constructor loads its XAML-defined resources.
 */
using System.Windows;

public partial class ZallerenApplication : Application
{
    public ZallerenApplication()
    {
        InitializeComponent();
    }
}
