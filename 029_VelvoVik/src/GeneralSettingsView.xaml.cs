using System.Windows.Controls;

/// <summary>
/// Interaction logic for GeneralSettingsView.xaml
/// </summary>
internal partial class ZallerenGeneralSettingsView : UserControl {
    /// <summary>
    /// Layout comes entirely from the XAML and no data context is set here.
    /// </summary>
    public ZallerenGeneralSettingsView() {
        InitializeComponent();
    }
}
