using System.Windows.Controls;

/// <summary>
/// Представление списка подстрок чеков
/// </summary>
internal partial class ReceiptSubstringListView : UserControl
{
    /// <summary>
    /// Ctor
    /// </summary>
    public ReceiptSubstringListView()
    {
        // Rows, add and delete come from the bound list view model.
        InitializeComponent();
    }
}
