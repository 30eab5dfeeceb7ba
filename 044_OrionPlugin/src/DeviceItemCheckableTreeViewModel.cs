/*
 * Tree node of type RemoteDevice that shows a device name and keeps the device item's id and type,
 * both fixed at construction.
 */
using GUISDK;
using OrionPlugin.Service;

#nullable enable

internal class DeviceItemCheckableTreeViewModel : CheckableTreeViewModel
{
	private readonly int _deviceItemId;

	private readonly DeviceItemType _deviceItemType;

	public int DeviceItemId => _deviceItemId;

	public DeviceItemType DeviceItemType => _deviceItemType;

	/// <summary>
	/// The node type is always RemoteDevice, whatever deviceItemType is passed.
	/// </summary>
	public DeviceItemCheckableTreeViewModel(string deviceName, int deviceItemId, DeviceItemType deviceItemType)
		: base(TreeItemType.RemoteDevice)
	{
		base.Name = deviceName;
		_deviceItemId = deviceItemId;
		_deviceItemType = deviceItemType;
	}
}
