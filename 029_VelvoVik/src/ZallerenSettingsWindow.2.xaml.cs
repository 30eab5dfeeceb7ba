using System.Windows;

/// <summary>
/// Логика взаимодействия для ZallerenSettingsWindow.xaml
/// </summary>
internal partial class ZallerenSettingsWindow : Window
{
    public ZallerenSettingsWindow()
    {
        // Builds the layout defined in ZallerenSettingsWindow.xaml.
        InitializeComponent();
    }
}
