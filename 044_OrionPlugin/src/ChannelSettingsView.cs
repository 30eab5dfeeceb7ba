/*
 * A WPF user control that, whenever its DataContext becomes an OrionChannelSettingsViewModel,
 * hands that view model its DeviceTree control, and whose Dispose detaches the DataContextChanged
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GUISDK;

internal partial class OrionChannelSettingsView : UserControl, IDisposable
{
    public OrionChannelSettingsView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    public void Dispose()
    {
        DataContextChanged -= OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        OrionChannelSettingsViewModel viewModel = e.NewValue as OrionChannelSettingsViewModel;
        // Any other DataContext type casts to null and is ignored.
        viewModel?.SetDeviceTree(DeviceTree);
    }
}
