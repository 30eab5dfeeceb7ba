/// <summary>
/// Interaction logic for NotificationPanel.xaml
/// </summary>
partial class NotificationPanel
{
    /// <summary>
    /// The text comes from binding WarningText on the DataContext.
    /// </summary>
    public NotificationPanel()
    {
        InitializeComponent();
    }
}
