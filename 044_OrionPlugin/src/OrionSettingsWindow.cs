/*
 * Settings window whose XAML binds to the SettingsViewModel passed to its constructor.
 */
using System.Windows;

#nullable enable

internal partial class OrionSettingsWindow : Window
{
	private readonly SettingsViewModel _viewModel;

	public OrionSettingsWindow(SettingsViewModel viewModel)
	{
		InitializeComponent();
		_viewModel = viewModel;
		base.DataContext = viewModel;
	}
}
