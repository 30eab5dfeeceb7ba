using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for GeneralSettingsView.xaml
/// </summary>
public partial class GeneralSettingsView : UserControl
{
    public GeneralSettingsView()
    {
        InitializeComponent();
    }
}
