/*
 * Code-behind for a settings control that passes its DeviceTree element to each new
 * ZallerenChannelSettingsViewModel set as its data context.
 */
using GUISDK;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for ChannelSpecificSettingsView.xaml
/// </summary>
internal partial class ChannelSpecificSettingsView : UserControl
{
    public ChannelSpecificSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A null new value is skipped; a data context of any other type fails the cast.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        ((ZallerenChannelSettingsViewModel)e.NewValue)?.SetDeviceTree(DeviceTree);
    }
}
