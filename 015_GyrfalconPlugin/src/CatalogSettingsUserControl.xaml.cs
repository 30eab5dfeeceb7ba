using System.Windows.Controls;

/// <summary>
///     Логика взаимодействия для CatalogSettingsUserControl.xaml
/// </summary>
public partial class CatalogSettingsView : UserControl
{
	/// <summary>
	/// Generated part of the view; it only loads the XAML.
	/// </summary>
	public CatalogSettingsView()
	{
		InitializeComponent();
	}
}
