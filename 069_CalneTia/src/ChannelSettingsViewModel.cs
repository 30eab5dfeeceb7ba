/*
 * Keeps the saved channel settings and creates a tree builder once the view supplies its tree
 * control. It loads the tree from a query response and builds new settings from the checked nodes
 * and the filter flag. SetDeviceTree must run before LoadTree or BuildChannelSettings, because
 * both use the builder that SetDeviceTree creates.
 */
using GUISDK.Helpers;
using CalneTia.Settings.ChannelSettings;

internal class ChannelSettingsViewModel : BaseViewModel
{
    private readonly BiostarChannelSettings _initialChannelSettings;
    private ObjectTreeBuilder _biostarTreeViewModelsBuilder;

    public ChannelSettingsViewModel(BiostarChannelSettings initialChannelSettings)
    {
        _initialChannelSettings = initialChannelSettings;
        // The filter flag starts from the saved settings and can then be changed independently of
        // the tree.
        IsFilteringByObjects = initialChannelSettings.EventReceivingSettings.IsObjectFilteringEnabled;
    }

    public bool IsFilteringByObjects
    {
        get => NotifyPropertyGet(() => IsFilteringByObjects);

        set => NotifyPropertySet(() => IsFilteringByObjects, value);
    }

    public bool IsConnected
    {
        get => NotifyPropertyGet(() => IsConnected);
        private set => NotifyPropertySet(() => IsConnected, value);
    }

    public void SetDeviceTree(GUISDK.ExtendedTree deviceTree) => _biostarTreeViewModelsBuilder = new ObjectTreeBuilder(deviceTree, _initialChannelSettings);

    public void LoadTree(CalneTia.Common.EventCollections readDevicesAndDoorsQueryResponse)
    {
        _biostarTreeViewModelsBuilder.LoadTree(readDevicesAndDoorsQueryResponse);
        // IsConnected turns true only after the builder's load returns without an exception, and
        // nothing here sets it back.
        IsConnected = true;
    }

    /// <summary>
    /// Only EventReceivingSettings is filled, so the other properties of the returned settings keep
    /// their defaults.
    /// </summary>
    public BiostarChannelSettings BuildChannelSettings()
    {
        var deviceMonitoringList = _biostarTreeViewModelsBuilder.GetSelectedDevices();
        var doorMonitoringList = _biostarTreeViewModelsBuilder.GetSelectedDoors();

        var eventReceivingSettings = new EventReceivingSettings()
        {
            DeviceMonitoringList = deviceMonitoringList,
            DoorMonitoringList = doorMonitoringList,
            IsObjectFilteringEnabled = IsFilteringByObjects
        };

        var channelSettings = new BiostarChannelSettings()
        {
            EventReceivingSettings = eventReceivingSettings
        };

        return channelSettings;
    }
}
