/*
 * Holds the state of the Orion channel settings screen and hands all device-tree work to a
 * DeviceTreeBuilder. SetDeviceTree must run before BuildDeviceTree, GetChannelSettings or Dispose,
 * because each of them uses the builder it creates. BuildDeviceTree populates the tree at most
 * once per instance. The builder's SelectionCountChanged events update SelectedDevicesCount, and
 * GetChannelSettings packages the builder's current selections together with the two-factor flag.
 */
using OrionWsdlService;

using OrionPlugin.Settings;
using OrionPlugin.Service;

using GUISDK.Helpers;
using System.Collections.Generic;
using System.Linq.Expressions;
using System;

internal class OrionChannelSettingsViewModel : BaseViewModel, IDisposable
{
	private readonly List<int> _previouslySelectedLoopIds;

	private readonly List<int> _previouslySelectedReaderIds;

	private readonly List<int> _previouslySelectedRelayIds;

	private DeviceTreeBuilder _deviceTreeBuilder;

	private bool _isDeviceTreeBuilt;

	public OrionChannelSettingsViewModel(List<int> previouslySelectedLoopIds, List<int> previouslySelectedReaderIds, List<int> previouslySelectedRelayIds, bool isTwoFactorVerificationEnabled)
	{
		this.IsConnected = false;
		this.IsTwoFactorVerificationEnabled = isTwoFactorVerificationEnabled;
		this._previouslySelectedLoopIds = previouslySelectedLoopIds;
		this._previouslySelectedReaderIds = previouslySelectedReaderIds;
		this._previouslySelectedRelayIds = previouslySelectedRelayIds;
		this._isDeviceTreeBuilt = false;
	}

	public bool IsConnected
	{
		get
		{
			return base.NotifyPropertyGet<bool>(() => this.IsConnected);
		}
		set
		{
			base.NotifyPropertySet<bool>(() => this.IsConnected, value);
		}
	}

	public int SelectedDevicesCount
	{
		get
		{
			return base.NotifyPropertyGet<int>(() => this.SelectedDevicesCount);
		}
		private set
		{
			base.NotifyPropertySet<int>(() => this.SelectedDevicesCount, value);
		}
	}

	public bool IsTwoFactorVerificationEnabled
	{
		get
		{
			return base.NotifyPropertyGet<bool>(() => this.IsTwoFactorVerificationEnabled);
		}
		set
		{
			base.NotifyPropertySet<bool>(() => this.IsTwoFactorVerificationEnabled, value);
		}
	}

	public void SetDeviceTree(GUISDK.ExtendedTree deviceTree)
	{
		// A second call replaces the builder, but _isDeviceTreeBuilt is not reset, so
		// BuildDeviceTree will not populate the new tree once the first tree has been built.
		this._deviceTreeBuilder = new DeviceTreeBuilder(deviceTree, this._previouslySelectedLoopIds, this._previouslySelectedReaderIds, this._previouslySelectedRelayIds);
		this._deviceTreeBuilder.SelectionCountChanged += this.HandleSelectionCountChanged;
	}

	public void BuildDeviceTree(List<SectionDevices> sections)
	{
		// This guard makes later calls no-ops even when sections differ, so the first sections
		// passed are the only ones ever shown.
		if (this._isDeviceTreeBuilt)
		{
			return;
		}
		this._deviceTreeBuilder.BuildDeviceTree(sections);
		this._isDeviceTreeBuilt = true;
	}

	public OrionChannelSettings GetChannelSettings()
	{
		// The builder's own list objects are passed in reader, loop, relay order, which differs
		// from this constructor's loop, reader, relay order.
		return new OrionChannelSettings(this._deviceTreeBuilder.SelectedReaderIds, this._deviceTreeBuilder.SelectedLoopIds, this._deviceTreeBuilder.SelectedRelayIds, this.IsTwoFactorVerificationEnabled);
	}

	public void Dispose()
	{
		// Only the current builder is unhooked, and the call throws if SetDeviceTree never ran.
		this._deviceTreeBuilder.SelectionCountChanged -= this.HandleSelectionCountChanged;
	}

	private void HandleSelectionCountChanged(int count)
	{
		// Also receives 0 when a build clears the previous selection.
		this.SelectedDevicesCount = count;
	}
}
