/*
 * WPF application class whose constructor loads the markup defined in its XAML.
 */
using System.Windows;

public partial class FishEyeApplication : Application
{
	public FishEyeApplication()
	{
		InitializeComponent();
	}
}
