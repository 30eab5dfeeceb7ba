using GUISDK;
using OrionPlugin.Service;

namespace OrionPlugin.GUI
{
	/// <summary>
	/// Represents a device item in the checkable tree.
	/// </summary>
	internal class DeviceItemViewModel : CheckableTreeViewModel
	{
		/// <summary>
		/// Both values are set only in the constructor and never change afterwards.
		/// </summary>
		private readonly int _deviceItemId;
		private readonly DeviceItemType _deviceItemType;

		/// <summary>
		/// Initializes type and name for view model.
		/// </summary>
		public DeviceItemViewModel(string name, int deviceItemId, DeviceItemType deviceItemType)
			: base(name)
		{
			Name = name;
			_deviceItemId = deviceItemId;
			_deviceItemType = deviceItemType;
		}

		/// <summary>
		/// The Orion Pro identifier.
		/// </summary>
		public int DeviceItemId => _deviceItemId;

		/// <summary>
		/// The Orion Pro device item type.
		/// </summary>
		public DeviceItemType DeviceItemType => _deviceItemType;
	}
}
