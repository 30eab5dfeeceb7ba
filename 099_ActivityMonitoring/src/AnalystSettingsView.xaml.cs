/*
 * A window that hosts a zone editor and wires it to an AnalystSettingsViewModel. Zones added or
 * deleted in the editor are forwarded to the view model. The zone list and the selected index are
 * two-way bound to the view model's ZonesList and SelectedIndex, so edits and selection flow both
 * ways. Dispose releases the editor.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using ActivityMonitoring.GUI;
using ActivityMonitoring.Common;

public partial class AnalystSettingsView : Window, IDisposable
{
    private readonly AnalystSettingsViewModel viewModel;
    private readonly Binding zonesListBinding;
    private readonly Binding selectedIndexBinding;

    public AnalystSettingsView(AnalystSettingsViewModel viewModel)
    {
        InitializeComponent();
        // Without a view model the window keeps only its XAML content: no handlers or bindings are
        // attached and the fields stay null.
        if (viewModel == null)
            return;
        this.viewModel = viewModel;

        ZoneEditor.AddNewZoneAction += newZoneBase => this.viewModel.OnAddNewZoneAction(newZoneBase);
        ZoneEditor.DeleteZoneAction += OnDeleteZone;

        zonesListBinding = new Binding
        {
            Path = new PropertyPath("ZonesList"),
            Mode = BindingMode.TwoWay,
            Source = this.viewModel
        };
        ZoneEditor.SetBinding(GUISDK.ZoneEditorBrush.ZoneListProperty, zonesListBinding);

        // The editor is seeded with the current zones from the settings. GetSettings also raises a
        // ZonesList change for the binding created just above.
        ObservableCollection<GUISDK.ZoneBase> zones = new ObservableCollection<GUISDK.ZoneBase>();
        foreach (MonitoringZone zone in this.viewModel.GetSettings().MonitoringZones)
            zones.Add(zone);
        ZoneEditor.Initialize(this.viewModel.ChannelId, zones);

        selectedIndexBinding = new Binding
        {
            Path = new PropertyPath("SelectedIndex"),
            Mode = BindingMode.TwoWay,
            Source = this.viewModel
        };
        ZoneEditor.SetBinding(GUISDK.ZoneEditorBrush.SelectedIndexProperty, selectedIndexBinding);
    }

    public void Dispose()
    {
        ZoneEditor.Dispose();
    }

    private void OnDeleteZone(Guid id)
    {
        viewModel.RemoveZone(id);
    }
}
