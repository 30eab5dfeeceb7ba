using System.Windows.Controls;

/// <summary>
/// Представление окна выбора кодировки
/// </summary>
internal partial class ConnectionSettingsView : UserControl
{
    /// <summary>
    /// Ctor
    /// </summary>
    public ConnectionSettingsView()
    {
        // The bound connection view model supplies address, port and code page.
        InitializeComponent();
    }
}
