using System.Windows.Controls;

/// <summary>
/// Представление окна выбора кодировки
/// </summary>
internal partial class PosConnectionSettingsView : UserControl
{
    /// <summary>
    /// Ctor
    /// </summary>
    public PosConnectionSettingsView()
    {
        // The bound connection view model supplies address, port and code page.
        InitializeComponent();
    }
}
