/*
 * Settings dialog for one channel. The channel id is stored at construction. When the
 * DataContext-change handler runs, it takes the view model and seeds the zone editor with that
 * view model's detection zone. OK sets DialogResult to true, which SetSettings checks before
 * building new settings from the view model.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;
using GUISDK;

/// <summary>
/// Форма настроек плагина.
/// </summary>
partial class TamperingSettingsWindow : Window
{
    private readonly Guid channelId;
    private TamperingSettingsViewModel viewModel;

    public TamperingSettingsWindow(Guid channel)
    {
        this.channelId = channel;
        this.InitializeComponent();
    }

    private void InitializeZoneEditor(Guid channelId)
    {
        ZoneEditor.SetBinding(ZoneEditorBrush.ZoneListProperty, new Binding("ZonesList") { Mode = BindingMode.TwoWay, Source = this });

        // A channel without a zone gets a default ZoneBase(40, 30), so the editor always receives
        // exactly one zone.
        if (this.viewModel.DetectionZone == null)
        {
            this.viewModel.DetectionZone = new ZoneBase(40, 30);
        }

        // The collection holds the view model's own zone instance, not a copy.
        var zones = new Collection<ZoneBase> { this.viewModel.DetectionZone };
        ZoneEditor.Initialize(channelId, zones);
    }

    private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
    {
        // Must run before InitializeZoneEditor, which reads viewModel.DetectionZone.
        this.viewModel = (TamperingSettingsViewModel)this.DataContext;
        this.InitializeZoneEditor(this.channelId);
    }

    /// <summary>OK keeps the edited settings (SetSettings reads them from the view model).</summary>
    private void OnOkClick(Object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
