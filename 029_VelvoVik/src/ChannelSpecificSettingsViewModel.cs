/*
 * Backs the channel settings view by turning a device tree into a new ZallerenChannelSettings. The
 * view hands over its tree when its DataContext changes, and SetDeviceTree wraps it with the
 * stored settings in a ChannelTreeBuilder. HandleTreeSelection then fills the tree once, and
 * BuildSettings reads back the checked door, object, user and extra IDs. SetDeviceTree must run
 * before the other two methods, because both use the builder it creates.
 */
using CommonTools;
using GUISDK;
using GUISDK.Helpers;
using CommonTools.Logging;
using System.Windows;
using VelvoVik.Settings;

internal class ChannelSpecificSettingsViewModel : BaseViewModel
{
    private readonly ZallerenChannelSettings _zallerenChannelSettings;
    private ChannelTreeBuilder _unionZallerenTreeFilter;
    /// <summary>
    /// Set after the first populate, so later token holders never refill the tree or reset the
    /// user's checks.
    /// </summary>
    private bool _isStarted = false;

    public ChannelSpecificSettingsViewModel(ZallerenChannelSettings zallerenChannelSettings)
    {
        _zallerenChannelSettings = zallerenChannelSettings;
        // Only the flag is copied here; the stored ID lists reach the tree through the
        // ChannelTreeBuilder made in SetDeviceTree.
        IsFilteringByObjects = zallerenChannelSettings.IsFilteringByObjects;
    }

    private bool ChannelSpecificSettingsViewModel_IsFilteringByObjects;
    /// <summary>
    /// A plain field with no change notification, unlike IsConnected, which goes through the base
    /// class helpers.
    /// </summary>
    public bool IsFilteringByObjects
    {
        get => ChannelSpecificSettingsViewModel_IsFilteringByObjects;
        set => ChannelSpecificSettingsViewModel_IsFilteringByObjects = value;
    }

    /// <summary>
    /// Is plugin connected flag
    /// </summary>
    public bool IsConnected
    {
        get => NotifyPropertyGet(() => IsConnected);
        set => NotifyPropertySet(() => IsConnected, value);
    }

    /// <summary>
    /// Set device tree
    /// </summary>
    /// <param name="deviceTree">Device tree</param>
    public void SetDeviceTree(ExtendedTree deviceTree)
    {
        // Each call replaces the builder, so a new DataContext or tree starts with a builder that
        // has not been populated.
        _unionZallerenTreeFilter = new ChannelTreeBuilder(deviceTree, _zallerenChannelSettings);
    }

    /// <summary>
    /// Init view model
    /// </summary>
    /// <param name="tokenHolder">Token holder</param>
    public void HandleTreeSelection(TokenHolder tokenHolder)
    {
        // A repeat call returns at once and leaves the first population in place.
        if (_isStarted) return;
        _unionZallerenTreeFilter.Populate(tokenHolder);
        _isStarted = true;
    }

    /// <summary>
    /// Return configured settings
    /// </summary>
    public ZallerenChannelSettings BuildSettings()
    {
        var doorIdList = _unionZallerenTreeFilter.GetCheckedDoorIds();
        var deviceIdList = _unionZallerenTreeFilter.GetCheckedObjectIds();
        var userIdList = _unionZallerenTreeFilter.GetCheckedUserIds();
        var operatorIdList = _unionZallerenTreeFilter.GetCheckedExtraIds();
        // Returns a new object and leaves the constructor's settings unchanged; OperatorIdList
        // takes the IDs from GetCheckedExtraIds.
        return new ZallerenChannelSettings
        {
            DoorIdList = doorIdList,
            DeviceIdList = deviceIdList,
            UserIdList = userIdList,
            OperatorIdList = operatorIdList,
            IsFilteringByObjects = IsFilteringByObjects
        };
    }
}
