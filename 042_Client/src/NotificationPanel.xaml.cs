using System.Windows.Controls;

/// <summary>
/// Interaction logic for NotificationPanel.xaml
/// </summary>
public partial class NotificationPanel : UserControl
{
    /// <summary>
    /// Panel with no behaviour of its own beyond loading its markup.
    /// </summary>
    public NotificationPanel()
    {
        InitializeComponent();
    }
}
