using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for GeneralSettingsView.xaml
/// </summary>
public partial class ProWatchGeneralSettingsView : UserControl
{
    public ProWatchGeneralSettingsView()
    {
        InitializeComponent();
    }
}
