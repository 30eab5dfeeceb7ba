/*
 * Code-behind for the catalog settings control; it only loads the XAML layout.
 */
using System.Windows.Controls;

public partial class RayCatalogSettingsView : UserControl
{
    public RayCatalogSettingsView()
    {
        InitializeComponent();
    }
}
