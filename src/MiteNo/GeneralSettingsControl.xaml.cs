using System.Windows;
using System.Windows.Controls;

namespace MiteNo
{
	/// <summary>
	/// Interaction logic for GeneralSettingsControl.xaml
	/// </summary>
	public partial class GeneralSettingsControl : UserControl
	{
		public GeneralSettingsControl()
		{
			// Loads the XAML layout; bindings come from the DataContext set by the window.
			InitializeComponent();
		}
	}
}
