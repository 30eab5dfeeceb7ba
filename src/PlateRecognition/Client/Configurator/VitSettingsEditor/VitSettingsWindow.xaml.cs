/*
 * Code-behind for the settings window. Confirm closes it with DialogResult true only when the
 * DataContext is a VitSettingsVm and CheckSettings passes; OnContextSettingsImported closes it
 * with true without any check.
 */
using System.Windows;
using GUISDK.GuiEngine;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
	/// <summary>
	/// Interaction logic for VitSettingsWindow.xaml
	/// </summary>
	internal partial class VitSettingsWindow : Window
	{
		public VitSettingsWindow()
		{
			InitializeComponent();
		}

		private void OnConfirmButtonClicked(object sender, RoutedEventArgs e)
		{
			if (!(DataContext is VitSettingsVm vm))
			{
				return;
			}

			if (!vm.CheckSettings())
			{
				return;
			}

			DialogResult = true;
			Close();
		}

		public void OnContextSettingsImported()
		{
			DialogResult = true;
			Close();
		}
	}
}
