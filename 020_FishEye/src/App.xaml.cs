/*
 * WPF application class whose constructor loads its XAML-defined markup and resources.
 */
using System.Windows;

public partial class App : Application
{
	public App ()
	{
		InitializeComponent ();
	}
}
