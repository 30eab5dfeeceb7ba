/*
 * Code-behind for the settings window; it builds its XAML-declared components.
 */
using System.Windows;

public partial class SettingsWindow : Window
{
	public SettingsWindow()
	{
		InitializeComponent();
	}
}
