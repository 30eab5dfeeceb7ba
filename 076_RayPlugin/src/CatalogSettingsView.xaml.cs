using System.Windows.Controls;

public partial class CatalogSettingsView : UserControl
{
    /// <summary>
    /// Loads the XAML layout, which consists of the car list view.
    /// </summary>
    public CatalogSettingsView()
    {
        InitializeComponent();
    }
}
