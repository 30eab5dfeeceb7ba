/*
 * Modal settings dialog that uses the settings view model as its data context and returns true on
 * OK.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiteNo
{
	internal partial class SettingsWindow : Window
	{
		public SettingsWindow()
		{
		}

		public SettingsWindow(RusGuardSettingsViewModel settings)
		{
			InitializeComponent();
			this.DataContext = settings;
		}

		private void OnOk(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
