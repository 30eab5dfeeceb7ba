using System.Windows;
using GUISDK;
using Localization;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class AutoZoomApp : Application
{
    /// <summary>
    /// Loads the application resources defined in the XAML.
    /// </summary>
    public AutoZoomApp()
    {
        InitializeComponent();
    }
}
