/*
 * When the data context changes, the code-behind casts the new context to ChannelSettingsViewModel
 * and passes it the DeviceTree control.
 */
using System.Windows;
using System.Windows.Controls;
using GUISDK;

internal partial class ChannelSettingsView : UserControl
{
    public ChannelSettingsView()
    {
        InitializeComponent();
    }

    private void ProcessDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var viewModel = (ChannelSettingsViewModel)e.NewValue;
        viewModel.SetDeviceTree(DeviceTree);
    }
}
