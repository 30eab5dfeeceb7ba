using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для ConnectionSettingsView.xaml
/// </summary>
internal partial class ZallerenConnectionSettingsView : UserControl
{
    public ZallerenConnectionSettingsView()
    {
        // Builds the empty grid defined in the markup.
        InitializeComponent();
    }
}
