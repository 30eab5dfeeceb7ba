using System.Windows.Controls;
using VelvoVik.Resources;

/// <summary>
/// Логика взаимодействия для ConnectionSettingsView.xaml
/// </summary>
internal partial class ConnectionSettingsView : UserControl
{
    public ConnectionSettingsView()
    {
        // Builds the empty grid defined in the markup.
        InitializeComponent();
    }
}
