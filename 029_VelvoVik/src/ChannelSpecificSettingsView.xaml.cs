using System.Windows;
using System.Windows.Controls;

internal partial class ChannelSpecificSettingsView : UserControl
{
    public ChannelSpecificSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The cast fails if the DataContext is set to a different type; a null DataContext is ignored.
    /// </summary>
    private void ChannelSpecificSettingsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var viewModel = (ChannelSpecificSettingsViewModel)e.NewValue;
        if (viewModel == null)
        {
            return;
        }
        // The view model builds its tree from this control, so SetDeviceTree must run before
        // HandleTreeSelection or BuildSettings.
        viewModel.SetDeviceTree(DeviceTree);
    }
}
