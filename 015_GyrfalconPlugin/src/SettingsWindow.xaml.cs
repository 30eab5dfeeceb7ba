using Gardalor;
using MacroscopSDK;

/// <summary>
/// Логика взаимодействия для SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow
{
    /// <summary>
    /// Hosts a CatalogSettingsView as its only content.
    /// </summary>
    public SettingsWindow()
    {
        InitializeComponent();
    }
}
