/*
 * Code-behind for the WPF application; it builds the XAML-declared components.
 */
using System.Windows;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();
	}
}
