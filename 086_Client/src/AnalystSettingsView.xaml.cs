/*
 * Hosts the zone editor in a window and connects it to an AnalystSettingsViewModel. The
 * constructor binds the editor's zone list and selected index two-way to the view model and seeds
 * the editor with the channel id and current zones. It also routes the editor's add and delete
 * callbacks to the view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ActivityMonitoring.Client.GUI;
using Localization;

public partial class AnalystSettingsView : Window, IDisposable
{
	private readonly AnalystSettingsViewModel _viewModel;

	public AnalystSettingsView(AnalystSettingsViewModel viewModel)
	{
		InitializeComponent();

		// With a null view model the window only loads its XAML, and no bindings or callbacks are
		// set up.
		if (viewModel == null)
			return;
		_viewModel = viewModel;

		ZoneEditor.AddNewZoneAction += newZoneBase => _viewModel.AddNewZone(newZoneBase);
		ZoneEditor.DeleteZoneAction += DeleteZoneAction;
		var binding = new System.Windows.Data.Binding
		{
			Path = new PropertyPath("ZonesList"),
			Mode = System.Windows.Data.BindingMode.TwoWay,
			Source = _viewModel
		};
		ZoneEditor.SetBinding(GUISDK.ZoneEditorBrush.ZoneListProperty, binding);
		var zones = new Collection<GUISDK.ZoneBase>();
		foreach (var monitoringZone in _viewModel.GetSettings().MonitoringZones)
			zones.Add(monitoringZone);
		// Initialize gets a one-off collection built from the settings, while the binding set
		// above keeps later changes in step.
		ZoneEditor.Initialize(_viewModel.ChannelId, zones);
		var binding1 = new System.Windows.Data.Binding
		{
			Path = new PropertyPath("SelectedIndex"),
			Mode = System.Windows.Data.BindingMode.TwoWay,
			Source = _viewModel
		};
		ZoneEditor.SetBinding(GUISDK.ZoneEditorBrush.SelectedIndexProperty, binding1);
	}

	public void Dispose()
	{
		ZoneEditor.Dispose();
	}

	private void DeleteZoneAction(Guid zoneId)
	{
		_viewModel.DeleteZone(zoneId);
	}
}
