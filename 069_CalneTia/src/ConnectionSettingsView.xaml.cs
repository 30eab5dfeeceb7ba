using System.Windows.Controls;

internal partial class ConnectionSettingsView : UserControl
{
    public ConnectionSettingsView()
    {
        // Builds the control from its XAML markup.
        InitializeComponent();
    }
}
