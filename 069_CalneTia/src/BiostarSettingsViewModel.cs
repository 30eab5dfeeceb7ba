/*
 * Combines the connection-test view model and the channel settings view model behind one dialog.
 * When a connection test reports its result, the received event collections are passed on to
 * rebuild the channel tree.
 */
using GUISDK.Helpers;
using CalneTia.Common;
using CalneTia.Settings;
using CalneTia.Settings.ChannelSettings;

class BiostarSettingsViewModel : BaseViewModel
{
    public ConnectionTestViewModel GeneralSettingsVm { get; }

    public ChannelSettingsViewModel ChannelSettingsVm { get; }

    public BiostarSettingsViewModel(BiostarGeneralSettings generalSettings, BiostarChannelSettings channelSettings)
    {
        GeneralSettingsVm = new ConnectionTestViewModel(generalSettings);
        ChannelSettingsVm = new ChannelSettingsViewModel(channelSettings);

        // Channel data only arrives through this event, so the tree stays empty until a test
        // returns a result.
        GeneralSettingsVm.TestResultReceived += OnCheckConnection;
    }

    void OnCheckConnection(EventCollections biostarGatewaySettings)
    {
        ChannelSettingsVm.LoadTree(biostarGatewaySettings);
    }
}
