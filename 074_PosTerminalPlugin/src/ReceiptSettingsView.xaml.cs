using System.Windows.Controls;

/// <summary>
/// Представление настроек чеков
/// </summary>
internal partial class ReceiptSettingsView : UserControl
{
    /// <summary>
    /// Ctor
    /// </summary>
    public ReceiptSettingsView()
    {
        // All behaviour comes from the bound ReceiptSettingsViewModel.
        InitializeComponent();
    }
}
