using System;
using System.Windows;
using System.Windows.Controls;
using GUISDK;

internal partial class ChannelSettingsView : UserControl, IDisposable
{
    public ChannelSettingsView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    public void Dispose()
    {
        DataContextChanged -= OnDataContextChanged;
    }

    /// <summary>
    /// Fires again whenever the DataContext is replaced, so each new view model gets the tree; a
    /// non-matching or null context is ignored.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        ChannelSettingsViewModel viewModel = e.NewValue as ChannelSettingsViewModel;
        viewModel?.SetDeviceTree(DeviceTree);
    }
}
