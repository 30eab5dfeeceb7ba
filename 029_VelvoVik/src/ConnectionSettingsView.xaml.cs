using System.Windows.Controls;

/// <summary>
/// Interaction logic for ConnectionSettingsView.xaml
/// </summary>
internal partial class ConnectionSettingsView : UserControl {
    /// <summary>
    /// Layout comes entirely from the XAML and no data context is set here.
    /// </summary>
    public ConnectionSettingsView() {
        InitializeComponent();
    }
}
