/*
 * Holds the state of the channel settings dialog: the connection and two-factor flags, the saved
 * device selections and a live count of checked devices. The saved selections are kept until
 * SetDeviceTree wraps the tree control in a DeviceTreeBuilder, and that builder's count changes
 * are mirrored into SelectedDevicesCount. SetDeviceTree must run before FillDeviceTree,
 * GetSettings or Dispose, since each of them uses the builder.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using GUISDK;
using GUISDK.Helpers;

internal class ChannelSettingsViewModel : BaseViewModel, IDisposable
{
    private readonly List<int> _previouslySelectedLoopIds;
    private readonly List<int> _previouslySelectedReaderIds;
    private readonly List<int> _previouslySelectedRelayIds;
    private DeviceTreeBuilder _deviceTreeBuilder;
    private bool _isDeviceTreeFilled;

    public ChannelSettingsViewModel(List<int> previouslySelectedLoopIdsIds, List<int> previouslySelectedReaderIds, List<int> previouslySelectedRelayIds, bool isTwoFactorVerificationEnabled)
    {
        IsConnected = false;
        IsTwoFactorVerificationEnabled = isTwoFactorVerificationEnabled;

        _previouslySelectedLoopIds = previouslySelectedLoopIdsIds;
        _previouslySelectedReaderIds = previouslySelectedReaderIds;
        _previouslySelectedRelayIds = previouslySelectedRelayIds;

        _isDeviceTreeFilled = false;
    }

    public bool IsConnected
    {
        get => NotifyPropertyGet(() => IsConnected);
        set => NotifyPropertySet(() => IsConnected, value);
    }

    public int SelectedDevicesCount
    {
        get => NotifyPropertyGet(() => SelectedDevicesCount);
        private set => NotifyPropertySet(() => SelectedDevicesCount, value);
    }

    public bool IsTwoFactorVerificationEnabled
    {
        get => NotifyPropertyGet(() => IsTwoFactorVerificationEnabled);
        set => NotifyPropertySet(() => IsTwoFactorVerificationEnabled, value);
    }

    public void SetDeviceTree(ExtendedTree deviceTree)
    {
        // Each call builds a new builder over the given control, seeded with the saved loop,
        // reader and relay IDs.
        _deviceTreeBuilder = new DeviceTreeBuilder(deviceTree, _previouslySelectedLoopIds, _previouslySelectedReaderIds, _previouslySelectedRelayIds);
        _deviceTreeBuilder.SelectedDevicesCountChanged += OnSelectedDevicesCountChanged;
    }

    public void FillDeviceTree(List<SectionCorridors> sectionCorridors)
    {
        // The tree is filled only once per view model, and later calls return early even if the
        // sections differ.
        if (_isDeviceTreeFilled)
            return;

        _deviceTreeBuilder.FillDeviceTree(sectionCorridors);
        _isDeviceTreeFilled = true;
    }

    public OrionPlugin.Settings.OrionChannelSettings GetSettings()
    {
        // Reads the builder's current selections. The argument order here is reader, loop, relay,
        // while the constructors in this code take loop, reader, relay.
        OrionPlugin.Settings.OrionChannelSettings settings = new OrionPlugin.Settings.OrionChannelSettings(_deviceTreeBuilder.SelectedReaderIds, _deviceTreeBuilder.SelectedLoopIds, _deviceTreeBuilder.SelectedRelayIds, IsTwoFactorVerificationEnabled);
        return settings;
    }

    public void Dispose()
    {
        _deviceTreeBuilder.SelectedDevicesCountChanged -= OnSelectedDevicesCountChanged;
    }

    private void OnSelectedDevicesCountChanged(int selectedDevicesCount)
    {
        // Mirrors the builder's total into a property that the view can bind to.
        SelectedDevicesCount = selectedDevicesCount;
    }
}
