using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

/// <summary>
/// Interaction logic for ShelfReportSettings.xaml
/// </summary>
public partial class ShelfReportSettings : UserControl, IComponentConnector
{
    /// <summary>
    /// The XAML defines only the channel tree; no logic runs here.
    /// </summary>
    public ShelfReportSettings()
    {
        InitializeComponent();
    }
}
